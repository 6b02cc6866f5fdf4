using System;
using System.Collections.Generic;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet.ParamsControl;

namespace ralrifen_Systeme.Utilitaire
{
    /// <summary>
    /// A photo sequence (table sequencephoto): the ordered photos of a model variant, a store, a
    /// brand... (rows of listesequencephoto). A sequence made from another one (loaded then
    /// CloneNew, or SetOldNoSequencePhoto) takes the photos of that one when it is saved.
    /// </summary>
    public partial class MetierSequencePhoto : CMetier, ICloneable
    {
        TClassTable _SequencePhoto;
        readonly IParamsValues _UserParams;
        ContexteMetier _ContexteLecture;
        long? _NoSource;

        public MetierSequencePhoto(IParamsValues UserParams) : base(false)
        {
            _UserParams = UserParams;
            NewMetier();
            EvApresSauvegardeAvantCommit += (sender, e) =>
            {
                long? no = NoSequence();
                if (_NoSource == null || no == null || _NoSource == no) return;
                e.ContexteMetier.SendToReplicateur(new InstSQL(string.Format(
                    "INSERT INTO listesequencephoto (no_sequencephoto, no_photo, index) SELECT {0}, no_photo, index FROM listesequencephoto WHERE no_sequencephoto = {1} "
                    + "AND no_photo NOT IN (SELECT no_photo FROM listesequencephoto WHERE no_sequencephoto = {0})", no.Value, _NoSource.Value)), RepPriorities, JobTypes);
                _NoSource = no;
            };
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _SequencePhoto = new TClassTable(new TRefTable("sequencephoto"), ContexteCMetier);
            return new[] { _SequencePhoto };
        }

        /// <summary>Reads the sequence of this number.</summary>
        public void Load(ContexteMetier ContexteMetier, string No_SequencePhoto)
        {
            long no = Convert.ToInt64(No_SequencePhoto);
            _ContexteLecture = ContexteMetier;
            Load(ContexteMetier, new ChampWhere("sequencephoto", "sequencephoto.no_sequencephoto = " + no));
            _NoSource = NoSequence();
        }

        /// <summary>The sequence whose photos this (new) sequence takes when saved.</summary>
        public void SetOldNoSequencePhoto(long? No_SequencePhoto)
        {
            _NoSource = No_SequencePhoto;
        }

        /// <summary>Number of the sequence (0 while it is not saved).</summary>
        public long GetSequencePhotoNoSequencePhoto() => NoSequence() ?? 0;

        long? NoSequence()
        {
            object v = _SequencePhoto["no_sequencephoto"];
            if (v != null) return Convert.ToInt64(v);
            return _SequencePhoto.MagicNumber.ValeurLong;
        }

        /// <summary>A separate copy of the sequence as read (read again from the base).</summary>
        public object Clone()
        {
            var copie = new MetierSequencePhoto(_UserParams);
            long? no = NoSequence();
            if (no != null && _ContexteLecture != null && !_SequencePhoto.IsCreation)
                copie.Load(_ContexteLecture, no.Value.ToString());
            copie._NoSource = _NoSource;
            return copie;
        }
    }
}

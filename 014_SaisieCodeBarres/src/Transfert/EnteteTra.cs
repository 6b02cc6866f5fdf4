using System;
using System.Collections.Generic;

namespace SaisieCodeBarres.Transfert
{
    /// <summary>What a transfer entry carries besides its header: the transfer movements it resumes.</summary>
    public partial class DatasTra
    {
        /// <summary>Numbers of the movements (mvtmagasin) the entry is for.</summary>
        public List<string> _NoMvtMagasinSelected = new List<string>();
    }

    /// <summary>Header of a barcode transfer entry (enttrabar / tracode), with its kind of transfer (soustype).</summary>
    public partial class EnteteTra : EnteteBar
    {
        public override string Table => "enttrabar";
        public override string TableLignes => "tracode";
        public override string Titre => LoadResources.LoadPack.Translate("Saisie de transfert");

        public DatasTra _DatasTra = new DatasTra();

        /// <summary>Kind of transfer of the entry (enttrabar.soustype, a MetierMvt.TypeUniversalMvt value).</summary>
        public int TypeUniversalMvt { get; private set; }

        protected override void Charger(RepGestionBase.ContexteMetier Contexte, long No)
        {
            TypeUniversalMvt = Convert.ToInt32(Contexte.SQLReader("SELECT COALESCE(soustype, 0) FROM enttrabar WHERE no_enttrabar = " + No) ?? 0);
        }
    }
}

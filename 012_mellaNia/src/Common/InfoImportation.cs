using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace mellaNia.Common
{
    /// <summary>
    /// Setting of one kind of import (TImp) of a supplier's reference (param_referencier): the
    /// column of each field of its files (Champs) and the value of each option (Options). An
    /// entry asked for and not set reads as an absent field or an option at its default.
    /// </summary>
    [Serializable]
    public class InfoImportation
    {
        public TImp TImp;

        public List<InfoChamp> Champs = new List<InfoChamp>();

        public List<InfoChamp> Options = new List<InfoChamp>();

        public InfoImportation() { }

        public InfoImportation(TImp TImp)
        {
            this.TImp = TImp;
        }

        /// <summary>The field's entry; an absent field gives a new inactive entry, kept.</summary>
        [XmlIgnore]
        public InfoChamp this[ChampDImportation Champ]
        {
            get
            {
                InfoChamp i = Champs.FirstOrDefault(c => c.ChampDImportation == Champ);
                if (i == null)
                {
                    i = new InfoChamp(Champ, -1);
                    Champs.Add(i);
                }
                return i;
            }
        }

        /// <summary>The option's entry; an option not set gives its default value.</summary>
        [XmlIgnore]
        public InfoChamp this[OptionImportion Option]
        {
            get
            {
                InfoChamp i = Options.FirstOrDefault(c => c.OptionImportion == Option);
                if (i == null)
                {
                    i = new InfoChamp(Option, null);
                    Options.Add(i);
                }
                return i;
            }
        }

        /// <summary>The field is mapped to a column of the files.</summary>
        public bool ContainsKey(ChampDImportation Champ)
        {
            return Champs.Any(c => c.ChampDImportation == Champ && c.Actif);
        }

        /// <summary>Maps a field to a column (from 0).</summary>
        public InfoImportation SetChamp(ChampDImportation Champ, int Position)
        {
            this[Champ].Position = Position;
            return this;
        }

        /// <summary>Sets an option's value.</summary>
        public InfoImportation SetOption(OptionImportion Option, object Valeur)
        {
            this[Option].Donnee = Valeur;
            return this;
        }

        /// <summary>The mapped fields (those the reader fills from each line).</summary>
        [XmlIgnore]
        public IEnumerable<InfoChamp> ChampsActifs
        {
            get { return Champs.Where(c => c.Actif); }
        }
    }
}

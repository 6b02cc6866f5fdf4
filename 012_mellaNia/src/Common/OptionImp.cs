using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TemplateObjet;
using TemplateObjet.ParamsControl.TypeParametre;

namespace mellaNia.Common
{
    /// <summary>
    /// All the import settings of a supplier's reference, one InfoImportation per kind of import;
    /// kept as XML in param_referencier.donneexml.
    /// </summary>
    [Serializable]
    public class OptionImp : SerializableXml<OptionImp>
    {
        public List<InfoImportation> Importations = new List<InfoImportation>();

        /// <summary>The setting of a kind of import (a new, empty one when the kind has none yet).</summary>
        [XmlIgnore]
        public InfoImportation this[TImp Type]
        {
            get
            {
                InfoImportation i = Importations.FirstOrDefault(x => x.TImp == Type);
                if (i == null)
                {
                    i = new InfoImportation(Type);
                    Importations.Add(i);
                }
                return i;
            }
        }

        /// <summary>Rounding of the prices when the reference sets none: to the cent.</summary>
        public static Arrondi DefDefautArrondi()
        {
            return Arrondi.Empty();
        }
    }
}

using System;
using LienSGBDM;

namespace Ventes.GestionVente
{
    /// <summary>
    /// F2 help of the till: the kinds of payment it takes (reglement not in quarantine), by code
    /// and label; the text typed filters them. Ret is the code of the kind chosen, to be typed in
    /// the search box.
    /// </summary>
    public class AideReglement : ChoixListeNF525
    {
        /// <summary>Code (type_reg) of the kind of payment chosen ("" when none).</summary>
        public string Ret { get; private set; } = "";

        public AideReglement()
            : base("Aide règlement", true, "Code", "Libellé")
        {
            Load += delegate { Rechercher(""); };
        }

        protected override void Rechercher(string Texte)
        {
            var lignes = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<object, string[]>>();
            SGBDM.Action(this, c => c.SQLReader("SELECT COALESCE(type_reg, ''), COALESCE(libelle, '') FROM reglement WHERE quarantaine = 0 "
                + "AND (type_reg ILIKE '%' || {0} || '%' OR libelle ILIKE '%' || {0} || '%') ORDER BY type_reg", data =>
                {
                    var r = data.DataReader;
                    while (r.Read())
                        lignes.Add(Ligne(r.GetString(0), r.GetString(0), r.GetString(1)));
                }, Texte ?? ""));
            Remplir(lignes);
        }

        protected override bool Choisir(object Tag)
        {
            if (!(Tag is string code))
                return false;
            Ret = code;
            return true;
        }
    }
}

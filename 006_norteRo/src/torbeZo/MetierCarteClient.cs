using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;
using RepMetier;

namespace torbeZo
{
    /// <summary>
    /// The loyalty card of a customer (table carte, with its member read with it).
    /// </summary>
    public partial class MetierCarteClient : CMetier
    {
        private class Ref_Carte : TRefTable
        {
            public Ref_Carte() : base("carte")
            {
                EvConstruction += (sender, e) =>
                {
                    new TClassTable(e.Parent, new TRefTable("membre") { TypeInsWrite = TypeInsWrite.Read });
                    e.Parent.Comportement.Force(TypeRW.Read, "quarantaine");
                };
            }
        }

        TClassTable _Carte;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Carte = new TClassTable(Parent, new Ref_Carte(), ContexteCMetier);
            return new[] { _Carte };
        }

        /// <summary>
        /// The cards (not in quarantine) that meet every criterion given (null: not used): the card
        /// number, the member, the code of the card (codecarte), the kind of card; Valides: only
        /// the cards whose validity date is not past. Newest card first.
        /// </summary>
        public static List<MetierCarteClient> LoadFromCarteClient(ContexteMetier Contexte, string No_Carte, long? No_Membre, string Code, long? No_TypeCarte, bool? Valides)
        {
            var conditions = new List<string> { "c.quarantaine = 0" };
            var args = new List<object>();
            if (!string.IsNullOrWhiteSpace(No_Carte)) { conditions.Add("c.no_carte = {" + args.Count + "}"); args.Add(long.Parse(No_Carte.Trim())); }
            if (No_Membre != null) { conditions.Add("c.no_membre = {" + args.Count + "}"); args.Add(No_Membre.Value); }
            if (!string.IsNullOrWhiteSpace(Code)) { conditions.Add("c.no_carte IN (SELECT cc.no_carte FROM codecarte AS cc JOIN code AS co ON (co.no_code = cc.no_code) WHERE co.code = {" + args.Count + "})"); args.Add(Code.Trim()); }
            if (No_TypeCarte != null) { conditions.Add("c.no_typecarte = {" + args.Count + "}"); args.Add(No_TypeCarte.Value); }
            if (Valides == true) conditions.Add("(c.date_validite IS NULL OR c.date_validite >= CURRENT_DATE)");

            var nos = new List<long>();
            Contexte.SQLReader("SELECT c.no_carte FROM carte AS c WHERE " + string.Join(" AND ", conditions) + " ORDER BY c.no_carte DESC",
                data => { while (data.DataReader.Read()) nos.Add(data.DataReader.GetInt64(0)); }, args.ToArray());
            return nos.Select(no =>
            {
                var m = new MetierCarteClient();
                m.Load(Contexte, new ChampWhere("carte", "carte.no_carte = " + no));
                m.ChargerInfos(Contexte);
                return m;
            }).ToList();
        }
    }
}

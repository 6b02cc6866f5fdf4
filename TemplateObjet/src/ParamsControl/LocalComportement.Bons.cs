using System;
using TemplateObjet.ParamsControl.TypeParametre;

namespace TemplateObjet.ParamsControl
{
    // The printing and validity options of each kind of voucher (parameters of the
    // category "Gestion des bons", stored per store).
    public partial class LocalComportement
    {
        /// <summary>Sale options read by the vouchers (options of each kind of voucher).</summary>
        public OptionVenteBons OptionVente => new OptionVenteBons(_Params);

        public partial class OptionVenteBons
        {
            readonly IParamsValues _P;

            public OptionVenteBons(IParamsValues P)
            {
                _P = P;
            }

            /// <summary>
            /// Category of parameters of a kind of voucher: gift cheques (ParamsChequecadeau),
            /// deposits (ParamsArrhes), down payments (ParamsAcomptes), discount vouchers
            /// (ParamsBonscadeaux: the "bons de remise", BonDecaissement, rebates and the vouchers of
            /// the mailings), credit notes (ParamsAvoirs).
            /// </summary>
            public static string Categorie(TType_Bon Type)
            {
                switch (Type)
                {
                    case TType_Bon.Arrhes:
                        return "ParamsArrhes";
                    case TType_Bon.BonAcompte:
                    case TType_Bon.AcompteEnAttente:
                        return "ParamsAcomptes";
                    case TType_Bon.BonDecaissement:
                    case TType_Bon.BonRistourne:
                    case TType_Bon.MAILING:
                        return "ParamsBonscadeaux";
                    case TType_Bon.BonAvoir:
                    case TType_Bon.Avoir:
                        return "ParamsAvoirs";
                    default:
                        return "ParamsChequecadeau";
                }
            }

            /// <summary>
            /// The options of a kind of voucher: days of validity (&lt;Cat&gt;Jour, 0: no limit),
            /// printing support, texts at the top and bottom of the ticket, title.
            /// </summary>
            public OptionsBon SelectParamBon(TType_Bon Type)
            {
                string c = Categorie(Type);
                var o = new OptionsBon();
                object jours = _P.GetValue(c + "Jour");
                if (jours != null && int.TryParse(Convert.ToString(jours), out int n)) o.NombreJours = n;
                object support = _P.GetValue(c + "Support");
                if (support is OptionsBon.TSupport s) o.Support = s;
                else if (support != null && Enum.TryParse(Convert.ToString(support), true, out OptionsBon.TSupport s2)) o.Support = s2;
                o.TextDebutTicket = _P.GetString(c + "Textdebut") ?? "";
                o.TextFinTicket = _P.GetString(c + "TextFin") ?? "";
                o.Titre = _P.GetString(c + "Titre") ?? "";
                return o;
            }
        }
    }
}

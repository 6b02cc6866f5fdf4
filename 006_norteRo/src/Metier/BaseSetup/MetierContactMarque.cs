using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// A contact of a brand (table contactmarque, child rows of marque): its table description
    /// and the checks of one contact row, run by MetierMarque.ListCheckData.
    /// </summary>
    public class MetierContactMarque
    {
        /// <summary>Contact rows: quarantaine is read only; the country is a linked row read with them.</summary>
        public class Ref_ContactMarque : TRefTable
        {
            public Ref_ContactMarque() : base("contactmarque")
            {
                EvConstruction += (sender, e) =>
                {
                    new TClassTable(e.Parent, new TRefTable("pays") { TypeInsWrite = TypeInsWrite.Read });
                    e.Parent.SetLecture("quarantaine", 0);
                    e.Parent.Comportement.Force(TypeRW.Read, "quarantaine");
                };
            }
        }

        readonly TClassTable _ContactMarque;
        readonly IParamsValues _ParamsValues;

        public MetierContactMarque(TClassTable ContactMarque, IParamsValues ParamsValues)
        {
            _ContactMarque = ContactMarque;
            _ParamsValues = ParamsValues;
        }

        [ErreurAttribut(@"10 : Le nom du contact n'est pas défini
                          11 : L'adresse mail du contact n'est pas valide")]
        public List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return CheckContact(_ContactMarque);
        }

        /// <summary>
        /// Checks of a contact row: a name, and e-mail addresses that are empty or valid.
        /// </summary>
        internal static List<int> CheckContact(TClassTable Contact)
        {
            var l = new List<int>();
            if (string.IsNullOrWhiteSpace((string)Contact["nom"])) l.Add(10);
            foreach (string c in new[] { "mail1", "mail2" })
            {
                string m = (string)Contact[c];
                if (!string.IsNullOrWhiteSpace(m) && !FormatString.IsMail(m)) { l.Add(11); break; }
            }
            return l;
        }
    }
}

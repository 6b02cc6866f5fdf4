using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet.API;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// A contact of a supplier (table contactfournisseur, child rows of fournisseur): its table
    /// description and the checks of one contact row, run by MetierFournisseur.ListCheckData.
    /// </summary>
    public class MetierContactFournisseur
    {
        /// <summary>Contact rows: quarantaine is read only; the country is a linked row read with them.</summary>
        public class Ref_ContactFournisseur : TRefTable
        {
            public Ref_ContactFournisseur() : base("contactfournisseur")
            {
                EvConstruction += (sender, e) =>
                {
                    new TClassTable(e.Parent, new TRefTable("pays") { TypeInsWrite = TypeInsWrite.Read });
                    e.Parent.SetLecture("quarantaine", 0);
                    e.Parent.Comportement.Force(TypeRW.Read, "quarantaine");
                };
            }
        }

        readonly TClassTable _ContactFournisseur;

        public MetierContactFournisseur(TClassTable ContactFournisseur)
        {
            _ContactFournisseur = ContactFournisseur;
        }

        [ErreurAttribut(@"10 : Le nom du contact n'est pas défini
                          11 : L'adresse mail du contact n'est pas valide")]
        public List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return MetierContactMarque.CheckContact(_ContactFournisseur);
        }
    }
}

/*
 * Turns a list of search answers into rows of a ChoixListeNF525 list, with each row tagged by its
 * own answer object. When the base list reports a pick through Choisir, the tag is checked and
 * handed on to the subscribers of EventSelect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norteRo;

namespace Ventes.GestionVente
{
    /// <summary>
    /// Several answers to what was typed or scanned at the till (articles, customers, kinds of
    /// payment...): the cashier picks one. Each pick raises EventSelect with the answer chosen;
    /// the dialog then closes.
    /// </summary>
    public class Ambiguite : ChoixListeNF525
    {
        public event EventHandler<EventArgsSelect> EventSelect;

        public Ambiguite(List<QueVeuxTu.RetourRecherche> Informations)
            : base("Plusieurs réponses", false, "Type", "Code", "Libellé", "Détail", "Stock")
        {
            // A null list gives an empty dialog rather than an exception; each answer becomes one
            // row through Decrire, in the order given.
            Remplir((Informations ?? new List<QueVeuxTu.RetourRecherche>()).Select(Decrire));
        }

        /// <summary>
        /// The tag of every row is the answer r itself, so Choisir gets the whole object back; the
        /// five texts fill Type, Code, Libellé, Détail and Stock.
        /// </summary>
        static KeyValuePair<object, string[]> Decrire(QueVeuxTu.RetourRecherche r)
        {
            switch (r)
            {
                case QueVeuxTu.RetourArticle a:
                    // Each two-part text is joined with a space and trimmed, so a missing part
                    // leaves no stray space: brand "" and model "Jean" shows "Jean".
                    return Ligne(r, a.TypeInformation, a.Code, (a.Marque + " " + a.LibelleModele).Trim(), (a.LibelleCrit + " " + a.LibelleTaille).Trim(), a.Stock);
                case QueVeuxTu.RetourClient c:
                    return Ligne(r, c.TypeInformation, c.Code, (c.Nom + " " + c.Premon).Trim(), (c.Code_Postal + " " + c.Ville).Trim(), "");
                case QueVeuxTu.RetourReglement g:
                    return Ligne(r, g.TypeInformation, g.Type_Reg, g.Libelle, "", "");
                case QueVeuxTu.RetourSousFamille s:
                    return Ligne(r, s.TypeInformation, s.Code_RFS, s.Libelle, "", "");
                case QueVeuxTu.RetourVendeur v:
                    return Ligne(r, v.TypeInformation, v.Code_Vendeur, (v.Nom + " " + v.Premon).Trim(), "", "");
                case QueVeuxTu.RetourFreepry f:
                    // The price shows with two decimals in the current culture, so 12.5 shows as
                    // "12.50".
                    return Ligne(r, f.TypeInformation, f.Code, f.Libelle, f.PvTTC.ToString("N2"), "");
                default:
                    // Any other kind of answer shows only its type and its Cle() as code.
                    return Ligne(r, r.TypeInformation, r.Cle(), "", "", "");
            }
        }

        protected override bool Choisir(object Tag)
        {
            // A tag that is not a search answer makes Choisir return false and raises nothing.
            if (!(Tag is QueVeuxTu.RetourRecherche r))
                return false;
            EventSelect?.Invoke(this, new EventArgsSelect(r));
            return true;
        }
    }
}

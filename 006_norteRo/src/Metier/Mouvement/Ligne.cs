/*
 * Ligne is one line of a MetierEntrer entry, bound to the row _Lig with one Detail per size, read
 * from the child tables named "det" plus the entry's TypeText. AddDetailTail finds the detail for
 * a size or creates it: it looks among the existing rows, then looks up an existing article by
 * SQL, then creates an article through the model's CritMod. The Applique* methods overwrite or
 * fill quantities and prices. Their source is a quantity grid, a packing grid, stock, a reference
 * detail, or this line copied onto sibling lines from _MetierEntrer.GetLignes(). The averaging and
 * free-quantity methods read or recompute per-detail prices.
 */
using System;
using System.Collections.Generic;
using RepMetier;
using RepGestionBase;
using RepGestionSQL;
using norteRo.Metier;
using TemplateObjet.API;
using norteRo.Metier.BaseSetup;
using LoadResources;
using static norteRo.Metier.BaseSetup.MetierColis;
using System.Linq;
using norteRo.Metier.Mouvement;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierEntrer : CMetier, IOptionOArondi
    {
        public partial class Ligne : MetierData
        {
            /// <summary>
            /// Returns the first existing detail whose No_LibTaille equals the requested one; the
            /// nullable comparison means a null size matches a null size. Otherwise it reuses an
            /// existing article through AddDetailArt, or creates one. It returns null when neither
            /// a matching article nor a model is available.
            /// </summary>
            private Detail AddDetailTail(ContexteMetier ContexteMetier, long? No_LibTaille, decimal? PCF = null, decimal? PA = null, decimal? PV = null)
            {
                // The table name depends on the entry's TypeText, so the lookup only sees details
                // of the current type.
                TClassTables tailles = _Lig.GetTables("det" + _MetierEntrer.TypeText);

                foreach (TClassTable tail in tailles)
                {
                    // Each row is wrapped only to read its size; no row is added during the
                    // search.
                    Detail detail = new Detail(tail, _MetierEntrer);

                    if (detail.No_LibTaille == No_LibTaille)
                    {

                        return detail;
                    }
                }
                //la taille n'a pas été trouvé
                //on recherche si un article existe réellement
                long? No_Article = null;
                // The article lookup runs only when the line has a critmod. It matches on size,
                // critmod and the store of the line's parent row; without a critmod, No_Article
                // stays null and creation is attempted.
                if (_Lig["no_critmod"] != null)
                    No_Article = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_article FROM article WHERE no_libtaille = {0} and no_critmod = {1} and no_magasin = {2}", No_LibTaille, _Lig["no_critmod"], _Lig.Parent["no_magasin"]));

                // An existing article is turned into a detail by AddDetailArt, which receives the
                // optional prices unchanged.
                if (No_Article != null)
                    return AddDetailArt(ContexteMetier, No_Article.Value, PCF, PA, PV);
                else
                {
                    // il faut créer les articles ci-nécessaire

                    if (_MetierEntrer._MetierModele == null)
                        return null;

                    // The new size row is appended to the detail table before its article exists,
                    // and it is linked to the article further down.
                    TClassTable tail = tailles.AddNewClassTable();
                    tail["no_libtaille"] = No_LibTaille;

                    // The model's CritMod is cached on the parent row under "metiermodele.critmod"
                    // and fetched by no_critmod only on first use, so later sizes of the same line
                    // reuse it.
                    MetierModele.CritMod cm = (MetierModele.CritMod)tail.Parent["metiermodele.critmod"];
                    if (cm == null)
                    {
                        cm = _MetierEntrer._MetierModele.GetCritMod((long)tail.Parent["no_critmod"]);
                        tail.Parent["metiermodele.critmod"] = cm;
                    }


                    // The store number is read two levels above the new size row and passed with
                    // the size so the CritMod can create the article.
                    TClassTable art = cm.AddArticle(ContexteMetier, (long)tail.Parent.Parent["no_magasin"], No_LibTaille.Value);
                    Detail detail = new Detail(tail, _MetierEntrer);
                    // Default prices come from the new article. PCF is pa_hc and PA is PCF times
                    // GetAllCoefPa(), e.g. pa_hc 10 with a coefficient of 1.2 gives PA 12. The
                    // selling prices come from pva and pvaht.
                    detail.PCF = (decimal)art["pa_hc"];
                    detail.PA = detail.PCF * _MetierEntrer.GetAllCoefPa();
                    detail.SetPV((decimal?)art["pva"], (decimal?)art["pvaht"]);


                    // Prices passed in override those defaults. PA is rounded to the user's
                    // decimal count, e.g. 12.3456 with 2 decimals becomes 12.35. A given PV is
                    // used for both arguments of SetPV.
                    if (PCF != null)
                        detail.PCF = PCF.Value;
                    if (PA != null)
                        detail.PA = Math.Round(PA.Value, ContexteMetier.UserParams.LocalComportement.TailleDecimal);
                    if (PV != null)
                        detail.SetPV(PV, PV);

                    // After the article is linked to the row, a fresh Detail over the same row is
                    // returned rather than the instance used to set prices.
                    tail.GetTable("article").LienTClassTable(art);
                    return new Detail(tail, _MetierEntrer);
                }
            }

            /// <summary>
            /// A null qtecolis in the row reads as 0; the setter writes the value as given.
            /// </summary>
            public int QteColis
            {
                get
                {
                    if (_Lig["qtecolis"] == null)
                        return 0;
                    return (int)_Lig["qtecolis"];
                }
                set { _Lig["qtecolis"] = value; }
            }

            // maj les qtés avec la grille
            public void AppliqueLigneQte(ContexteMetier ContexteMetier, long No_Grille_Qte)
            {
                // All sizes are zeroed first, so sizes absent from the grid end at 0. Each grid
                // row's ordre (column 1) is mapped to a model size by GetTailleOrder, and orders
                // with no size are skipped. qt_liv (column 0) is clamped at 0, so -2 becomes 0.
                ResetQtes();

                ContexteMetier.SQLReader(string.Format("SELECT qt_liv, ordre FROM liste_grille_qte WHERE no_grille_qte = '{0}' ORDER BY ordre", No_Grille_Qte), delegate (SQLReaderResult data)
                {
                    MetierModele.Taille Taille = _MetierEntrer.MetierModele.GetTailleOrder(data.DataReader.GetInt32(1));
                    if (Taille != null)
                        AddDetail(ContexteMetier, null, Taille.No_LibTaille).Qte =
                            Math.Max(data.DataReader.GetInt32(0), 0);
                });
            }
            /// <summary>
            /// Nothing happens, not even the reset, when the critmod has no packing grid. The
            /// MetierColis is loaded once and cached on the row under "metiercolis".
            /// </summary>
            public void AppliqueColis(ContexteMetier ContexteMetier, int Qte)
            {
                if (CritMod.No_ColisGrille == null)
                    return;
                if (_Lig["metiercolis"] == null)
                    _Lig["metiercolis"] = BaseSetup.MetierColis.LoadFromColisGrille(ContexteMetier, CritMod.No_ColisGrille.Value);
                BaseSetup.MetierColis colis = (MetierColis)_Lig["metiercolis"];
                // Quantities are zeroed before applying the packing. Each size then gets its
                // pieces per parcel times Qte, e.g. 3 pieces and 4 parcels give 12, clamped at 0
                // for a negative Qte.
                ResetQtes();
                foreach (ColisTaille colistaille in colis.GetColisTaille())
                {

                    MetierModele.Taille Taille = _MetierEntrer.MetierModele.GetTailleOrder((int)colistaille.Ordre);
                    if (Taille != null)
                    {
                        AddDetail(ContexteMetier, null, Taille.No_LibTaille).Qte = Math.Max(colistaille.Piece * Qte, 0);
                    }

                }
            }

            /// <summary>
            /// Copies this line's quantities onto every other line with an equal MagicCritMod. Each
            /// target is zeroed first, and sizes it lacks are created through AddDetail; matching
            /// is by No_LibTaille.
            /// </summary>
            public void AppliqueLigneQteAllMag(ContexteMetier ContexteMetier)
            {
                foreach (Ligne line in _MetierEntrer.GetLignes())
                {
                    if (!line.Equals(this) && line.CritMod.MagicCritMod.Equals(CritMod.MagicCritMod))
                    {
                        line.ResetQtes();
                        foreach (Detail detail in GetDetails())
                        {
                            line.AddDetail(ContexteMetier, null, detail.No_LibTaille).Qte = detail.Qte;
                        }
                    }
                }
            }
            /// <summary>
            /// Same copy as AppliqueLigneQteAllMag, but the targets are the other lines of the same
            /// store, whatever their critmod.
            /// </summary>
            public void AppliqueLigneQteAllCrit(ContexteMetier ContexteMetier)
            {
                foreach (Ligne line in _MetierEntrer.GetLignes())
                {
                    if (!line.Equals(this) && line.No_Magasin == No_Magasin)
                    {
                        line.ResetQtes();
                        foreach (Detail detail in GetDetails())
                        {
                            line.AddDetail(ContexteMetier, null, detail.No_LibTaille).Qte = detail.Qte;
                        }
                    }
                }
            }
            /// <summary>
            /// Same copy again, onto every other line of the entry with no filter.
            /// </summary>
            public void AppliqueLigneQteAllMagCrit(ContexteMetier ContexteMetier)
            {
                foreach (Ligne line in _MetierEntrer.GetLignes())
                {
                    if (!line.Equals(this))
                    {
                        line.ResetQtes();
                        foreach (Detail detail in GetDetails())
                        {
                            line.AddDetail(ContexteMetier, null, detail.No_LibTaille).Qte = detail.Qte;
                        }
                    }
                }
            }


            /// <summary>
            /// For each line whose store is a key of dicMagasin, quantities are reset and rebuilt
            /// from that store's list. Sizes are matched by OrdreTaille through the model, not by
            /// No_LibTaille, so a reference detail whose order has no model size is dropped. Lines
            /// of stores missing from the dictionary are left untouched.
            /// </summary>
            public void AppliqueLigneQteModele(ContexteMetier ContexteMetier, Dictionary<long, List<Detail>> dicMagasin)
            {

                foreach (Ligne line in _MetierEntrer.GetLignes())
                {
                    if (dicMagasin.ContainsKey(line.No_Magasin))
                    {

                        line.ResetQtes();
                        foreach (Detail detail in dicMagasin[line.No_Magasin])
                        {
                            MetierModele.Taille taille = MetierEntrer.MetierModele.GetTailleOrder(detail.GetTaille().OrdreTaille);
                            if (taille != null)
                                line.AddDetail(ContexteMetier, null, taille.No_LibTaille).Qte = detail.Qte;
                        }
                    }
                }
            }

            //la qté si la magasin n'a pas déjà la Qté
            public void AppliqueLigneQteAllVide(ContexteMetier ContexteMetier)
            {
                // No reset is done here: for each size of this line, another line's detail is
                // created if needed and receives the quantity only when its own is 0. A target
                // holding 5 keeps 5; one holding 0 takes this line's value.
                foreach (Ligne line in _MetierEntrer.GetLignes())
                {
                    if (!line.Equals(this))
                    {
                        foreach (Detail detail in GetDetails())
                        {
                            Detail detail2 = line.AddDetail(ContexteMetier, null, detail.No_LibTaille);
                            if (detail2.Qte == 0)
                                detail2.Qte = detail.Qte;
                        }
                    }
                }
            }

            /// <summary>
            /// Each detail takes its AStock clamped at 0, e.g. a stock of -3 gives 0. The preceding
            /// reset is overwritten for every detail.
            /// </summary>
            public void AppliqueLigneQteStock()
            {
                ResetQtes();
                foreach (Detail detail in GetDetails())
                {
                    detail.Qte = Math.Max(detail.AStock, 0);
                }

            }

            /// <summary>
            /// For other lines with the same Pm flag, each size of this line is created on the
            /// target if missing. This line's prices are applied to it only when the target's PA or
            /// PV is 0.
            /// </summary>
            public void AppliqueLignePrixVide(ContexteMetier ContexteMetier)
            {

                foreach (Ligne line in _MetierEntrer.GetLignes())
                {
                    if (!line.Equals(this) && line.CritMod.Pm == CritMod.Pm)
                    {
                        foreach (Detail detail in GetDetails())
                        {
                            Detail detail2 = line.AddDetail(ContexteMetier, null, detail.No_LibTaille);
                            if (detail2.PA == 0M || detail2.PV == 0M)
                            {
                                detail2.AppliquePrix(detail);
                            }
                        }

                    }
                }
            }
            /// <summary>
            /// Applique les prix aux lignes de même mode de prix quel que soit le magasin
            /// </summary>
            public void AppliqueLignePrixAllCritMag(ContexteMetier ContexteMetier, Detail Detail_Ref, Boolean QtePrixDiff)
            {

                // When this line's Pm is true, a null Detail_Ref ends the whole method, not just
                // the current line. This line itself is included because there is no Equals check.
                // With QtePrixDiff, every size whose order is at least the reference's is priced,
                // e.g. reference order 3 updates orders 3, 4 and 5. Otherwise only the same size
                // is priced, and the loop stops at the first match.
                foreach (Ligne line in _MetierEntrer.GetLignes())
                {
                    if (line.CritMod.Pm == CritMod.Pm)
                    {
                        if (CritMod.Pm == true)
                        {
                            if (Detail_Ref == null)
                                return;

                            foreach (Detail detail in line.GetDetails())
                            {
                                if (QtePrixDiff)
                                {
                                    if (Detail_Ref.GetTaille().OrdreTaille <= detail.GetTaille().OrdreTaille)
                                    {
                                        detail.AppliquePrix(Detail_Ref);
                                    }
                                }
                                else
                                {
                                    if (Detail_Ref.GetTaille().No_LibTaille == detail.GetTaille().No_LibTaille)
                                    {
                                        detail.AppliquePrix(Detail_Ref);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When Pm is false, Detail_Ref is ignored: this line's first detail
                            // supplies the prices for every detail of each target line, and
                            // nothing is applied when this line has no details.
                            Detail det = null;
                            foreach (Detail detail in GetDetails())
                            {
                                det = detail;
                                break;
                            }
                            if (det != null)
                            {
                                foreach (Detail detail in line.GetDetails())
                                {
                                    detail.AppliquePrix(det);
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Applique le magic crit Mod juste aux magasins
            /// </summary>
            public void AppliqueLignePrixAllMag(ContexteMetier ContexteMetier, Detail Detail_Ref, Boolean QtePrixDiff)
            {

                // Targets are the lines with an equal MagicCritMod, this line included, without
                // comparing Pm. The branch taken still depends on this line's Pm, and the rules on
                // Detail_Ref, QtePrixDiff and the first detail are the same as in
                // AppliqueLignePrixAllCritMag.
                foreach (Ligne line in _MetierEntrer.GetLignes())
                {
                    if (line.CritMod.MagicCritMod.Equals(CritMod.MagicCritMod))
                    {
                        if (CritMod.Pm == true)
                        {
                            if (Detail_Ref == null)
                                return;

                            foreach (Detail detail in line.GetDetails())
                            {
                                if (QtePrixDiff)
                                {
                                    if (Detail_Ref.GetTaille().OrdreTaille <= detail.GetTaille().OrdreTaille)
                                    {
                                        detail.AppliquePrix(Detail_Ref);
                                    }
                                }
                                else
                                {
                                    if (Detail_Ref.GetTaille().No_LibTaille == detail.GetTaille().No_LibTaille)
                                    {
                                        detail.AppliquePrix(Detail_Ref);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Detail det = null;
                            foreach (Detail detail in GetDetails())
                            {
                                det = detail;
                                break;
                            }
                            if (det != null)
                            {
                                foreach (Detail detail in line.GetDetails())
                                {
                                    detail.AppliquePrix(det);
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Applique le magic crit mod magasin par magasin
            /// </summary>
            public void AppliqueLignePrixAllCrit(ContexteMetier ContexteMetier, Detail Detail_Ref, Boolean QtePrixDiff)
            {

                // Targets are the lines of the same store with the same Pm, this line included,
                // and they are priced with the same rules as in AppliqueLignePrixAllCritMag.
                foreach (Ligne line in _MetierEntrer.GetLignes())
                {
                    if (line.No_Magasin == No_Magasin && line.CritMod.Pm == CritMod.Pm)
                    {
                        if (CritMod.Pm == true)
                        {
                            if (Detail_Ref == null)
                                return;

                            foreach (Detail detail in line.GetDetails())
                            {
                                if (QtePrixDiff)
                                {
                                    if (Detail_Ref.GetTaille().OrdreTaille <= detail.GetTaille().OrdreTaille)
                                    {
                                        detail.AppliquePrix(Detail_Ref);
                                    }
                                }
                                else
                                {
                                    if (Detail_Ref.GetTaille().No_LibTaille == detail.GetTaille().No_LibTaille)
                                    {
                                        detail.AppliquePrix(Detail_Ref);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Detail det = null;
                            foreach (Detail detail in GetDetails())
                            {
                                det = detail;
                                break;
                            }
                            if (det != null)
                            {
                                foreach (Detail detail in line.GetDetails())
                                {
                                    detail.AppliquePrix(det);
                                }
                            }
                        }
                    }
                }
            }


            /// <summary>
            /// Looked up in the entry's _DicMetierDisponibilite by critmod number. It is null when
            /// the line has no critmod or the dictionary has no entry for it.
            /// </summary>
            public MetierDisponibilite MetierDisponibilite
            {
                get
                {
                    if (No_CritMod == null)
                        return null;
                    else if (_MetierEntrer._DicMetierDisponibilite.ContainsKey((long)No_CritMod))
                    {
                        return _MetierEntrer._DicMetierDisponibilite[(long)No_CritMod];
                    }
                    else
                        return null;
                }
            }

            /// <summary>
            /// Mean of the non-zero PCF values when Type is 1, or of PCF2 for any other Type. Zeros
            /// are left out of both sum and count, so 10, 0 and 14 give 12. It returns 0 when there
            /// are no details or all are zero.
            /// </summary>
            public decimal GetAveragePCF(int Type = 1)
            {
                int compteur = 0;
                decimal somme = 0;

                foreach (Detail detail in GetDetails())
                {
                    if (Type == 1)
                    {
                        if (detail.PCF != 0)
                        {
                            somme += detail.PCF;
                            compteur++;
                        }
                    }
                    else
                    {
                        if (detail.PCF2 != 0)
                        {
                            somme += detail.PCF2;
                            compteur++;
                        }
                    }

                }
                if (compteur > 0)
                {
                    return somme / (decimal)compteur;
                }

                return 0;
            }

            /// <summary>
            /// Same averaging for PV (Type 1) or PV2 (any other Type): zeros are ignored, and the
            /// result is 0 when nothing counts.
            /// </summary>
            public decimal GetAveragePV(int Type = 1)
            {
                int compteur = 0;
                decimal somme = 0;

                foreach (Detail detail in GetDetails())
                {
                    if (Type == 1)
                    {
                        if (detail.PV != 0)
                        {
                            somme += detail.PV;
                            compteur++;
                        }
                    }
                    else
                    {
                        if (detail.PV2 != 0)
                        {
                            somme += detail.PV2;
                            compteur++;
                        }
                    }

                }
                if (compteur > 0)
                {
                    return somme / (decimal)compteur;
                }
                return 0;
            }

            /// <summary>
            /// APvTTC is nullable; both null and 0 are skipped, so 20, null and 30 average to 25.
            /// </summary>
            public decimal GetAverageAPV()
            {
                int compteur = 0;
                decimal somme = 0;

                foreach (Detail detail in GetDetails())
                {
                    if (detail.APvTTC != null && detail.APvTTC != 0)
                    {
                        somme += (decimal)detail.APvTTC;
                        compteur++;

                    }



                }
                if (compteur > 0)
                {
                    return somme / (decimal)compteur;
                }
                return 0;
            }

            /// <summary>
            /// Mean of the non-zero DerPA values, or 0 when none are non-zero.
            /// </summary>
            public decimal GetAverageDerPA()
            {
                int compteur = 0;
                decimal somme = 0;

                foreach (Detail detail in GetDetails())
                {
                    if (detail.DerPA != 0)
                    {
                        somme += detail.DerPA;
                        compteur++;

                    }
                }
                if (compteur > 0)
                {
                    return somme / (decimal)compteur;
                }
                return 0;
            }

            /// <summary>
            /// Mean of the non-zero PA values when Type is 1, or of PA2 otherwise, and 0 when
            /// nothing counts.
            /// </summary>
            public decimal GetAveragePA(int Type = 1)
            {
                int compteur = 0;
                decimal somme = 0;

                foreach (Detail detail in GetDetails())
                {
                    if (Type == 1)
                    {
                        if (detail.PA != 0)
                        {
                            somme += detail.PA;
                            compteur++;
                        }
                    }
                    else
                    {
                        if (detail.PA2 != 0)
                        {
                            somme += detail.PA2;
                            compteur++;
                        }
                    }

                }
                if (compteur > 0)
                {
                    return somme / (decimal)compteur;
                }
                return 0;
            }

            /// <summary>
            /// Only details already present are zeroed; no size is created.
            /// </summary>
            private void ResetQtes()
            {
                foreach (Detail detail in GetDetails())
                {
                    detail.Qte = 0;
                }
            }
            /// <summary>
            /// With Pm it returns the free quantity of the given size's detail, or 0 when that size
            /// has none. Without Pm the size is ignored and the free quantities of all details are
            /// summed. Taille.No_LibTaille must be set when Pm is true, since .Value is read.
            /// </summary>
            public int ReturnQteGratuite(MetierModele.Taille Taille)
            {
                if (CritMod.Pm)
                {
                    Detail det = GetDetail(Taille.No_LibTaille.Value);
                    if (det != null)
                        return det.QteGratuite;
                }
                else
                {
                    int QteGratuite = 0;
                    foreach (Detail detail in GetDetails())
                    {
                        QteGratuite += detail.QteGratuite;
                    }
                    return QteGratuite;
                }
                return 0;

            }

            /// <summary>
            /// With Pm, only the given size changes. Its free quantity is set, and PA and PA2 are
            /// recomputed from PCF and PCF2 times GetAllCoefPa() times CalculCoefQteGratuite for
            /// that detail, e.g. PCF 10 with coefficients 1.2 and 0.9 gives PA 10.8.
            /// </summary>
            public void SaisieQteGratuite(MetierModele.Taille Taille, int Qte, Boolean ChecKGratuit)
            {
                if (CritMod.Pm)
                {
                    Detail det = GetDetail(Taille.No_LibTaille.Value);
                    if (det != null)
                    {
                        decimal PrixAchat = MetierEntrer.GetAllCoefPa() * MetierEntrer.CalculCoefQteGratuite(ChecKGratuit, det);
                        det.QteGratuite = Qte;
                        det.PA = det.PCF * PrixAchat;
                        det.PA2 = det.PCF2 * PrixAchat;
                    }
                    return;
                }
                // Without Pm, the whole free quantity goes to the first detail with a non-zero Qte
                // and every other detail is cleared. When no detail has a quantity, the free
                // quantity is lost.
                bool first = true;
                decimal PA = 0;
                foreach (Detail detail in GetDetails())
                {
                    detail.QteGratuite = 0;
                    if (first && detail.Qte != 0)
                    {
                        detail.QteGratuite = Qte;
                        first = false;
                    }
                }

                // Every line of the entry then has its purchase prices recomputed: the coefficient
                // is taken from each line's first detail and applied to all of that line's
                // details.
                foreach (Ligne line in MetierEntrer.GetLignes())
                {
                    first = true;
                    foreach (Detail detail in line.GetDetails())
                    {
                        if (first)
                        {
                            PA = MetierEntrer.GetAllCoefPa() * MetierEntrer.CalculCoefQteGratuite(ChecKGratuit, detail);
                            first = false;
                        }
                        detail.PA = detail.PCF * PA;
                        detail.PA2 = detail.PCF2 * PA;
                    }
                }
            }
        }

        /// <summary>
        /// Plain holder for a store number, the enpvht flag and no_pays, with no behavior of its
        /// own.
        /// </summary>
        private class CMagasin
        {
            public long no_magasin;
            public bool enpvht;
            public long no_pays;
        }

    }
}

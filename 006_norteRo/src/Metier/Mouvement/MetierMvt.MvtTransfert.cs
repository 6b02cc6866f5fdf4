/*
 * Computes and writes per-size quantities for one combination of model criterion (_CritMod), store
 * and optional linked store. GetQuantite maps each TypeLigneAffiche to a figure. It reads from the
 * product life context from VieProduit, from the per-criterion transfer-order dictionaries, or by
 * walking the shared nested _DicMvtDet dictionary keyed by criterion magic number, store,
 * direction, size order and second store. Several line kinds are built by calling GetQuantite
 * again for other kinds. The total and metric methods add sizes 1 to NombreMaxTaille and pair a
 * raw value with its converted display. SetQuantite and SetPV write back into the same detail data
 * under the parent's MutexRead lock.
 */
using System.Collections.Generic;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        public partial class MvtTransfert : IMetierData
        {
            /// <summary>
            /// Returns the quantity of one size (Ordre, 1-based) for the requested line kind, and
            /// reports through RefExiste whether backing data was found. Each case sets or
            /// overwrites RefExiste in its own way, so read it only after the call returns.
            /// </summary>
            public int GetQuantite(int Ordre, TypeLigneAffiche TypeLigneAffiche, ref bool RefExiste)
            {
                // Defaults to true; only the missing-context lookup and the individual cases below
                // clear it.
                RefExiste = true;
                MetierModele.InfoVieProduit vCtxQte = null;
                // With no VieProduit source, an empty context is used but RefExiste stays true.
                // With a source that has no entry for this store, criterion and size, RefExiste
                // becomes false. The lookup runs for every line kind, even those that never read
                // vCtxQte.
                if (_MetierMvt.VieProduit != null)
                {
                    vCtxQte = _MetierMvt.VieProduit.GetInfoVieProduit(_No_Magasin, _CritMod, Ordre);
                    if (vCtxQte == null)
                    {
                        vCtxQte = MetierModele.InfoVieProduit.Empty;
                        RefExiste = false;
                    }
                }
                else
                {
                    vCtxQte = MetierModele.InfoVieProduit.Empty;
                }

                switch (TypeLigneAffiche)
                {
                    case TypeLigneAffiche.Cde:
                    {
                            // Under reception by transfer order, the single-store demand already
                            // entered is taken out of the ordered quantity so it is not counted
                            // twice.
                            int qteDemandeMagasinUnique = 0;
                            if (_MetierMvt.IsRecCdeParTra())
                            {
                                // The nested call's flag goes to a throwaway variable so it cannot
                                // change this call's RefExiste.
                                bool faux = false;
                                qteDemandeMagasinUnique = GetQuantite(Ordre, TypeLigneAffiche.DemandeMagUnique, ref faux);
                            }

                            int resultatQuantite = 0;
                            // Only the remaining order is clamped at zero; Qcip and Qtrarep are
                            // then added unclamped. Example: Cde 8, demand 10, Qcip 2, Qtrarep 1
                            // gives 0 + 2 + 1 = 3.
                            if ((vCtxQte.Cde - qteDemandeMagasinUnique) > 0)
                                resultatQuantite = (vCtxQte.Cde - qteDemandeMagasinUnique);
                            return (resultatQuantite + vCtxQte.Qcip + vCtxQte.Qtrarep);
                    }

                    case TypeLigneAffiche.QciM:
                        return vCtxQte.Qcim;

                    case TypeLigneAffiche.Vte:
                        // Sales combine the Qvt and QRev figures of the context.
                        return (vCtxQte.Qvt + vCtxQte.QRev);

                    case TypeLigneAffiche.Liv:
                        // Deliveries and available stock come straight from the context, so they
                        // are 0 whenever the empty context was used.
                        return vCtxQte.LivFullTheoric;

                    case TypeLigneAffiche.Stock:
                        return vCtxQte.StockDispo;

                    // The total of transfer orders is read only for the reception store, from a
                    // dictionary keyed by criterion number then size. Any missing level, or a null
                    // no_critmod, returns 0 with RefExiste false.
                    case TypeLigneAffiche.QtTotalCdeTra:
                        // No_magasin == magasin de réception
                        if (_No_Magasin == _MetierMvt.GetMagasinReception() && _CritMod["no_critmod"] != null)
                        {
                            // The unboxing cast requires no_critmod to hold a boxed long; any
                            // other boxed numeric type throws.
                            long cleCritmod = (long)_CritMod["no_critmod"];
                            if (_MetierMvt._DicCritModPosTailleQteCde.ContainsKey(cleCritmod))
                            {
                                if (_MetierMvt._DicCritModPosTailleQteCde[cleCritmod].ContainsKey(Ordre))
                                {
                                    return _MetierMvt._DicCritModPosTailleQteCde[cleCritmod][Ordre];
                                }
                            }
                        }
                        RefExiste = false;
                        return 0;

                    // Unlike the total, per-store transfer orders are read for any store, from a
                    // dictionary keyed by criterion, origin store (this row's store) and size.
                    case TypeLigneAffiche.QtCdeTra:
                        if (_CritMod["no_critmod"] != null)
                        {
                            long cleCritmod = (long)_CritMod["no_critmod"];
                            long magasinOrigine = this._No_Magasin;
                            if (_MetierMvt._DicCritModMagPosTailleQteCde.ContainsKey(cleCritmod))
                            {
                                if (_MetierMvt._DicCritModMagPosTailleQteCde[cleCritmod].ContainsKey(magasinOrigine))
                                {
                                    if (_MetierMvt._DicCritModMagPosTailleQteCde[cleCritmod][magasinOrigine].ContainsKey(Ordre))
                                    {
                                        return _MetierMvt._DicCritModMagPosTailleQteCde[cleCritmod][magasinOrigine][Ordre];
                                    }
                                }
                            }
                        }
                        RefExiste = false;
                        return 0;

                    // Remaining transfer order for this store. The single-store demand is
                    // subtracted when IsRecCdeParTraLaVraix holds and added otherwise, then a
                    // negative result becomes 0. Example: order 5 and demand 7 give -2, returned
                    // as 0. RefExiste is true if either part was found.
                    case TypeLigneAffiche.QtCdeTraRes:
                        {
                            bool e1 = false, e2 = false;
                            int qte = 0;
                            if (this.Metier.IsRecCdeParTraLaVraix())
                            {
                                // Pas de violettes
                                qte = GetQuantite(Ordre, TypeLigneAffiche.QtCdeTra, ref e1) - GetQuantite(Ordre, TypeLigneAffiche.DemandeMagUnique, ref e2);    // Paramettrage RCT + RCSA_RECEPTION_PAR_CDE_TRANSFERT
                            }
                            else
                            {
                                // violettes
                                qte = GetQuantite(Ordre, TypeLigneAffiche.QtCdeTra, ref e1) + GetQuantite(Ordre, TypeLigneAffiche.DemandeMagUnique, ref e2);
                            }

                            RefExiste = (e1 || e2);
                            return (qte <= 0) ? 0 : qte;
                        }

                    // Same as the per-store remainder, but built on the total transfer order and
                    // the full Demande line.
                    case TypeLigneAffiche.QtTotalCdeTraRes:
                        {
                            bool e1 = false, e2 = false;
                            int qte = 0;
                            if (this.Metier.IsRecCdeParTraLaVraix())
                            {
                                // Pas de violettes
                                qte = GetQuantite(Ordre, TypeLigneAffiche.QtTotalCdeTra, ref e1) - GetQuantite(Ordre, TypeLigneAffiche.Demande, ref e2);    // Paramettrage RCT + RCSA_RECEPTION_PAR_CDE_TRANSFERT
                            }
                            else
                            {
                                // violettes
                                qte = GetQuantite(Ordre, TypeLigneAffiche.QtTotalCdeTra, ref e1) + GetQuantite(Ordre, TypeLigneAffiche.Demande, ref e2);
                            }

                            RefExiste = e1 || e2;
                            return (qte <= 0) ? 0 : qte;
                        }

                    // All these kinds read one column of the detail records. RefExiste starts
                    // false and becomes true only when some contributing record has IsCreation
                    // false.
                    case TypeLigneAffiche.Demande:
                    case TypeLigneAffiche.QtCde:
                    case TypeLigneAffiche.QtMvt:
                    case TypeLigneAffiche.QtA:
                    case TypeLigneAffiche.QtMvtCde:
                    case TypeLigneAffiche.DemandeMagUnique:
                        {
                            RefExiste = false;
                            int qte = 0;
                            int e = 1;
                            string varQte = "qt_cde";
                            // The column is chosen from the field _Type, not from the
                            // TypeLigneAffiche argument; the argument only decides that this
                            // branch runs. Demande and DemandeMagUnique also read qt_cde.
                            switch (_Type)
                            {
                                case TypeLigneAffiche.Demande:
                                case TypeLigneAffiche.DemandeMagUnique:
                                    e = _Sens;
                                    varQte = "qt_cde";
                                    break;

                                case TypeLigneAffiche.QtCde:
                                    varQte = "qt_cde";
                                    break;

                                case TypeLigneAffiche.QtMvt:
                                    varQte = "qt_mvt";
                                    break;

                                case TypeLigneAffiche.QtA:
                                    varQte = "qt_a";
                                    break;

                                case TypeLigneAffiche.QtMvtCde:
                                    varQte = "qt_mvtcde";
                                    break;
                            }

                            // How records are picked depends on the header's movement type; types
                            // not listed here leave qte at 0.
                            switch (_MetierMvt.GetMvtEntTypeEntConfiguration())
                            {
                                case TypeRealMvt.EmissionStock:
                                case TypeRealMvt.ReceptionStock:
                                    // _Demande indexes the criterion and store levels without
                                    // checking, so both keys are tested here first.
                                    if (_MetierMvt._DicMvtDet.ContainsKey(_CritMod.MagicNumber.Magic) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].ContainsKey(_No_Magasin))
                                    {
                                        _Demande(_CritMod.MagicNumber, _No_Magasin, _Sens, Ordre, ref qte, ref RefExiste, varQte);

                                        // With reception by transfer order, the Demande line also
                                        // adds the records stored under direction -1. In that mode
                                        // _Demande weights them +1.
                                        if (_MetierMvt.IsRecCdeParTra() && TypeLigneAffiche == TypeLigneAffiche.Demande)
                                        {
                                            // virtuellement on ajoute les commandes pour evenement CDE TRA
                                            _Demande(_CritMod.MagicNumber, _No_Magasin, -1, Ordre, ref qte, ref RefExiste, varQte);
                                        }
                                    }
                                    break;

                                case TypeRealMvt.Devis:
                                case TypeRealMvt.CommmandeClient:
                                case TypeRealMvt.VenteClient:
                                    if (_MetierMvt._DicMvtDet.ContainsKey(_CritMod.MagicNumber.Magic))
                                    {
                                        // A linked store of null or 0 means no single link. The
                                        // else branch then sums every record for this direction
                                        // and size across all outer stores, each weighted +1
                                        // without filtering on this row's store.
                                        long mg = _No_MagasinLien ?? 0;
                                        if (mg != 0)
                                        {
                                            if (_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].ContainsKey(mg))
                                            {
                                                e = 1;
                                                // With a link, only the record filed under the
                                                // linked store and keyed by this row's store counts.
                                                if(_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][mg].ContainsKey(_Sens) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][mg][_Sens].ContainsKey(Ordre) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][mg][_Sens][Ordre].ContainsKey(_No_Magasin))
                                                {
                                                    TClassTable TMvtDet = _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][mg][_Sens][Ordre][_No_Magasin];
                                                    qte += (int)TMvtDet[varQte] * e;
                                                    RefExiste = !TMvtDet.IsCreation | RefExiste;
                                                }
                                            }
                                        }
                                        else // Somme de tous
                                        {
                                            foreach (long m in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].Keys)
                                            {
                                                if(_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].ContainsKey(m) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m].ContainsKey(_Sens) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens].ContainsKey(Ordre))
                                                {
                                                    foreach( long mr in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens][Ordre].Keys)
                                                    {
                                                        e = 1;
                                                        TClassTable TMvtDet = _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens][Ordre][mr];
                                                        qte += (int)TMvtDet[varQte] * e;
                                                        RefExiste = !TMvtDet.IsCreation | RefExiste;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;

                                // The single-link read matches the branch above; the sum over all
                                // stores differs in how it applies signs.
                                case TypeRealMvt.CommandeInterne:
                                    if (_MetierMvt._DicMvtDet.ContainsKey(_CritMod.MagicNumber.Magic))
                                    {
                                        long idMagD = _No_MagasinLien ?? 0;
                                        if (idMagD != 0)
                                        {
                                            if (_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].ContainsKey(idMagD))
                                            {
                                                e = 1;
                                                if (_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][idMagD].ContainsKey(_Sens) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][idMagD][_Sens].ContainsKey(Ordre) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][idMagD][_Sens][Ordre].ContainsKey(_No_Magasin))
                                                {
                                                    TClassTable TMvtDet = _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][idMagD][_Sens][Ordre][_No_Magasin];
                                                    qte += (int)TMvtDet[varQte] * e;
                                                    RefExiste = !TMvtDet.IsCreation | RefExiste;
                                                }
                                            }
                                        }
                                        else // Somme de tous
                                        {
                                            foreach (long m in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].Keys)
                                            {
                                                if (_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].ContainsKey(m) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m].ContainsKey(_Sens) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens].ContainsKey(Ordre))
                                                {
                                                    foreach (long mr in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens][Ordre].Keys)
                                                    {
                                                        // Sign rule: records whose outer key is this store
                                                        // are subtracted. Records from other stores count
                                                        // only when their inner key is this store, and the
                                                        // rest are skipped. Example with store 5: [5]..[7]
                                                        // qty 3 gives -3, [7]..[5] qty 2 gives +2, [7]..[9]
                                                        // is skipped, total -1.
                                                        if (_No_Magasin == m)
                                                            e = -1;
                                                        else if (mr != _No_Magasin)
                                                            continue;
                                                        else
                                                            e = 1;

                                                        TClassTable TMvtDet = _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens][Ordre][mr];
                                                        qte += (int)TMvtDet[varQte] * e;
                                                        RefExiste = !TMvtDet.IsCreation | RefExiste;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }

                            return qte;
                        }

                    // Final stock starts from the context's available stock and adds signed detail
                    // quantities. RefExiste keeps its value from the context lookup and is only
                    // ever raised here.
                    case TypeLigneAffiche.StockFin:
                        {
                            int res = vCtxQte.StockDispo;

                            switch (_MetierMvt.GetMvtEntTypeEntConfiguration())
                            {
                                case TypeRealMvt.EmissionStock:
                                case TypeRealMvt.ReceptionStock:
                                    if (_MetierMvt._DicMvtDet.ContainsKey(_CritMod.MagicNumber.Magic) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].ContainsKey(_No_Magasin))
                                    {
                                        // For emission and reception, every direction under this
                                        // store is walked for the size. Each record's sign comes
                                        // from the sens column two levels up its parent chain, not
                                        // from the dictionary key.
                                        foreach (Dictionary<int, Dictionary<long, TClassTable>> DSensDetCritMod in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][_No_Magasin].Values)
                                        {
                                            if (DSensDetCritMod.ContainsKey(Ordre))
                                            {
                                                foreach (TClassTable TMvtDet in DSensDetCritMod[Ordre].Values)
                                                {
                                                    // The cast assumes the grandparent's sens column
                                                    // holds a boxed int.
                                                    int de = (int)TMvtDet.Parent.Parent["sens"];
                                                    res += (int)TMvtDet["qt_cde"] * de;
                                                    RefExiste = !TMvtDet.IsCreation | RefExiste;
                                                }
                                            }
                                        }
                                    }

                                    // Under reception by transfer order, the reception store also
                                    // adds the Demande line, which itself includes the direction
                                    // -1 orders; the nested flag is discarded.
                                    if (_MetierMvt.IsRecCdeParTra())
                                    {
                                        if (_No_Magasin == _MetierMvt.GetMagasinReception())
                                        {
                                            bool faux = false;
                                            res += GetQuantite(Ordre, TypeLigneAffiche.Demande, ref faux);
                                        }
                                    }
                                    break;

                                case TypeRealMvt.CommandeInterne:
                                case TypeRealMvt.Devis:
                                case TypeRealMvt.CommmandeClient:
                                    if (_MetierMvt._DicMvtDet.ContainsKey(_CritMod.MagicNumber.Magic))
                                    {
                                        // Internal orders, quotes and client orders use the
                                        // subtract-own, add-incoming sign rule of the internal
                                        // order demand sum, applied to qt_cde.
                                        int e = -1;

                                        foreach (long m in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].Keys)
                                        {
                                            if (_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].ContainsKey(m) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m].ContainsKey(_Sens) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens].ContainsKey(Ordre))
                                            {
                                                foreach (long mr in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens][Ordre].Keys)
                                                {
                                                    if (_No_Magasin == m)
                                                        e = -1;
                                                    else if (mr != _No_Magasin)
                                                        continue;
                                                    else
                                                        e = 1;

                                                    TClassTable TMvtDet = _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens][Ordre][mr];
                                                    res += (int)TMvtDet["qt_cde"] * e;
                                                    RefExiste = !TMvtDet.IsCreation | RefExiste;
                                                }
                                            }
                                        }
                                    }
                                    break;

                                case TypeRealMvt.VenteClient:
                                    if (_MetierMvt._DicMvtDet.ContainsKey(_CritMod.MagicNumber.Magic))
                                    {
                                        foreach (long m in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].Keys)
                                        {
                                            if (_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].ContainsKey(m) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m].ContainsKey(_Sens) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens].ContainsKey(Ordre))
                                            {
                                                foreach (long mr in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens][Ordre].Keys)
                                                {
                                                    TClassTable TMvtDet = _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens][Ordre][mr];
                                                    // Client sales add every record for this direction
                                                    // and size from all stores, weighted by _Sens rather
                                                    // than by store.
                                                    res += (int)TMvtDet["qt_cde"] * _Sens;
                                                    RefExiste = !TMvtDet.IsCreation | RefExiste;
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }

                            return res;
                        }

                    // The remaining quantity per record is qt_cde minus qt_mvtcde minus qt_a,
                    // multiplied by a sign. Example: 10 ordered, 4 moved and 1 in qt_a give 5, or
                    // -5 when _Sens is -1.
                    case TypeLigneAffiche.QteReste:
                        {
                            int res = 0;
                            int e = _Sens;

                            switch (_MetierMvt.GetMvtEntTypeEntConfiguration())
                            {
                                case TypeRealMvt.EmissionStock:
                                case TypeRealMvt.ReceptionStock:
                                    if(_MetierMvt._DicMvtDet.ContainsKey(_CritMod.MagicNumber.Magic) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].ContainsKey(_No_Magasin) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][_No_Magasin].ContainsKey(_Sens) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][_No_Magasin][_Sens].ContainsKey(Ordre))
                                    {
                                        // The record for the linked store, or key 0 when there is
                                        // no link, is used alone. All records are summed only when
                                        // no link is set and that key is absent. A link with no
                                        // record gives 0.
                                        long idMagD = _No_MagasinLien ?? 0;
                                        if(_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][_No_Magasin][_Sens][Ordre].ContainsKey(idMagD))
                                        {
                                            TClassTable TMvtDet = _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][_No_Magasin][_Sens][Ordre][idMagD];
                                            res += ((int)TMvtDet["qt_cde"] - (int)TMvtDet["qt_mvtcde"] - (int)TMvtDet["qt_a"]) * e;
                                            RefExiste = !TMvtDet.IsCreation | RefExiste;
                                        }
                                        else if(_No_MagasinLien == null) // Tous les magasins
                                        {
                                            foreach(TClassTable TMvtDet in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][_No_Magasin][_Sens][Ordre].Values)
                                            {
                                                res += ((int)TMvtDet["qt_cde"] - (int)TMvtDet["qt_mvtcde"] - (int)TMvtDet["qt_a"]) * e;
                                                RefExiste = !TMvtDet.IsCreation | RefExiste;
                                            }
                                        }
                                    }
                                    break;

                                case TypeRealMvt.CommandeInterne:
                                case TypeRealMvt.Devis:
                                case TypeRealMvt.CommmandeClient:
                                case TypeRealMvt.VenteClient:
                                    if (_MetierMvt._DicMvtDet.ContainsKey(_CritMod.MagicNumber.Magic))
                                    {
                                        long idMagD = _No_MagasinLien ?? 0;
                                        if (idMagD != 0)
                                        {
                                            if (_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].ContainsKey(idMagD))
                                            {
                                                // With a link, the sign is forced to +1 instead of
                                                // _Sens.
                                                e = 1;
                                                if(_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][idMagD].ContainsKey(_Sens) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][idMagD][_Sens].ContainsKey(Ordre) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][idMagD][_Sens][Ordre].ContainsKey(_No_Magasin))
                                                {
                                                    TClassTable TMvtDet = _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][idMagD][_Sens][Ordre][_No_Magasin];
                                                    res += ((int)TMvtDet["qt_cde"] - (int)TMvtDet["qt_mvtcde"] - (int)TMvtDet["qt_a"]) * e;
                                                    RefExiste = !TMvtDet.IsCreation | RefExiste;
                                                }
                                            }
                                        }
                                        else // Somme de tous
                                        {
                                            // Without a link, the sign rule of the internal order
                                            // sum applies.
                                            foreach (long m in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].Keys)
                                            {
                                                if(_MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic].ContainsKey(m) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m].ContainsKey(_Sens) && _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens].ContainsKey(Ordre))
                                                {
                                                    foreach(long mr in _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens][Ordre].Keys)
                                                    {
                                                        if (_No_Magasin == m)
                                                            e = -1;
                                                        else if (mr != _No_Magasin)
                                                            continue;
                                                        else
                                                            e = 1;

                                                        TClassTable TMvtDet = _MetierMvt._DicMvtDet[_CritMod.MagicNumber.Magic][m][_Sens][Ordre][mr];
                                                        res += ((int)TMvtDet["qt_cde"] - (int)TMvtDet["qt_mvtcde"] - (int)TMvtDet["qt_a"]) * e;
                                                        RefExiste = !TMvtDet.IsCreation | RefExiste;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }

                            return res;
                        }

                    // End stock with pending flows: final stock minus the positive part of QciM
                    // plus the positive part of Cde. Example: StockFin 12, QciM 4 and Cde 3 give
                    // 11; a QciM of -2 is treated as 0.
                    case TypeLigneAffiche.QteStockFinAttente:
                        {
                            bool e1 = false;

                            int QciM = GetQuantite(Ordre, TypeLigneAffiche.QciM, ref e1);
                            int StockFin = GetQuantite(Ordre, TypeLigneAffiche.StockFin, ref RefExiste);
                            int Cde = GetQuantite(Ordre, TypeLigneAffiche.Cde, ref RefExiste);

                            // The QciM call's flag is merged into the value left in RefExiste by
                            // the nested calls.
                            RefExiste = RefExiste | e1;
                            return (StockFin - ((QciM > 0) ? QciM : 0) + ((Cde > 0) ? Cde : 0));
                        }
                }

                // Line kinds without a case return 0, with RefExiste as set by the context lookup.
                return 0;
            }

            /// <summary>
            /// Stores a manual selling price for one size only when bit 0x2 of manuel is set and
            /// Ordre is within 1..NombreMaxTaille. Otherwise, or when the row is not Modifiable or
            /// no detail exists for the computed key, nothing changes.
            /// </summary>
            internal void SetPV(ContexteMetier ContexteMetier, int manuel, int Ordre, decimal? pve, decimal? pvht)
            {
                if ((manuel & 0x2) == 0x2 && Ordre >= 1 && Ordre <= _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille)
                {
                    lock (_MetierMvt.MutexRead)
                    {
                        if (Modifiable)
                        {
                            long ClefDetail;
                            // _CleDetail returns the dictionary holding the detail for this store,
                            // link, criterion, size and direction, and the key into it through
                            // ClefDetail.
                            Dictionary<long, TClassTable> DicMvtDet = _MetierMvt._CleDetail( _No_Magasin, _No_MagasinLien, _CritMod.MagicNumber, Ordre, _Sens, out ClefDetail);
                            if (DicMvtDet.ContainsKey(ClefDetail))
                            {
                                // SetPV
                                if (pve != null)
                                {
                                    // A tax-inclusive price wins over a tax-excluded one, and the
                                    // other price is cleared. Bit 0x2 is ORed into the record's
                                    // manuel flags, keeping its other bits. With both prices null,
                                    // nothing changes.
                                    DicMvtDet[ClefDetail]["pvttc"] = pve;
                                    DicMvtDet[ClefDetail]["pvht"] = null;
                                    DicMvtDet[ClefDetail]["manuel"] = (int)DicMvtDet[ClefDetail]["manuel"] | 0x2;
                                }
                                // SetPV HT
                                else if (pvht != null)
                                {
                                    // The tax-excluded price is used only when no tax-inclusive
                                    // price was given.
                                    DicMvtDet[ClefDetail]["pvht"] = pvht;
                                    DicMvtDet[ClefDetail]["pvttc"] = null;
                                    DicMvtDet[ClefDetail]["manuel"] = (int)DicMvtDet[ClefDetail]["manuel"] | 0x2;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Adds one column of this store's detail records for a direction and size into qte,
            /// weighted by a sign. Precondition: the criterion key and the No_Magasin key exist in
            /// _DicMvtDet, as the caller checks.
            /// </summary>
            private void _Demande(MagicNumber MagicCritmod, long No_Magasin, int Sens, int Ordre, ref int qte, ref bool RefExiste, string variable)
            {
                int e;

                // A positive direction is its own weight. Zero or negative weights +1 under
                // reception by transfer order, and the direction itself otherwise. Example: Sens
                // -1 adds quantities in that mode and subtracts them without it; Sens 0 without it
                // adds nothing.
                if(Sens > 0)
                {
                    e = Sens;
                }
                else    // Sens < 0 OU Sens == 0
                {
                    if(_MetierMvt.IsRecCdeParTra())
                    {
                        e = 1;
                    }
                    else
                    {
                        e = Sens;
                    }
                }

                if (_MetierMvt._DicMvtDet[MagicCritmod.Magic][No_Magasin].ContainsKey(Sens) && _MetierMvt._DicMvtDet[MagicCritmod.Magic][No_Magasin][Sens].ContainsKey(Ordre))
                {
                    // The record keyed by the linked store, or by 0 when there is none, is taken
                    // alone. All records are summed only when there is no link and no key 0
                    // record.
                    long idMagD = _No_MagasinLien ?? 0;
                    if(_MetierMvt._DicMvtDet[MagicCritmod.Magic][No_Magasin][Sens][Ordre].ContainsKey(idMagD))
                    {
                        TClassTable TMvtDet = _MetierMvt._DicMvtDet[MagicCritmod.Magic][No_Magasin][Sens][Ordre][idMagD];
                        qte += ((int)TMvtDet[variable] * e);
                        RefExiste = !TMvtDet.IsCreation | RefExiste;
                    }
                    else if (_No_MagasinLien == null) // Somme de tous
                    {
                        int s = Sens;

                        if (_MetierMvt._DicMvtDet[MagicCritmod.Magic][No_Magasin].ContainsKey(s) && _MetierMvt._DicMvtDet[MagicCritmod.Magic][No_Magasin][s].ContainsKey(Ordre))
                            foreach (TClassTable TMvtDet in _MetierMvt._DicMvtDet[MagicCritmod.Magic][No_Magasin][s][Ordre].Values)
                            {
                                qte += ((int)TMvtDet[variable] * e);
                                RefExiste = !TMvtDet.IsCreation | RefExiste;
                            }
                    }
                }
            }

            /// <summary>
            /// Adds sizes 1 to NombreMaxTaille through the single-argument GetQuantite overload;
            /// the loop index is shifted because sizes start at 1.
            /// </summary>
            public int GetQuantiteTotal()
            {
                int qte = 0;

                for (int i = 0; i < _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
                {
                    int currentQte = GetQuantite(i + 1);

                    qte += currentQte;
                }

                return qte;
            }

            /// <summary>
            /// Same sum for a given line kind. Each size's RefExiste result overwrites the previous
            /// one and is not returned.
            /// </summary>
            public int GetQuantiteTotal(TypeLigneAffiche TypeLigneAffiche)
            {
                bool faux = true;
                int qte = 0;
                for (int i = 0; i < _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
                {
                    int currentQte = GetQuantite(i + 1, TypeLigneAffiche, ref faux);

                    qte += currentQte;
                }

                return qte;
            }

            public object[] GetQuantiteMetrique(int Ordre)
            {
                int qte = GetQuantite(Ordre);

                return GetValeurMetrique(qte);
            }

            public object[] GetQuantiteMetriqueTotal()
            {
                int qte = GetQuantiteTotal();

                return GetValeurMetrique(qte);
            }

            /// <summary>
            /// PerfVte is a ratio, so its total is recomputed from summed sales and stock rather
            /// than by adding per-size values.
            /// </summary>
            public object[] GetQuantiteMetriqueTotal(TypeLigneAffiche TypeLigneAffiche)
            {
                if (TypeLigneAffiche == TypeLigneAffiche.PerfVte)
                {
                    return GetPerfVteTotal();
                }

                int qte = GetQuantiteTotal(TypeLigneAffiche);

                return GetValeurMetrique(qte);
            }

            /// <summary>
            /// Pairs the sales performance returned by GetInfos for one size with a percent label.
            /// </summary>
            public object[] GetPerfVte(int Ordre)
            {
                bool faux = true;
                decimal qte = GetInfos(Ordre, TypeLigneAffiche.PerfVte, ref faux);

                return new object[] { qte, "%" };
            }

            /// <summary>
            /// Total sales performance is total sales divided by total sales plus total stock over
            /// all sizes, left as a fraction. Example: 30 sold and 70 in stock give 0.3.
            /// </summary>
            public object[] GetPerfVteTotal()
            {
                decimal qte;
                int qGetColCritModTailleVente;
                int qGetColCritModTailleStock;

                qte = 0;

                bool faux = true;
                qGetColCritModTailleVente = 0;
                for (int i = 0; i < this._MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
                {
                    qGetColCritModTailleVente += this.GetQuantite(i + 1, TypeLigneAffiche.Vte, ref faux);
                }

                qGetColCritModTailleStock = 0;
                for (int i = 0; i < this._MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
                {
                    qGetColCritModTailleStock += this.GetQuantite(i + 1, TypeLigneAffiche.Stock, ref faux);
                }

                // A zero denominator returns 0 instead of dividing.
                if ((qGetColCritModTailleVente + qGetColCritModTailleStock) != 0)
                {
                    qte = (decimal)qGetColCritModTailleVente / (qGetColCritModTailleVente + qGetColCritModTailleStock);
                }

                return new object[] { qte, "%" };
            }

            /// <summary>
            /// Pairs the raw quantity with a display form. The value is converted between the
            /// model's selling and buying size settings, then formatted with the model unit.
            /// </summary>
            public object[] GetValeurMetrique(int Valeur)
            {
                return new object[] { Valeur, RepCommon.ConvertionMetrique.AfficheQte(this._MetierMvt.GetModeleUnite(), RepCommon.ConvertionMetrique.Convert((decimal)Valeur, this._MetierMvt.GetModeleTailleEnVente(), this._MetierMvt.GetModeleTailleEnAchat()), this._MetierMvt.GetModeleTailleEnAchat()) };
            }

            /// <summary>
            /// Passes through the current header's pricing, which SetQuantite hands to each detail
            /// it creates.
            /// </summary>
            public RepCommon.Tarification Tarification
            {
                get
                {
                    return this._MetierMvt.GetMvtEntTarificationEnCours();
                }
            }

            public SaisiePrix SaisiePrix
            {
                get
                {
                    return this._MetierMvt.GetSaisiePrixEnCours();
                }
            }

            /// <summary>
            /// Convenience overload that discards the magic numbers of the created details.
            /// </summary>
            public int SetQuantite(ContexteMetier ContexteMetier, int Ordre, int Qte, bool Force = false)
            {
                MagicNumber hi;
                MagicNumber lo;

                return this.SetQuantite(ContexteMetier, Ordre, Qte, Force, out hi, out lo);
            }

            /// <summary>
            /// Writes a quantity for one size and returns the quantity actually applied, after
            /// caps. Out-of-range sizes return 0 with both outputs null.
            /// </summary>
            public int SetQuantite(ContexteMetier ContexteMetier, int Ordre, int Qte, bool ForceQte, out MagicNumber MagicDetailEmis, out MagicNumber MagicDetailRecep)
            {
                if (Ordre >= 1 && Ordre <= _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille)
                {
                    // The whole write, including the nested GetQuantite calls used for capping,
                    // runs inside the parent's MutexRead.
                    lock (_MetierMvt.MutexRead)
                    {
                        MagicDetailEmis = null;
                        MagicDetailRecep = null;

                        // A row that is not Modifiable changes nothing but still returns the
                        // requested quantity.
                        if (this.Modifiable)
                        {
                            // The cap applies when _StockFinEmetteur is set, _Negatif is false and
                            // ForceQte is false, and then only for a transfer or an emitter with a
                            // negative direction. Qte is capped at the emitter's final stock for
                            // this size plus this row's current quantity. Example: emitter 3, row
                            // 2, request 8 gives 5; a negative cap gives 0.
                            if (this._StockFinEmetteur != null && !_MetierMvt._Negatif && ForceQte == false)
                            {
                                int e;
                                if (this._No_MagasinLien != null || this._StockFinEmetteur._Sens < 0)
                                {
                                    e = this._StockFinEmetteur.GetQuantite(Ordre) + this.GetQuantite(Ordre);

                                    if (Qte > e)
                                    {
                                        Qte = (e < 0) ? 0 : e;
                                    }
                                }
                            }

                            // Negative quantities are kept only for the VteEnGros sub-type; every
                            // other sub-type raises them to 0.
                            if (Metier.GetMvtEntSousTypeConfiguration() != TypeUniversalMvt.VteEnGros)
                            {
                                if (Qte < 0) Qte = 0;
                            }

                            // With a linked store, a header pair is fetched or created from the
                            // linked store to this store. A detail is written under each header
                            // present, reception first.
                            if (this._No_MagasinLien != null)
                            {
                                MagicNumber MagicEntEmis;
                                MagicNumber MagicEntRecep;

                                _MetierMvt.AddEnteteTransfert((long)this._No_MagasinLien, this._No_Magasin, out MagicEntEmis, out MagicEntRecep);

                                if (MagicEntRecep != null)
                                {
                                    TClassTable TRecep = _MetierMvt.AddDetailClassTable(ContexteMetier, MagicEntRecep, this._CritMod.MagicNumber, Ordre, Qte, this.Tarification, this.SaisiePrix);

                                    // A failed detail creation returns 0 and leaves _IsSaisie
                                    // unset.
                                    if (TRecep == null)
                                        return 0;

                                    MagicDetailRecep = TRecep.MagicNumber;
                                }

                                TClassTable TEmis = _MetierMvt.AddDetailClassTable(ContexteMetier, MagicEntEmis, this._CritMod.MagicNumber, Ordre, Qte, this.Tarification, this.SaisiePrix);

                                if (TEmis == null)
                                    return 0;

                                MagicDetailEmis = TEmis.MagicNumber;
                            }
                            else
                            {
                                // Without a link, a single header for this store and sub-type
                                // holds the detail.
                                MagicNumber MagicEnt = _MetierMvt.AddMagasin(this._No_Magasin, this.Metier.GetMvtEntSousTypeConfiguration());
                                TClassTable TEmis = _MetierMvt.AddDetailClassTable(ContexteMetier, MagicEnt, this._CritMod.MagicNumber, Ordre, Qte, this.Tarification, this.SaisiePrix);

                                if (TEmis == null)
                                    return 0;

                                MagicDetailEmis = TEmis.MagicNumber;
                            }

                            // Marks the parent as having user input, only after every detail was
                            // created.
                            _MetierMvt._IsSaisie = true;
                        }

                        return Qte;
                    }
                }
                else
                {
                    MagicDetailEmis = null;
                    MagicDetailRecep = null;
                    return 0;
                }
            }

            /// <summary>
            /// Array form for boxed values. Qte[0] is converted to int and written with ForceQte
            /// false, then replaced in the same array by the applied quantity; a null entry
            /// converts to 0.
            /// </summary>
            public object[] SetQuantite(ContexteMetier ContexteMetier, int Ordre, object[] Qte)
            {
                Qte[0] = this.SetQuantite(ContexteMetier, Ordre, System.Convert.ToInt32(Qte[0]), false);

                return Qte;
            }
        }
    }
}

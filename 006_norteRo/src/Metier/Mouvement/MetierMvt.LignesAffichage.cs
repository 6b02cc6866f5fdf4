/*
 * Models the quantity grids of a transfer or order screen. A Commande keeps one quantity per size
 * order number (Ordre), and can cap new quantities by a linked remaining-stock MagasinCde. Each
 * MagasinCde is a display line of a Commande: its constructor uses the line type and the inversion
 * flag to pick the sending and receiving store, which MvtTransfert line it reads and whether it
 * can be edited. MvtTransfert gives translated row labels, per-size quantities and ratios. Its
 * AddQuantite moves an added or removed quantity between the line itself and the matching demand
 * line of the same store pair.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.Win32;

using RepGestionBase;
using RepGestionBase.Replication;

using RepMetier;


namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        #region Maj commandes

        public partial class MajCde : CMetier
        {
            public partial class MagasinCde : IMetierData
            {
                /// <summary>
                /// Kind of display row; the constructor reads it to choose which MvtTransfert line
                /// backs this row and whether the row can be edited.
                /// </summary>
                public enum TypeLigne {Demande, Saisie, Stock, StockApres}

                /// <summary>
                /// Array form of the setter for grid binding: only element 0 is converted to int
                /// and replaced by what the int overload returns, and the same array instance is
                /// returned to the caller.
                /// </summary>
                public object[] SetQuantite(int Ordre, object[] Qte)
                {
                    Qte[0] = this.SetQuantite(Ordre, Convert.ToInt32(Qte[0]));
                    return Qte;
                }

                /// <summary>
                /// The Inversion flag swaps the roles of the sending store (No_MagasinE) and the
                /// receiving store (No_MagasinR). This changes which store's lines are fetched and,
                /// through GetMagasin, which store name is shown.
                /// </summary>
                internal MagasinCde(MetierMvt.MajCde MetierMajCde, MajCde.Commande Commande, TypeLigne Type, bool Inversion = false, MagasinCde[] MagasinCdeLiens = null)
                {
                    _Commande = Commande;
                    _MetierMajCde = MetierMajCde;
                    _Type = Type;

                    _MagasinCdeLiens = MagasinCdeLiens;

                    _Inversion = Inversion;

                    switch (Type)
                    {
                        // An inverted demand row fetches no transfer line. A non-inverted one
                        // reads the remaining-quantity view from sender to receiver. Either way it
                        // is read-only.
                        case TypeLigne.Demande:
                            if (!Inversion)
                                _MvtTransfert = _Commande.MetierMvt.GetTransfert(_Commande.No_MagasinE, this._Commande.No_MagasinR, this._Commande.No_CritMod, MvtTransfert.TypeLigneAffiche.QteReste);
                            this.Modifiable = false;
                            break;

                        case TypeLigne.Stock:
                        case TypeLigne.StockApres:
                            // Both stock row kinds read the same Stock view. Inversion only
                            // reverses the store pair passed to GetTransfert.
                            if (Inversion)
                                this._MvtTransfert = _Commande.MetierMvt.GetTransfert(_Commande.No_MagasinR, this._Commande.No_MagasinE, this._Commande.No_CritMod, MvtTransfert.TypeLigneAffiche.Stock);
                            else
                                this._MvtTransfert = _Commande.MetierMvt.GetTransfert(_Commande.No_MagasinE, this._Commande.No_MagasinR, this._Commande.No_CritMod, MvtTransfert.TypeLigneAffiche.Stock);
                            this.Modifiable = false;
                            break;

                        case TypeLigne.Saisie:
                            // Only a non-inverted entry row becomes editable; an inverted one
                            // leaves Modifiable as it was.
                            if (!Inversion)
                                this.Modifiable = true;
                        break;
                    }
                }

                /// <summary>
                /// Shows the store that is not the source of the row: the sender when inverted, the
                /// receiver otherwise. The dictionary indexer throws if that store number is
                /// missing.
                /// </summary>
                public object[] GetMagasin()
                {
                    if (_Inversion)
                        return _Commande.MetierMvt.GetDicMagasins()[_Commande.No_MagasinE].NomMagasin;
                    else
                        return _Commande.MetierMvt.GetDicMagasins()[_Commande.No_MagasinR].NomMagasin;
                }
            }

            /// <summary>
            /// One order line between two stores, with its quantities keyed by size order number.
            /// </summary>
            public class Commande
            {
                #region Champs

                public readonly MetierMvt MetierMvt;

                public readonly long No_MagasinE;
                public readonly long No_MagasinR;
                public readonly long No_CritMod;
                public readonly long No_MvtLig;
                public readonly long No_MagasinRep;

                /// <summary>
                /// The initializer is always overwritten, because the only constructor assigns
                /// Coef_PA.
                /// </summary>
                public readonly decimal Coef_PA = 1;

                Dictionary<int, int> _OrdreQte = new Dictionary<int, int>();
                /// <summary>
                /// Returns the live dictionary, not a copy, so callers that change it bypass the
                /// StockReste cap in SetQuantite.
                /// </summary>
                public Dictionary<int, int> OrdreQte
                {
                    get { return _OrdreQte; }
                }

                /// <summary>
                /// When set, SetQuantite caps each size at this row's quantity for the same Ordre.
                /// </summary>
                internal MagasinCde StockReste;
                #endregion

                #region Constructeur

                public Commande(MetierMvt MetierMvt,
                                long No_MagasinE,
                                long No_MagasinR,
                                long No_CritMod,
                                long No_MvtLig,
                                long No_MagasinRep,
                                decimal Coef_PA)
                {
                    this.MetierMvt = MetierMvt;

                    this.No_MagasinE = No_MagasinE;
                    this.No_MagasinR = No_MagasinR;
                    this.No_CritMod = No_CritMod;
                    this.No_MvtLig = No_MvtLig;
                    this.No_MagasinRep = No_MagasinRep;

                    this.Coef_PA = Coef_PA;
                }
                #endregion

                #region Méthodes

                /// <summary>
                /// A size that was never set reads as 0, so missing and zero quantities look the
                /// same to callers.
                /// </summary>
                public int GetQuantite(int Ordre)
                {
                    if (_OrdreQte.ContainsKey(Ordre))
                        return _OrdreQte[Ordre];
                    else
                        return 0;
                }

                /// <summary>
                /// Returns the quantity actually stored. With StockReste set, asking for 10 when 6
                /// remain stores and returns 6; Math.Min leaves values at or below the cap,
                /// negatives included, unchanged.
                /// </summary>
                public int SetQuantite(int Ordre, int Qte)
                {
                    if (StockReste == null)
                    {
                        if (!_OrdreQte.ContainsKey(Ordre))
                            _OrdreQte.Add(Ordre, 0);

                        _OrdreQte[Ordre] = Qte;
                    }
                    else
                    {
                        Qte = Math.Min(Qte, StockReste.GetQuantite(Ordre));

                        if (!_OrdreQte.ContainsKey(Ordre))
                            _OrdreQte.Add(Ordre, 0);

                        _OrdreQte[Ordre] = Qte;
                    }

                    return Qte;
                }

                /// <summary>
                /// A zero request leaves any existing entry untouched and returns 0, so this call
                /// can never clear a size.
                /// </summary>
                public int SetQuantiteNotZero(int Ordre, int Qte)
                {
                    if (Qte != 0)
                    {
                        if (!_OrdreQte.ContainsKey(Ordre))
                            _OrdreQte.Add(Ordre, 0);

                        _OrdreQte[Ordre] = Qte;

                        return Qte;
                    }
                    else
                        return 0;
                }
                #endregion
            }
        }

        #endregion

        #region MvtTransfert

        public partial class MvtTransfert : IMetierData
        {
            #region Champs associés a l'affichage

            /// <summary>
            /// Opaque slot for the caller; nothing here reads it.
            /// </summary>
            public object Tag;
            public readonly long _No_Magasin;

            TypeLigneAffiche _Type;
            public MetierMvt.MvtTransfert.TypeLigneAffiche TypeDeLigne
            {
                get { return _Type; }
            }

            MetierMvt _MetierMvt;
            public MetierMvt Metier
            {
                get { return _MetierMvt; }
            }

            public object[] NomMagasin
            {
                // Looks up the store name by this line's store number; a number missing from the
                // dictionary makes the indexer throw.
                get { return _MetierMvt._DicNomMagasins[this._No_Magasin].Nom; }
            }

            public string Libelle
            {
                get { return GetLibelle(_Type); }
            }

            /// <summary>
            /// Returns the translated row caption for any line type, not only this line's own type.
            /// Several captions depend on the MetierMvt flags, so the same type can read
            /// differently per movement.
            /// </summary>
            public string GetLibelle(TypeLigneAffiche type)
            {
                switch (type)
                {
                    case TypeLigneAffiche.Stock:
                        return LoadResources.LoadPack.Translate("Stocks disponibles en cours");
                    case TypeLigneAffiche.Demande:
                        // A read-only demand row is labelled as transferred totals when
                        // IsRecCdeParTra holds but IsRecCdeParTraLaVraix does not; in every other
                        // case it is labelled as requested totals. An editable one shows the entry
                        // prompt.
                        if (!Modifiable)
                        {
                            if (Metier.IsRecCdeParTra() && !Metier.IsRecCdeParTraLaVraix())
                                return LoadResources.LoadPack.Translate("Totales transférées =>");

                            return LoadResources.LoadPack.Translate("Totales demandées =>");
                        }

                        return LoadResources.LoadPack.Translate("Saisissez ici  =>");

                    case TypeLigneAffiche.StockFin:
                        return LoadResources.LoadPack.Translate("Stocks disponibles après modification");
                    case TypeLigneAffiche.QteStockFinAttente:
                        return LoadResources.LoadPack.Translate("Stock tous mouvements");
                    case TypeLigneAffiche.QteReste:
                        return LoadResources.LoadPack.Translate("Reliquats");

                    case TypeLigneAffiche.Cde:
                        return LoadResources.LoadPack.Translate("Commandes fournisseur, commande interne + et transit +");

                    case TypeLigneAffiche.QciM:
                        return LoadResources.LoadPack.Translate("Commandes internes -");

                    case TypeLigneAffiche.Liv:
                        return LoadResources.LoadPack.Translate("Entrée en stock");

                    case TypeLigneAffiche.PerfVte:
                        return LoadResources.LoadPack.Translate("Performance de ventes");

                    case TypeLigneAffiche.Vte:
                        return LoadResources.LoadPack.Translate("Ventes + Réservations");

                    case TypeLigneAffiche.QtTotalCdeTra:
                        if (Metier.IsRecCdeParTraLaVraix())
                            return LoadResources.LoadPack.Translate("Quantité totale en réception sur commande");
                        else
                            return LoadResources.LoadPack.Translate("Quantité totale en commande");

                    case TypeLigneAffiche.QtTotalCdeTraRes:
                        if (Metier.IsRecCdeParTraLaVraix())
                            return LoadResources.LoadPack.Translate("Quantité totale restante sur la réception sur commande");
                        else
                            return LoadResources.LoadPack.Translate("Quantité totale restante sur commande");

                    case TypeLigneAffiche.QtCdeTra:
                        if (Metier.IsRecCdeParTraLaVraix())
                            return LoadResources.LoadPack.Translate("Quantité en réception sur commande");
                        else
                            return LoadResources.LoadPack.Translate("Quantité en commande");

                    case TypeLigneAffiche.QtCdeTraRes:
                        if (Metier.IsRecCdeParTraLaVraix())
                            return LoadResources.LoadPack.Translate("Quantité restante sur la réception sur commande");
                        else
                            return LoadResources.LoadPack.Translate("Quantité restante en commande");
                

                    // Types without a case get no translated text.
                    default:
                        return "";
                }
            }
            #endregion

            #region Champs Transfert

            long? _No_MagasinLien;

            MagicNumber _MagicLigEmis;
            MagicNumber _MagicLigRecep;
            TClassTable _CritMod;

            public readonly bool Modifiable;

            #endregion

            #region Magasin

            public long NoMagasin
            {
                get { return _No_Magasin; }
            }

            public long? NoMagasinLien
            {
                get { return _No_MagasinLien; }
            }

            public long NoCritmod
            {
                get { return (long)_CritMod["no_critmod"]; }
            }

            #endregion


            /// <summary>
            /// Size order numbers are 1-based: with NombreMaxTaille = 3 the list holds the
            /// quantities for Ordre 1, 2 and 3, in that order.
            /// </summary>
            public List<int> GetQuantites()
            {
                List<int> result = new List<int>();

                for (int i = 0; i < _MetierMvt._ParamsValues.LocalComportement.NombreMaxTaille; i++)
                {
                    result.Add(GetQuantite(i + 1));
                }

                return result;
            }

            /// <summary>
            /// Reads the quantity for this line's own display type and discards the existence flag
            /// from the three-argument overload.
            /// </summary>
            public int GetQuantite(int Ordre)
            {
                bool refexiste = true;
                return GetQuantite(Ordre, _Type, ref refexiste);
            }

            #region ColD

            int _Sens;

            /// <summary>
            /// Essaye de modifier cette ligne étant sur l'émetteur
            /// </summary>
            public int AddQuantite(ContexteMetier ContexteMetier, int Ordre, int Addqte)
            {
                // A line without a linked store has no demand to balance against, so nothing
                // changes and 0 is returned.
                if (!this._No_MagasinLien.HasValue)
                    return 0;

                MetierMvt.MvtTransfert _LigDem = _MetierMvt.GetTransfert(this._No_Magasin, this._No_MagasinLien.Value, (long)_CritMod["no_critmod"], MvtTransfert.TypeLigneAffiche.Demande);

                int qtedemande = 0;
                // The demand line is used only when it exists and neither the demand line's
                // movement nor this one has one of the three excluded order-based subtypes;
                // otherwise it is dropped and the change touches only this line.
                if (_LigDem != null
                    && _LigDem._MetierMvt._SousType != TypeUniversalMvt.EmissionVteCdeTra
                    && _MetierMvt._SousType != TypeUniversalMvt.ReceptionAchCdeTra
                    && _MetierMvt._SousType != TypeUniversalMvt.PrepaVteCdeTra)
                {
                    qtedemande = _LigDem.GetQuantite(Ordre);
                }
                else
                    _LigDem = null;

                int qtethis = this.GetQuantite(Ordre);

                // An increase first uses up the pending demand. With demand 5, this 2 and Addqte
                // 3, demand becomes 2 and 2 is returned with this line unchanged. With Addqte 8,
                // demand is set to 0 and the remaining 3 is added, setting this line to 5.
                if (Addqte > 0)
                {
                    if (qtedemande > 0 && _LigDem != null)
                    {
                        if (qtedemande >= Addqte)
                        {
                            _LigDem.SetQuantite(ContexteMetier, Ordre, qtedemande - Addqte);
                            return qtethis;
                        }

                        _LigDem.SetQuantite(ContexteMetier, Ordre, 0);
                        Addqte -= qtedemande;
                    }

                    return this.SetQuantite(ContexteMetier, Ordre, qtethis + Addqte);

                }
                else if (Addqte < 0)
                {
                    if (qtethis > 0)
                    {
                        if (qtethis >= -Addqte)
                        {
                            return this.SetQuantite(ContexteMetier, Ordre, qtethis + Addqte);
                        }

                        this.SetQuantite(ContexteMetier, Ordre, 0);
                        Addqte += qtethis;
                    }

                    if (_LigDem != null)
                        _LigDem.SetQuantite(ContexteMetier, Ordre, qtedemande - Addqte);

                    return 0;
                }
                else
                    return qtethis;
            }
            #endregion

            MvtTransfert _StockFinEmetteur;
            MvtTransfert _StockDebutEmetteur;

            /// <summary>
            /// RefExiste starts true and is then set by the lookups. The result is a plain quantity
            /// except for PerfVte, which is a ratio.
            /// </summary>
            public decimal GetInfos(int Ordre, TypeLigneAffiche TypeLigneAffiche, ref bool RefExiste)
            {
                RefExiste = true;
                decimal result = 0;

                if (TypeLigneAffiche == TypeLigneAffiche.PerfVte)
                {
                    bool r1 = true;
                    bool r2 = true;

                    int vte = this.GetQuantite(Ordre, TypeLigneAffiche.Vte, ref r1);
                    int stock = this.GetQuantite(Ordre, TypeLigneAffiche.Stock, ref r1);

                    // Sales performance is sales over sales plus stock: 3 sold with 1 in stock
                    // gives 0.75. A zero denominator leaves the result at 0 and avoids a division
                    // by zero.
                    if ((vte + stock) != 0)
                    {
                        result = (Convert.ToDecimal(vte) / Convert.ToDecimal(vte + stock));
                    }
                    else
                        RefExiste =  r1 && r2;
                }
                else
                {
                    // Any other type is the integer quantity for that type, widened to decimal.
                    result = Convert.ToDecimal(this.GetQuantite(Ordre, TypeLigneAffiche, ref RefExiste));
                }

                return result;
            }
        }
        #endregion
    }
}

/*
 * Adds price accessors and price multipliers to the nested Detail class. It declares the table
 * references for the order tree (entcde, ligcde, detcde) and the movement tree (entmvt, ligmvt,
 * detmvt), each with default values and columns forced to a given mode. It also gives Ligne ways
 * to find, copy and create details. A Ligne wraps a line row whose parent is the header, and its
 * details are the child rows named "det" followed by TypeText. AddDetail resolves an article or a
 * size, may fill missing prices from a linked order over SQL, and then creates or reuses a detail
 * row wrapped in a Detail. Detail reads the header store's enpvht flag from _DicMag to choose
 * between the HT and TTC price columns.
 */
using logger;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierEntrer : CMetier, IOptionOArondi
    {
        public partial class Detail : MetierData
        {
            /// <summary>
            /// The getter returns null when pv2 is null.
            /// </summary>
            public System.Nullable<Decimal> PVTTC2
            {
                get { return (System.Nullable<Decimal>)_Det["pv2"]; }
                set { _Det["pv2"] = value; }
            }
            /// <summary>
            /// Pre-tax counterpart of PVTTC2, stored in pvht2; like PVTTC2 it reads as null when
            /// the column is null.
            /// </summary>
            public System.Nullable<Decimal> PVHT2
            {
                get { return (System.Nullable<Decimal>)_Det["pvht2"]; }
                set { _Det["pvht2"] = value; }
            }
            /// <summary>
            /// The detail row's parent is the line and its grandparent is the header, whose
            /// no_magasin is the key into _DicMag. The store's enpvht flag picks pvht2 over pv2,
            /// and a null value reads as 0. The setter writes the chosen column and sets the other
            /// to 0. For example, with enpvht true, setting PV2 to 12.5 gives pvht2 = 12.5 and pv2
            /// = 0.
            /// </summary>
            public Decimal PV2
            {
                get { return (_MetierEntrer._DicMag[(long)_Det.Parent.Parent["no_magasin"]].enpvht ? PVHT2 : PVTTC2) ?? 0; }
                set
                {
                    if (_MetierEntrer._DicMag[(long)_Det.Parent.Parent["no_magasin"]].enpvht) { PVHT2 = value; PVTTC2 = 0; }
                    else { PVHT2 = 0; PVTTC2 = value; }
                }
            }
            /// <summary>
            /// Of the two values passed in, only the one that matches the store's mode is kept; the
            /// other column is set to 0, not null. The parameter PVTTC2 hides the property, so the
            /// property is reached through this.
            /// </summary>
            public void SetPV2(System.Nullable<Decimal> PVTTC2, System.Nullable<Decimal> PVTHT2)
            {
                if (_MetierEntrer._DicMag[(long)_Det.Parent.Parent["no_magasin"]].enpvht) { PVHT2 = PVTHT2; this.PVTTC2 = 0; }
                else { PVHT2 = 0; this.PVTTC2 = PVTTC2; }
            }
            /// <summary>
            /// Compares the MagicNumber of this detail's parent line row with the row that the
            /// given line wraps; a null line gives false.
            /// </summary>
            public bool IsLigne(Ligne ligne) { return ligne == null ? false : _Det.Parent.MagicNumber.Equals(ligne._Lig.MagicNumber); }
            /// <summary>
            /// Builds a new Ligne wrapper on every read, so two reads are different objects; use
            /// IsLigne to test whether they are the same line.
            /// </summary>
            public Ligne Ligne { get { return new Ligne(_Det.Parent, _MetierEntrer); } }
            public MetierEntrer MetierEntrer
            {
                get { return _MetierEntrer; }
            }
            /// <summary>
            /// _Det and _MetierEntrer must be set before taille is looked up, because No_LibTaille
            /// reads the row. The size is resolved only once here, so GetTaille keeps the size the
            /// row had when the wrapper was built.
            /// </summary>
            internal Detail(TClassTable detail, MetierEntrer MetierEntrer)
                : base(detail)
            {
                _Det = detail;
                _MetierEntrer = MetierEntrer;
                taille = _MetierEntrer.MetierModele.GetTaille(No_LibTaille);
            }

            public MetierModele.Taille GetTaille()
            {
                return taille;
            }

            /// <summary>
            /// Reads and writes pamp on the article sub-table; the unboxing cast needs the column
            /// to be non-null.
            /// </summary>
            public Decimal APamp
            {
                get { return (Decimal)_Det.GetTable("article")["pamp"]; }
                set { _Det.GetTable("article")["pamp"] = value; }
            }
            public decimal Pamp_M
            {
                get { return 0; }
                set { }
            }
            public decimal Pre_Pa_M
            {
                get { return 0; }
                set { }
            }
            /// <summary>
            /// Selling prices of the joined article, including TTC (pva) and HT (pvaht); both stay
            /// nullable.
            /// </summary>
            public System.Nullable<Decimal> APvTTC { get { return (System.Nullable<Decimal>)_Det.GetTable("article")["pva"]; } }
            public System.Nullable<Decimal> APvHT { get { return (System.Nullable<Decimal>)_Det.GetTable("article")["pvaht"]; } }
            /// <summary>
            /// Returns 0 when there is no article sub-table or when its cde column is null.
            /// </summary>
            public int AQde { get { var table = _Det.GetTable("article"); return table == null || table["cde"] == null ? 0 : (int)table["cde"]; } }
            public System.Nullable<Int64> No_DetCde
            {
                get
                {
                    return (System.Nullable<Int64>)_Det["no_detcde"];
                }
                set
                {
                    _Det["no_detcde"] = value;
                }
            }
            /// <summary>
            /// Same pattern as AQde: delivered (qlv), received (qrev), stock and sold (qvt)
            /// quantities each fall back to 0 when the table or the value is missing.
            /// </summary>
            public int AQlv { get { var table = _Det.GetTable("article"); return table == null || table["qlv"] == null ? 0 : (int)table["qlv"]; } }
            public int ARev { get { var table = _Det.GetTable("article"); return table == null || table["qrev"] == null ? 0 : (int)table["qrev"]; } }
            public int AStock { get { var table = _Det.GetTable("article"); return table == null || table["stock"] == null ? 0 : (int)table["stock"]; } }
            public int AVte { get { var table = _Det.GetTable("article"); return table == null || table["qvt"] == null ? 0 : (int)table["qvt"]; } }
            /// <summary>
            /// Reports whether the article sub-table holds a primary key, which AddDetailArt sets
            /// by reading the article by number.
            /// </summary>
            public bool IsArticleExist { get { return _Det.GetTable("article").IsPrimaryKey; } }

            /// <summary>
            /// Ref_PaMonnaies leaves this sub-table in mode Rien, so it is switched to read and
            /// write first. The currency key is set, and no_article is linked to the detail row's
            /// column through SetPointeurMemoire. The two purchase prices are then stored, and a
            /// null argument stores null.
            /// </summary>
            public void AddPaMonnaies(long no_monnaies, System.Nullable<Decimal> PCF = null, System.Nullable<Decimal> PA = null)
            {
                var pamonnaies = _Det.GetTable("pamonnaies");
                pamonnaies.TypeRW = TypeRW.Lecture | TypeRW.Ecriture;
                pamonnaies["no_monnaies"] = no_monnaies;
                pamonnaies.SetPointeurMemoire(_Det, "no_article");
                pamonnaies["pa_hc"] = PCF;
                pamonnaies["pa"] = PA;
            }

            public bool IsPrimaryKey
            {
                get { return _Det.IsPrimaryKey; }
            }
            /// <summary>
            /// Net multiplier with a coefficient: PV / PCF / CoefPA, rounded to 2 places. For
            /// example, PV 60, PCF 20 and CoefPA 1.5 give 3, then 2.00. A Type other than 1 uses
            /// PV2 and PCF2 instead. A zero divisor, or any exception, gives 0.
            /// </summary>
            public decimal MultNet(decimal CoefPA, int Type = 1)
            {
                try
                {
                    if (Type == 1)
                    {
                        if (CoefPA != 0 && PCF != 0)
                            return Math.Round(PV / PCF / CoefPA, 2);
                    }
                    else
                    {
                        if (CoefPA != 0 && PCF2 != 0)
                            return Math.Round(PV2 / PCF2 / CoefPA, 2);
                    }
                }
                catch
                {

                }
                return 0;
            }


            /// <summary>
            /// PV / PA rounded to 2 places, or PV2 / PA2 when Type is not 1. For example, PV 45 and
            /// PA 15 give 3.00. A zero PA gives 0.
            /// </summary>
            public decimal MultNet(int Type = 1)
            {
                if (Type == 1)
                {
                    if (PA != 0)
                        return Math.Round(PV / PA, 2);
                }
                else
                {
                    if (PA2 != 0)
                        return Math.Round(PV2 / PA2, 2);
                }
                return 0;
            }

            /// <summary>
            /// PV / PCF, rounded with Math.Round's default to-even rule. For example, PV 50 and PCF
            /// 16 give 3.125, which rounds to 3.12. A zero PCF gives 0.
            /// </summary>
            public decimal MultBrut(int Type = 1)
            {
                if (Type == 1)
                {
                    if (PCF != 0)
                        return Math.Round(PV / PCF, 2);
                }
                else
                {
                    if (PCF2 != 0)
                        return Math.Round(PV2 / PCF2, 2);
                }
                return 0;
            }

            /// <summary>
            /// Copies all six prices from another detail. PV2 goes through its setter, so the value
            /// lands in the HT or TTC column of this detail's own store, and the other column is
            /// set to 0.
            /// </summary>
            public void AppliquePrix(MetierEntrer.Detail Detail)
            {
                this.PA = Detail.PA;
                this.PA2 = Detail.PA2;
                this.PCF = Detail.PCF;
                this.PCF2 = Detail.PCF2;
                this.PV = Detail.PV;
                this.PV2 = Detail.PV2;
            }
        }
        /// <summary>
        /// Order header: each header owns a collection of ligcde rows opened for writing. code_ent
        /// is generated from no_collection, and the total columns start at zero.
        /// </summary>
        private class Ref_EntCde : RepMetier.TRefTable
        {
            public Ref_EntCde()
            : base("entcde")
            {
                base.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_LigCde(TypeRW.Ecriture));
                    e.Parent.AddAutoCalcul(new AutoCode("code_ent", "no_collection"));
                    // Forces the header total columns to mode Lecture before they receive their
                    // starting values.
                    e.Parent.Comportement.Force(TypeRW.Lecture, "qt_cde", "qt_liv", "qt_ann", "qtreel_liv", "pa", "pv", "patheo_liv", "patheo_ann", "pvht");
                    e.Parent["qt_cde"] = 0;
                    e.Parent["qt_liv"] = 0;
                    e.Parent["qt_ann"] = 0;
                    e.Parent["qtreel_liv"] = 0;
                    e.Parent["pa"] = decimal.Zero;
                    e.Parent["pv"] = decimal.Zero;
                    e.Parent["patheo_liv"] = decimal.Zero;
                    e.Parent["patheo_ann"] = decimal.Zero;
                    e.Parent["pvht"] = decimal.Zero;
                    e.Parent["libelle"] = "";
                    // coef_pa starts at 1 and frais at 0, so a new header applies no coefficient
                    // and no costs.
                    e.Parent["coef_pa"] = decimal.One;
                    e.Parent["frais"] = decimal.Zero;
                };
            }
        }
        /// <summary>
        /// Order line: the mode comes from the caller, each line owns a collection of detcde rows,
        /// and code_ligne is generated from no_entcde.
        /// </summary>
        private class Ref_LigCde : RepMetier.TRefTable
        {
            public Ref_LigCde(TypeRW TypeRW)
            : base("ligcde")
            {
                this.TypeRW = TypeRW;
                base.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_DetCde());
                    e.Parent.Comportement.Force(TypeRW.Lecture, "qt_cde", "qt_liv", "qt_ann", "qtreel_liv", "pa", "pv", "patheo_liv", "patheo_ann", "pvht");
                    e.Parent.AddAutoCalcul(new AutoCode("code_ligne", "no_entcde"));
                };
            }
        }
        /// <summary>
        /// Order detail: each detail gets one pamonnaies sub-table and one article sub-table,
        /// single tables rather than collections.
        /// </summary>
        private class Ref_DetCde : RepMetier.TRefTable
        {
            public Ref_DetCde()
            : base("detcde")
            {
                base.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    new TClassTable(e.Parent, new Ref_PaMonnaies());
                    new TClassTable(e.Parent, new MetierModele.Ref_Article());
                    // Any exception while forcing taxe1 and taxe2 to mode Rien is ignored, so
                    // building the detail goes on.
                    try { e.Parent.Comportement.Force(RepCommon.TypeRW.Rien, "taxe2", "taxe1"); }
                    catch { }
                    // Quantities start at 0 and both price sets (pa, pa_hc, pv, pvht and their "2"
                    // versions) start at zero. This keeps the non-nullable casts in Detail from
                    // failing on a new row.
                    e.Parent["qt_cde"] = 0;
                    e.Parent["qt_ann"] = 0;
                    e.Parent["qt_liv"] = 0;
                    e.Parent["qtegratuite"] = 0;
                    e.Parent["pa"] = decimal.Zero;
                    e.Parent["pa_hc"] = decimal.Zero;
                    e.Parent["pv"] = decimal.Zero;
                    e.Parent["pvht"] = decimal.Zero;
                    e.Parent["pa2"] = decimal.Zero;
                    e.Parent["pa_hc2"] = decimal.Zero;
                    e.Parent["pv2"] = decimal.Zero;
                    e.Parent["pvht2"] = decimal.Zero;
                    // Quantity and price metrics default to 1 and taxe2 defaults to 1, all set
                    // through SetLecture.
                    e.Parent.SetLecture("metriqueqte", 1);
                    e.Parent.SetLecture("metriquepv", 1);
                    e.Parent.SetLecture("taxe2", decimal.One);
                };
            }
        }
        /// <summary>
        /// Price-per-currency table: mode Rien by default with insert/write kind Ult. AddPaMonnaies
        /// switches it to read and write when prices are added.
        /// </summary>
        private class Ref_PaMonnaies : RepMetier.TRefTable
        {
            public Ref_PaMonnaies()
                : base("pamonnaies")
            {
                this.TypeRW = RepCommon.TypeRW.Rien;
                this.TypeInsWrite = RepMetier.TypeInsWrite.Ult;
                base.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                };
            }
        }
        /// <summary>
        /// Movement header: mirrors Ref_EntCde with ligmvt lines, but forces and zeroes only
        /// qt_liv, pa, pv and pvht.
        /// </summary>
        private class Ref_EntMvt : RepMetier.TRefTable
        {
            public Ref_EntMvt()
                : base("entmvt")
            {
                base.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_LigMvt(TypeRW.Ecriture));
                    e.Parent.AddAutoCalcul(new AutoCode("code_ent", "no_collection"));
                    e.Parent.Comportement.Force(TypeRW.Lecture, "qt_liv", "pa", "pv", "pvht");
                    e.Parent["qt_liv"] = 0;
                    e.Parent["pa"] = decimal.Zero;
                    e.Parent["pv"] = decimal.Zero;
                    e.Parent["pvht"] = decimal.Zero;
                    e.Parent["libelle"] = "";
                    e.Parent["coef_pa"] = decimal.One;
                    e.Parent["frais"] = decimal.Zero;
                };
            }
        }
        /// <summary>
        /// Movement line: owns detmvt rows, generates code_ligne from no_entmvt, and sets reliquat
        /// to true through SetLecture.
        /// </summary>
        private class Ref_LigMvt : RepMetier.TRefTable
        {
            public Ref_LigMvt(TypeRW TypeRW)
                : base("ligmvt")
            {
                this.TypeRW = TypeRW;
                base.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_DetMvt());
                    e.Parent.Comportement.Force(TypeRW.Lecture, "qt_liv", "pa", "pv", "pvht");
                    e.Parent.AddAutoCalcul(new AutoCode("code_ligne", "no_entmvt"));
                    e.Parent.SetLecture("reliquat", true);
                };
            }
        }
        /// <summary>
        /// Movement detail: same setup as Ref_DetCde, except that it zeroes qt_lcde and qt_reliquat
        /// instead of the ordered and cancelled quantities.
        /// </summary>
        private class Ref_DetMvt : RepMetier.TRefTable
        {
            public Ref_DetMvt()
                : base("detmvt")
            {
                base.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    new TClassTable(e.Parent, new Ref_PaMonnaies());
                    new TClassTable(e.Parent, new MetierModele.Ref_Article());
                    try { e.Parent.Comportement.Force(RepCommon.TypeRW.Rien, "taxe2", "taxe1"); }
                    catch { }
                    e.Parent["qt_liv"] = 0;
                    e.Parent["qtegratuite"] = 0;
                    e.Parent["qt_lcde"] = 0;
                    e.Parent["qt_reliquat"] = 0;
                    e.Parent["pa"] = decimal.Zero;
                    e.Parent["pa_hc"] = decimal.Zero;
                    e.Parent["pv"] = decimal.Zero;
                    e.Parent["pvht"] = decimal.Zero;
                    e.Parent["pa2"] = decimal.Zero;
                    e.Parent["pa_hc2"] = decimal.Zero;
                    e.Parent["pv2"] = decimal.Zero;
                    e.Parent["pvht2"] = decimal.Zero;
                    e.Parent.SetLecture("metriqueqte", 1);
                    e.Parent.SetLecture("metriquepv", 1);
                    e.Parent.SetLecture("taxe2", decimal.One);
                };
            }
        }

        public partial class Ligne : MetierData
        {
            /// <summary>
            /// Line row; its Parent is the header row. It is internal so that Detail.IsLigne can
            /// compare its MagicNumber.
            /// </summary>
            internal TClassTable _Lig;
            MetierEntrer _MetierEntrer;
            public MetierEntrer MetierEntrer
            {
                get
                {
                    return _MetierEntrer;
                }
            }
            /// <summary>
            /// The direct cast needs annulation to be non-null. EnteteAnnulation instead treats a
            /// null header flag as false.
            /// </summary>
            public bool Annulation { get { return (bool)_Lig["annulation"]; } set { _Lig["annulation"] = value; } }
            public bool EnteteAnnulation { get { return _Lig.Parent["annulation"] == null ? false : (bool)_Lig.Parent["annulation"]; } }
            public System.Nullable<Int64> No_LigCde
            {
                get
                {
                    return (System.Nullable<Int64>)_Lig["no_ligcde"];
                }
                set
                {
                    _Lig["no_ligcde"] = value;
                }
            }
            public System.Nullable<Int64> No_CritMod
            {
                get
                {
                    return (System.Nullable<Int64>)_Lig["no_critmod"];
                }
            }
            /// <summary>
            /// Taken from the header row; the cast needs no_magasin to be set.
            /// </summary>
            public Int64 No_Magasin
            {
                get
                {
                    return (Int64)_Lig.Parent["no_magasin"];
                }
            }
            public Int64 LigMulti
            {
                get
                {
                    return (Int64)_Lig["ligmulti"];
                }
            }
            public string Libelle
            {
                get { return (string)_Lig["libelle"]; }
                set { _Lig["libelle"] = value; }
            }
            public bool IsPrimaryKey { get { return _Lig.IsPrimaryKey; } }
            public System.Nullable<DateTime> DatePrev { get { return (System.Nullable<DateTime>)_Lig["date_liv"]; } set { _Lig["date_liv"] = value; } }
            public System.Nullable<Boolean> reliquat { get { return (System.Nullable<bool>)_Lig["reliquat"]; } set { _Lig["reliquat"] = value; } }

            /// <summary>
            /// A null tag reads as "". Writes trim the value and store "" for null, so " A1 " is
            /// stored as "A1".
            /// </summary>
            public string Tag { get { return ((string)_Lig["tag"]) ?? ""; } set { _Lig["tag"] = (value ?? "").Trim(); } }
            /// <summary>
            /// Cached criterion object kept under the key "metiermodele.critmod" on the line row;
            /// AddDetailArt fills it from no_critmod when it is missing.
            /// </summary>
            public MetierModele.CritMod CritMod { get { return (MetierModele.CritMod)_Lig["metiermodele.critmod"]; } }
            internal Ligne(TClassTable Ligne, MetierEntrer MetierEntrer)
                : base(Ligne)
            {
                _Lig = Ligne;
                _MetierEntrer = MetierEntrer;
            }

            /// <summary>
            /// First drops the _DicLigneMagCrit entry keyed by the header's store and this line's
            /// CritMod.MagicCritMod, then deletes the row. If no_magasin is null or either key is
            /// missing, the dictionary is left as it is.
            /// </summary>
            internal void Delete()
            {
                var no_magasin = (System.Nullable<long>)_Lig.Parent["no_magasin"];
                if (no_magasin != null && _MetierEntrer._DicLigneMagCrit.ContainsKey(no_magasin.Value) &&
                        _MetierEntrer._DicLigneMagCrit[no_magasin.Value].ContainsKey(CritMod.MagicCritMod))
                    _MetierEntrer._DicLigneMagCrit[no_magasin.Value].Remove(CritMod.MagicCritMod);
                _Lig.Delete();
            }
            /// <summary>
            /// Wraps each child row named "det" followed by TypeText in a new Detail; the result is
            /// an empty list when the line has no details.
            /// </summary>
            public List<Detail> GetDetails()
            {
                List<Detail> dets = new List<Detail>();
                foreach (TClassTable det in _Lig.GetTables("det" + _MetierEntrer.TypeText))
                    dets.Add(new Detail(det, _MetierEntrer));
                return dets;
            }

            internal void ClearDetail()
            {
                _Lig.GetTables("det" + _MetierEntrer.TypeText).RemoveAll();
            }
            /// <summary>
            /// Returns the first detail whose no_libtaille matches, or null when none matches.
            /// </summary>
            public Detail GetDetail(long no_libtaille)
            {
                foreach (TClassTable det in _Lig.GetTables("det" + _MetierEntrer.TypeText))
                    if (((System.Nullable<Int64>)det["no_libtaille"] == no_libtaille))
                        return new Detail(det, _MetierEntrer);
                return null;
            }
            /// <summary>
            /// Pasting a line onto itself does nothing. Otherwise the quantities are reset first,
            /// then each size of the source line is added or looked up on this line and given the
            /// source quantity. Sizes that the source lacks keep their reset values.
            /// </summary>
            public void AppliqueLigneQteColler(ContexteMetier ContexteMetier, Ligne ligne)
            {
                if (!ligne.Equals(this))
                {
                    ResetQtes();
                    foreach (Detail det in ligne.GetDetails())
                    {
                        AddDetail(ContexteMetier, No_LibTaille: det.No_LibTaille).Qte = det.Qte;
                    }
                }
            }

            /// <summary>
            /// On a Pm criterion, only detailColler takes prices, from Detail_Ref, and nothing
            /// happens when Detail_Ref is null. Otherwise the loop breaks after the source's first
            /// detail, whose prices go to every detail of this line. An empty source line changes
            /// nothing.
            /// </summary>
            public void AppliqueLigneQtePrixColler(ContexteMetier ContexteMetier, Ligne ligne, Detail Detail_Ref, Detail detailColler)
            {
                if (CritMod.Pm)
                {
                    if (Detail_Ref == null)
                        return;
                    detailColler.AppliquePrix(Detail_Ref);
                }
                else
                {
                    foreach (Detail det in ligne.GetDetails())
                    {
                        foreach (Detail newDetail in GetDetails())
                            newDetail.AppliquePrix(det);
                        break;
                    }
                }
            }

            /// <summary>
            /// Looks up the size for a code through critcode joined to code, with single quotes
            /// doubled and an optional type filter. The size is then passed to the overload below,
            /// which returns null when it gets neither an article nor a size.
            /// </summary>
            public Detail AddDetail(ContexteMetier ContexteMetier, string Code, System.Nullable<decimal> PCF = null, System.Nullable<decimal> PA = null, System.Nullable<decimal> PV = null, System.Nullable<Int32> Type = null)
            {
                var No_LibTaille = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_libtaille FROM critcode LEFT JOIN code USING(no_code) WHERE code = '{0}'{1}", (Code ?? "").Replace("'", "''"), Type == null ? "" : string.Format(" and type = {0}", Type)));
                return AddDetail(ContexteMetier, No_LibTaille: No_LibTaille, PCF: PCF, PA: PA, PV: PV);
            }

            /// <summary>
            /// Three cases, in order. An order detail number links the new detail to that order
            /// detail. On an order-type entry with a linked order header, missing prices are filled
            /// from that order. Finally the detail is created by article, or by size when there is
            /// no article. Null is returned when neither is given.
            /// </summary>
            public Detail AddDetail(ContexteMetier ContexteMetier, System.Nullable<Int64> No_Article = null, System.Nullable<Int64> No_LibTaille = null
                        , System.Nullable<Int64> No_DetCde = null, System.Nullable<decimal> PCF = null, System.Nullable<decimal> PA = null, System.Nullable<decimal> PV = null)
            {
                if (No_DetCde != null)
                {
                    // These stay 0 when the query finds no row, so the criterion check below then
                    // throws unless No_CritMod is 0.
                    long no_libtaille = 0;
                    long no_critmod = 0;
                    ContexteMetier.SQLReader(string.Format("SELECT no_critmod, no_libtaille, no_ligcde FROM detcde LEFT JOIN article USING(no_article) WHERE no_detcde = {0}", No_DetCde),
                        delegate (SQLReaderResult data)
                        {
                            no_critmod = data.DataReader.GetInt64(0);
                            no_libtaille = data.DataReader.GetInt64(1);
                            // The first linked order detail binds this line to its order line; a
                            // later detail from a different order line throws instead of changing
                            // the link.
                            if (_Lig["no_ligcde"] == null)
                            {
                                _Lig["no_ligcde"] = data.DataReader.GetInt64(2);
                            }
                            else
                            {
                                if ((long)_Lig["no_ligcde"] != data.DataReader.GetInt64(2))
                                {
                                    throw (new UEG_Exception(0x1000003, "Erreur les lignes de commande ne sont pas identique"));
                                }
                            }
                        });
                    // No_CritMod is nullable, so a line with no criterion never equals the value
                    // read and this always throws.
                    if (no_critmod != No_CritMod)
                    {
                        throw (new UEG_Exception(0x1000003, "Le détail n'est pas sur le bon critére"));
                    }
                    var det = AddDetailTail(ContexteMetier, no_libtaille, PCF, PA, PV);
                    det.No_DetCde = No_DetCde;
                    return det;
                }
                if (_MetierEntrer._TypeEntrer == MetierEntrer.TypeEntrer.Cde)
                {
                    var noentcde = _MetierEntrer.GetNoEntcdeLien();
                    if (noentcde != null)
                    {
                        // Only prices the caller left null are fetched. Each one is set by the
                        // first row read, and later rows no longer see null, so they keep the
                        // first row's values.
                        if (PCF == null || PA == null || PV == null)
                        {
                            if (No_Article != null)
                                ContexteMetier.SQLReader(string.Format("SELECT d.pa_hc, d.pa, d.pv FROM detcde as d LEFT JOIN ligcde USING(no_ligcde) WHERE no_article = {0} and no_entcde = {1}", No_Article, _MetierEntrer.GetNoEntcdeLien()),
                                    delegate (SQLReaderResult data)
                                    {
                                        if (PCF == null)
                                            PCF = data.DataReader.GetDecimal(0);
                                        if (PA == null)
                                            PA = data.DataReader.GetDecimal(1);
                                        if (PV == null)
                                            PV = data.DataReader.GetDecimal(2);
                                    });
                            else if (No_LibTaille != null)
                                ContexteMetier.SQLReader(string.Format("SELECT d.pa_hc, d.pa, d.pv FROM detcde as d LEFT JOIN article USING(no_article) LEFT JOIN ligcde USING(no_ligcde) WHERE no_libtaille = {0} and no_entcde = {1}", No_LibTaille, _MetierEntrer.GetNoEntcdeLien()),
                                    delegate (SQLReaderResult data)
                                    {
                                        if (PCF == null)
                                            PCF = data.DataReader.GetDecimal(0);
                                        if (PA == null)
                                            PA = data.DataReader.GetDecimal(1);
                                        if (PV == null)
                                            PV = data.DataReader.GetDecimal(2);
                                    });
                        }
                    }
                }
                // The article number takes priority over the size when both are given.
                if (No_Article != null)
                    return AddDetailArt(ContexteMetier, No_Article.Value, PCF, PA, PV);
                else if (No_LibTaille != null)
                    return AddDetailTail(ContexteMetier, No_LibTaille.Value, PCF, PA, PV);
                return null;
            }

            /// <summary>
            /// If a detail with this article already exists, it is returned as it is and the given
            /// prices are ignored. Otherwise a new row is added and the parent line's cached
            /// criterion is filled from no_critmod if missing. The article is then read by number
            /// and its size is copied onto the row.
            /// </summary>
            private Detail AddDetailArt(RepGestionBase.ContexteMetier ContexteMetier, Int64 No_Article, System.Nullable<decimal> PCF = null, System.Nullable<decimal> PA = null, System.Nullable<decimal> PV = null)
            {
                var dets = _Lig.GetTables("det" + _MetierEntrer.TypeText);
                foreach (TClassTable detail in dets)
                    if (((System.Nullable<Int64>)detail["no_article"] == No_Article))
                        return new Detail(detail, _MetierEntrer);
                var det = dets.AddNewClassTable();
                var critmod = (MetierModele.CritMod)det.Parent["metiermodele.critmod"];
                if (critmod == null)
                {
                    critmod = _MetierEntrer._MetierModele.GetCritMod((long)det.Parent["no_critmod"]);
                    det.Parent["metiermodele.critmod"] = critmod;
                }
                var art = det.GetTable("article");
                art.Read(ContexteMetier, new ChampWhere("article", string.Format("article.no_article = {0}", No_Article)));

                det["no_libtaille"] = art["no_libtaille"];
                Detail newDetail = new Detail(det, _MetierEntrer);
                // Default prices come from the article. PA is DerPA when both the user setting and
                // the entry's BonEnPABrut flag are on; otherwise it is PCF times GetAllCoefPa. For
                // example, pa_hc 10 and a coefficient of 2.5 give PA 25.
                newDetail.PCF = (Decimal)(art["pa_hc"]);
                if (ContexteMetier.UserParams.LocalComportement.ParamPABrut && this.MetierEntrer.BonEnPABrut)
                    newDetail.PA = newDetail.DerPA;
                else
                    newDetail.PA = (newDetail.PCF * _MetierEntrer.GetAllCoefPa());
                newDetail.SetPV((System.Nullable<Decimal>)art["pva"], (System.Nullable<Decimal>)art["pvaht"]);

                // Caller prices replace the defaults. PA is rounded to TailleDecimal places, so
                // 12.3456 with 2 places becomes 12.35. PV is passed as both the TTC and the HT
                // value, so SetPV receives it whichever price mode applies.
                if (PCF != null)
                    newDetail.PCF = PCF.Value;
                if (PA != null)
                    newDetail.PA = Math.Round(PA.Value, ContexteMetier.UserParams.LocalComportement.TailleDecimal);
                if (PV != null)
                    newDetail.SetPV(PV, PV);
                // no_article is written last, after all the prices have been set.
                det["no_article"] = No_Article;
                return newDetail;
            }
        }
    }
}

/*
 * Imports one model record into the database: it resolves a tax group and a label, finds or
 * creates the model and one of its critmod variants, copies the record's fields and properties
 * onto them, registers barcodes per size, then creates articles per store and saves everything in
 * the current transaction. The steps share a few local values. lstError and lstLog are written to
 * the logs in the finally block. The four prices carry over from one size to the next so they can
 * be compared. ModifModele, set by the caller or raised along the way, decides whether articles
 * are re-added and the model saved. A handler on the transaction's EvCloture event copies the new
 * numbers back into the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LoadResources;
using logger;
using norteRo.Metier.BaseSetup;
using norteRo.Metier.Mouvement;
using mellaNia.Utilitaire;


using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;
using static TemplateObjet.ParamsControl.LocalComportement;
using System.Globalization;
using System.Data;

namespace mellaNia.Importateur
{
    public partial class IModeleNew : Extracteur, IModeleRef
    {
        /// <summary>
        /// Returns every warning collected for this record joined with "&lt;br/&gt;", or an empty
        /// string when there are none or the import was cancelled. stModele is a struct passed by
        /// value, so its changes reach the caller only through shared references, such as the
        /// EvCloture handler. ModifModele can be raised to true inside the method when a barcode
        /// add returns no code or when prices turn out to differ on an existing critmod.
        /// </summary>
        public static string CreationModele(ContexteMetier contextemetier, IModeleNew.StructureModele stModele, bool ModifModele)
        {
            // lstError holds warnings that are both returned and logged as warnings; lstLog holds
            // informational lines logged only.
            List<string> lstError = new List<string>();
            List<string> lstLog = new List<string>();

            // Passed into the replication instructions near the end.
            var instgrille = new RepGestionBase.Replication.Instructions();
            try
            {
                // Runs before the checks and lookups below, which all read the No of these five
                // fields.
                ForceChampsDefaut(ref stModele.Classification);
                ForceChampsDefaut(ref stModele.Categorie1);
                ForceChampsDefaut(ref stModele.Categorie2);
                ForceChampsDefaut(ref stModele.Categorie3);
                ForceChampsDefaut(ref stModele.Categorie4);

                // Maps each size grid number to its sizes keyed by size code. On null it returns
                // with no text, because lstError is still empty at this point.
                var listGrille = GetGrilles(contextemetier);
                if (listGrille == null)
                    return string.Join("<br/>", lstError);

                //retourne erreur dans le log
                if (IsNullOrZero(stModele.GrilleTaille.No))
                    throw new UEG_Exception(16777319, LoadPack.Translate("Grille de taille"));

                //retourne erreur dans le log
                if (stModele.Classification.No == null)
                    throw new UEG_Exception(16777319, LoadPack.Translate("Classification"));

                // Both start empty, so the fallback chain below applies whenever the sub-family
                // query is skipped or finds nothing.
                string no_etiquette = "";
                string no_taxe = "";

                // on recupere l'etiquette et la taxe de la sous-famille
                if (stModele.Classification.No != 16384)
                    contextemetier.SQLReader(string.Format("SELECT no_groupe_taxe, no_etiquette FROM sous_famille WHERE no_sous_famille = '{0}'", stModele.Classification.No), data =>
                    {
                        // Both columns are read as text. A NULL column gives an empty string, so
                        // the fallbacks below apply.
                        no_taxe = Convert.ToString(data.DataReader.GetValue(0));
                        no_etiquette = Convert.ToString(data.DataReader.GetValue(1));
                    });


                // Fallback order for the tax group: the sub-family value, then the user's default,
                // then the group used by the most sous_famille rows. If that last query returns
                // nothing, no_taxe becomes null, and Convert.ToInt64 later turns it into 0.
                if (no_taxe == "")
                {
                    no_taxe = contextemetier.UserParams.LocalComportement.TaxeDefault;
                    if (no_taxe == "")
                        no_taxe = contextemetier.SQLReader(string.Format("SELECT no_groupe_taxe FROM (SELECT no_groupe_taxe,  count(*) as cpt FROM sous_famille WHERE no_groupe_taxe is not null GROUP BY no_groupe_taxe) As t ORDER BY cpt  desc LIMIT 1"))?.ToString();
                }

                // Same three-step fallback as the tax group, applied to the label.
                if (no_etiquette == "")
                {
                    no_etiquette = contextemetier.UserParams.LocalComportement.EtiquetteDefault;
                    if (no_etiquette == "")
                        no_etiquette = contextemetier.SQLReader(string.Format("SELECT no_etiquette FROM (SELECT no_etiquette,  count(*) as cpt FROM sous_famille WHERE no_etiquette is not null GROUP BY no_etiquette) As t ORDER BY cpt  desc LIMIT 1"))?.ToString();
                }

                // The Force flags override whatever was found above, even when the default they
                // copy is empty.
                if (contextemetier.UserParams.LocalComportement.ForceEtiquette)
                    no_etiquette = contextemetier.UserParams.LocalComportement.EtiquetteDefault;

                if (contextemetier.UserParams.LocalComportement.ForceTaxe)
                    no_taxe = contextemetier.UserParams.LocalComportement.TaxeDefault;


                // on cherche le modèle
                if (IsNullOrZero(stModele.No_Modele))
                {
                    string nmQuery = string.Format("m.code_modele = '{0}'", StringSQL.AddSlash(stModele.Code_Modele).ToLower());
                    if (stModele.Marque.No != null)
                        nmQuery += string.Format(" AND m.No_Marque = '{0}'", stModele.Marque.No);
                    if (stModele.Categorie1.No != null)
                        nmQuery += string.Format(" AND m.no_categorie1 = '{0}'", stModele.Categorie1.No);
                    if (stModele.Categorie2.No != null)
                        nmQuery += string.Format(" AND m.no_categorie2 = '{0}'", stModele.Categorie2.No);
                    if (stModele.Categorie3.No != null)
                        nmQuery += string.Format(" AND m.no_categorie3 = '{0}'", stModele.Categorie3.No);
                    if (stModele.Categorie4.No != null)
                        nmQuery += string.Format(" AND m.no_categorie4 = '{0}'", stModele.Categorie4.No);
                    if (stModele.Classification.No != null)
                        nmQuery += string.Format(" AND m.no_classification = '{0}'", stModele.Classification.No);

                    // The scalar comes back null when no row matches, which leaves No_Modele null
                    // and leads to a new model below.
                    stModele.No_Modele = (long?)contextemetier.SQLReader(string.Format("SELECT m.no_modele FROM modele as m WHERE {0}", nmQuery));
                }

                // on cherche le CritMod
                if (!IsNullOrZero(stModele.No_Modele) && IsNullOrZero(stModele.No_CritMod))
                {
                    var ciQuery = string.Format("c.no_modele = '{0}'", stModele.No_Modele);
                    // A missing level label is compared as an empty string after lowercasing and
                    // escaping.
                    ciQuery += string.Format(" AND n1.libelle = '{0}' ", StringSQL.AddSlash(stModele.Niveau1.LibellePolaris ?? "").ToLower());
                    ciQuery += string.Format(" AND n2.libelle = '{0}' ", StringSQL.AddSlash(stModele.Niveau2.LibellePolaris ?? "").ToLower());
                    ciQuery += string.Format(" AND n3.libelle = '{0}' ", StringSQL.AddSlash(stModele.Niveau3.LibellePolaris ?? "").ToLower());
                    ciQuery += string.Format(" AND n4.libelle = '{0}' ", StringSQL.AddSlash(stModele.Niveau4.LibellePolaris ?? "").ToLower());

                    stModele.No_CritMod = (long?)contextemetier.SQLReader(@"SELECT c.no_critmod FROM critmod as c "
                                                        + $@"LEFT JOIN niveau1 as n1 ON(n1.no_niveau1 = c.no_niveau1) "
                                                        + $@"LEFT JOIN niveau2 as n2 ON(n2.no_niveau2 = c.no_niveau2) "
                                                        + $@"LEFT JOIN niveau3 as n3 ON(n3.no_niveau3 = c.no_niveau3) "
                                                        + $@"LEFT JOIN niveau4 as n4 ON(n4.no_niveau4 = c.no_niveau4) WHERE {ciQuery}");
                }


                // Both are assigned in every branch below; critmod is always a variant that
                // belongs to modele.
                MetierModele modele;
                MetierModele.CritMod critmod;

                // on charge le modele si c'est un modele fourni dans le fichier
                if (!IsNullOrZero(stModele.No_CritMod))
                {
                    modele = MetierModele.LoadFromCritMod(contextemetier, Convert.ToInt64(stModele.No_CritMod));
                    critmod = modele.GetCritMod(Convert.ToInt64(stModele.No_CritMod));
                    stModele.No_Modele = modele.GetModeleNoModele();
                }
                else if (!IsNullOrZero(stModele.No_Modele))
                {
                    modele = MetierModele.LoadFromModeleOnly(contextemetier, Convert.ToInt64(stModele.No_Modele));
                    critmod = modele.GetCritMod(modele.AddCritMod());
                }
                else
                {
                    modele = new MetierModele();
                    critmod = modele.GetCritMod(modele.AddCritMod());
                }

                // on enregistre le modele

                modele.SetModeleGrilleTaille(stModele.GrilleTaille?.No);
                // .Value needs a non-null No. The Classification one was checked above; a null
                // category No throws, and the general catch handles it.
                modele.SetModeleSous_Famille(stModele.Classification?.No.Value);
                modele.SetModeleCategorie(1, stModele.Categorie1?.No.Value, "");
                modele.SetModeleCategorie(2, stModele.Categorie2?.No.Value, "");
                modele.SetModeleCategorie(3, stModele.Categorie3?.No.Value, "");
                modele.SetModeleCategorie(4, stModele.Categorie4?.No.Value, "");
                // A missing brand gives Convert.ToInt64(null), which is 0.
                modele.SetModeleMarque(Convert.ToInt64(stModele.Marque?.No));
                modele.SetModeleLibelle(stModele.LibelleModele);
                modele.SetModeleCode_Modele(stModele.Code_Modele);
                // A non-numeric tax or label text makes Convert.ToInt64 throw, and the general
                // catch below rolls the import back.
                modele.SetModeleGroupeTaxe(Convert.ToInt64(no_taxe));
                modele.SetModeleEtiquette(Convert.ToInt64(no_etiquette));
                modele.SetModeleEcoTaxe(stModele.Ecotaxe);

                // The code ref is replaced only when the model already has one, so a model without
                // one keeps none.
                if (modele.GetModeleCodeRef() != null)
                    modele.SetModeleCodeRef(stModele.MCodeReg);


                // Zonage is written only when the record gives one and it differs from the stored
                // value.
                if (!string.IsNullOrEmpty(stModele.ZoneModele) && modele.GetModeleZonage() != stModele.ZoneModele)
                    modele.SetModeleZonage(stModele.ZoneModele);

                modele.SetModeleCodeDouane(stModele.CodeDouane);
                modele.garantielegale = stModele.garantielegale;
                modele.garantiedure = stModele.garantiedure;
                modele.SetModelePays(stModele.Pays?.No);



                // si il y a un indice on modifie l'indice
                if (!IsNullOrZero(stModele.Indices))
                {
                    modele.SetModeleEncombrement(Convert.ToInt32(stModele.Indices));
                }
                else
                {
                    modele.SetModeleEncombrement(0);
                }

                // si il y a un poid on modifie le poid
                if (!IsNullOrZero(stModele.Poids))
                {
                    // The weight text is normalised to a dot and parsed invariantly, then
                    // truncated to whole grams. Example: "12,7" becomes 12.7, which is stored as
                    // 12.
                    modele.SetModelePoids((int)Convert.ToDecimal(stModele.Poids.Replace(',', '.'), CultureInfo.InvariantCulture), UnitePoid.Gramme);
                }
                else
                {
                    modele.SetModelePoids(0, UnitePoid.Gramme);
                }

                // si il y a une longueur, une largeur et une hauteur on modifie tous ensemble
                if (!IsNullOrZero(stModele.Longueurs) && !IsNullOrZero(stModele.Largeurs) && !IsNullOrZero(stModele.Hauteurs))
                {
                    modele.SetModeleHauteur(Convert.ToInt32(stModele.Hauteurs), UniteMettre.Centimetre);
                    modele.SetModeleLargeur(Convert.ToInt32(stModele.Largeurs), UniteMettre.Centimetre);
                    modele.SetModeleLongueur(Convert.ToInt32(stModele.Longueurs), UniteMettre.Centimetre);
                }
                else
                {
                    modele.SetModeleHauteur(0, UniteMettre.Centimetre);
                    modele.SetModeleLargeur(0, UniteMettre.Centimetre);
                    modele.SetModeleLongueur(0, UniteMettre.Centimetre);
                }

                // Property slots are numbered from 1, and the model side stops after 60. isModele
                // is fixed, so the keys read are "ParamsModTypePropriete" plus the slot number;
                // for example, slot 3 reads "ParamsModTypePropriete3".
                for (byte i = 1; i <= stModele.ProprieteModele.Length; i++)
                {
                    if (i > 60)
                        break;

                    bool isModele = true;
                    var tp = (TypePropriete)contextemetier.UserParams.GetInt32("Params" + (isModele ? "Mod" : "Crit") + "TypePropriete" + i);
                    string formula = contextemetier.UserParams.GetString("Params" + (isModele ? "Mod" : "Crit") + "FormulePropriete" + i);

                    string ml_data;
                    switch (tp)
                    {
                        // Each case clears the slot first, so invalid or empty input leaves it
                        // empty rather than keeping the old value.
                        case TypePropriete.DATE:
                            #region Date
                            ml_data = stModele.ProprieteModele[i - 1];

                            modele.SetModelePropriete(i, "");

                            if (ml_data != "" && ml_data != null)
                            {
                                try
                                {
                                    // Parsed with the current culture and stored as yyyy-MM-dd.
                                    // DateTime.MinValue is treated as no date.
                                    DateTime ml_clDate = Convert.ToDateTime(ml_data);

                                    if (ml_clDate == DateTime.MinValue)
                                    {
                                        modele.SetModelePropriete(i, "");
                                    }
                                    else
                                    {
                                        modele.SetModelePropriete(i, ml_clDate.ToString("yyyy-MM-dd"));
                                    }
                                }
                                catch (Exception ex)
                                {

                                    // A bad date does not stop the import; the model code and the
                                    // exception message are queued as warnings.
                                    lstError.Add(CodageModele(stModele));
                                    modele.SetModelePropriete(i, "");
                                    lstError.Add("Erreur de conversion de date pour la propriété " + i + " : " + ex.Message);
                                }
                            }
                            #endregion
                            break;
                        // Only input that FormatString.IsNumeric accepts is written; anything else
                        // leaves the slot empty.
                        case TypePropriete.NUMERIQUE:
                            #region Numerique
                            ml_data = stModele.ProprieteModele[i - 1];

                            modele.SetModelePropriete(i, "");

                            if (ml_data != null && ml_data != "" && FormatString.IsNumeric(ml_data))
                            {
                                // Removes the culture's currency group separator, turns a dot into
                                // the culture's decimal separator, then parses with the current
                                // culture. Under a comma-decimal culture, "1234.5" becomes
                                // "1234,5", then 1234.5, and is written as "1,234.50" by invariant
                                // n2.
                                ml_data = ml_data.Replace(NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator, "").Trim();
                                ml_data = ml_data.Replace(".", NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
                                modele.SetModelePropriete(i, Convert.ToDecimal(ml_data).ToString("n2", NumberFormatInfo.InvariantInfo));
                            }
                            #endregion
                            break;
                        // Both types take the value computed by calculFormule from the raw input,
                        // the configured formula and the whole record.
                        case TypePropriete.Calculate:
                        case TypePropriete.Chrono:
                            #region Calculate & Chrono
                            modele.SetModelePropriete(i, calculFormule(stModele.ProprieteModele[i - 1], formula, stModele), normal: true);
                            #endregion
                            break;
                        case TypePropriete.LISTE:
                            #region Liste
                            modele.SetModelePropriete(i, stModele.ProprieteModele[i - 1], normal: true);
                            #endregion
                            break;
                        // Types not listed above store the raw text with false in place of the
                        // normal flag used by the list and formula cases.
                        default:
                            modele.SetModelePropriete(i, stModele.ProprieteModele[i - 1], false);
                            break;
                    }
                }

                // Same rule as the model zonage: set only when given and different.
                if (!string.IsNullOrEmpty(stModele.ZoneCritmod) && critmod.Zonage != stModele.ZoneCritmod)
                    critmod.SetZonage(stModele.ZoneCritmod);

                // ZeroToNull makes a sequence number of 0 stored as no photo sequence.
                critmod.SetNoSequencePhoto(ZeroToNull(stModele.No_SequencePhoto));
                // A missing level gives a null number and an empty label.
                critmod.SetNiveau(1, stModele.Niveau1?.No, stModele.Niveau1?.LibellePolaris ?? "");
                critmod.SetNiveau(2, stModele.Niveau2?.No, stModele.Niveau2?.LibellePolaris ?? "");
                critmod.SetNiveau(3, stModele.Niveau3?.No, stModele.Niveau3?.LibellePolaris ?? "");
                critmod.SetNiveau(4, stModele.Niveau4?.No, stModele.Niveau4?.LibellePolaris ?? "");
                critmod.SetLibelle(stModele.LibelleCritere);
                critmod.SetTag(stModele.TagCritere);
                // A missing collection or season becomes 0 through Convert.ToInt64(null).
                critmod.SetCollection(Convert.ToInt64((stModele.Collection?.No)));
                critmod.SetSaison(Convert.ToInt64(stModele.Saison?.No));
                critmod.SetPrixDif(stModele.Pm);
                critmod.SetVrac(Convert.ToBoolean(stModele.Vrac));
                // As for the model, the critmod code ref is replaced only when one is already set.
                if (critmod.CodeRef != null)
                {
                    critmod.CodeRef = (int?)stModele.CCodeReg;
                }

                // Critmod properties follow the same rules as the model ones, but read the
                // "ParamsCrit…" keys and stop after 40 slots.
                for (byte i = 1; i <= stModele.ProprieteCritmod.Length; i++)
                {
                    if (i > 40)
                        break;

                    bool isModele = false;
                    var tp = (TypePropriete)contextemetier.UserParams.GetInt32("Params" + (isModele ? "Mod" : "Crit") + "TypePropriete" + i);
                    string formula = contextemetier.UserParams.GetString("Params" + (isModele ? "Mod" : "Crit") + "FormulePropriete" + i);

                    string ml_data;
                    switch (tp)
                    {
                        case TypePropriete.DATE:
                            #region Date
                            ml_data = stModele.ProprieteCritmod[i - 1];

                            critmod.SetPropriete(i, "");

                            if (ml_data != "" && ml_data != null)
                            {
                                try
                                {
                                    DateTime ml_clDate = Convert.ToDateTime(ml_data);

                                    if (ml_clDate == DateTime.MinValue)
                                    {
                                        critmod.SetPropriete(i, "");
                                    }
                                    else
                                    {
                                        critmod.SetPropriete(i, ml_clDate.ToString("yyyy-MM-dd"));
                                    }
                                }
                                catch
                                {
                                    critmod.SetPropriete(i, "");
                                    lstError.Add(CodageModele(stModele));
                                    // This warning quotes the raw input text instead of the
                                    // exception message.
                                    lstError.Add("Erreur de conversion de date pour la propriété " + i + " : " + ml_data);
                                }
                            }
                            #endregion
                            break;
                        case TypePropriete.NUMERIQUE:
                            #region Numerique
                            ml_data = stModele.ProprieteCritmod[i - 1];

                            critmod.SetPropriete(i, "");

                            if (ml_data != null && ml_data != "" && FormatString.IsNumeric(ml_data))
                            {
                                ml_data = ml_data.Replace(NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator, "").Trim();
                                ml_data = ml_data.Replace(".", NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
                                critmod.SetPropriete(i, Convert.ToDecimal(ml_data).ToString("n2", NumberFormatInfo.InvariantInfo));

                            }
                            #endregion
                            break;
                        case TypePropriete.Calculate:
                        case TypePropriete.Chrono:
                            #region Calculate & Chrono
                            critmod.SetPropriete(i, calculFormule(stModele.ProprieteCritmod[i - 1], formula, stModele), normal: true);
                            #endregion
                            break;
                        case TypePropriete.LISTE:
                            #region Liste
                            critmod.SetPropriete(i, stModele.ProprieteCritmod[i - 1], normal: true);
                            #endregion
                            break;
                        default:
                            critmod.SetPropriete(i, stModele.ProprieteCritmod[i - 1], false);
                            break;
                    }
                }


                // Each of the five parcel grids is resolved from its supplier label. An empty
                // label clears that grid on the critmod.
                if (!string.IsNullOrEmpty(stModele.GrilleColis.LibelleFourn))
                {
                    var ml_gridColis = MetierColis.LoadFromColisGrilleLibelle(contextemetier, stModele.GrilleColis.LibelleFourn);
                    critmod.SetNoColisGrille(ml_gridColis.GetColisGrilleNoColisGrille());
                }
                else
                {
                    critmod.SetNoColisGrille(null);
                }

                if (!string.IsNullOrEmpty(stModele.GrilleColis1.LibelleFourn))
                {
                    var ml_gridColis1 = MetierColis.LoadFromColisGrilleLibelle(contextemetier, stModele.GrilleColis1.LibelleFourn);
                    critmod.SetNoColisGrille1(ml_gridColis1.GetColisGrilleNoColisGrille());
                }
                else
                {
                    critmod.SetNoColisGrille1(null);
                }

                if (!string.IsNullOrEmpty(stModele.GrilleColis2.LibelleFourn))
                {
                    var ml_gridColis2 = MetierColis.LoadFromColisGrilleLibelle(contextemetier, stModele.GrilleColis2.LibelleFourn);
                    critmod.SetNoColisGrille2(ml_gridColis2.GetColisGrilleNoColisGrille());
                }
                else
                {
                    critmod.SetNoColisGrille2(null);
                }

                if (!string.IsNullOrEmpty(stModele.GrilleColis3.LibelleFourn))
                {
                    var ml_gridColis3 = MetierColis.LoadFromColisGrilleLibelle(contextemetier, stModele.GrilleColis3.LibelleFourn);
                    critmod.SetNoColisGrille3(ml_gridColis3.GetColisGrilleNoColisGrille());
                }
                else
                {
                    critmod.SetNoColisGrille3(null);
                }

                if (!string.IsNullOrEmpty(stModele.GrilleColis4.LibelleFourn))
                {
                    var ml_gridColis4 = MetierColis.LoadFromColisGrilleLibelle(contextemetier, stModele.GrilleColis4.LibelleFourn);
                    critmod.SetNoColisGrille4(ml_gridColis4.GetColisGrilleNoColisGrille());
                }
                else
                {
                    critmod.SetNoColisGrille4(null);
                }

                // -1 means no size has been priced yet, so the first size is never compared. pa,
                // pv and pvht are reused later as the article prices.
                decimal pcf = -1;
                decimal pa = -1;
                decimal pv = -1;
                decimal pvht = -1;

                // One barcode factory serves every size. It uses bar codes, no internal code, and
                // the flag passed as true.
                TTypeDeCode gencodType = TTypeDeCode.Barre;
                bool UtiliseCodeInterne = false;
                var gencodfactory = modele.AddGencod(contextemetier, true, UtiliseCodeInterne, gencodType);

                // On vérifie que la grille est toujours
                if (!listGrille.ContainsKey(stModele.GrilleTaille.No))
                {
                    lstError.Add(LoadPack.StringFormat("La grille de taille du modèle est en quarantaine : {0}", CodageModele(stModele)));
                    return string.Join("<br/>", lstError);
                }

                // Size code to grid entry; No_LibTaille is the size number used for GetTaille and
                // AddArticle.
                var dictailles = listGrille[stModele.GrilleTaille.No];

                // First pass over sizes: it resolves each size, registers its barcode and detects
                // whether prices differ between sizes.
                foreach (var stTaille in stModele._Tailles.Values)
                {
                    // test si le code taille exist
                    if (string.IsNullOrEmpty(stTaille.Taille) || dictailles.ContainsKey(stTaille.Taille))
                    {
                        var taillem = (MetierModele.Taille)null;
                        // A known code gives the size directly. An empty code falls back to the
                        // supplier size label through dispotaille.
                        if (!string.IsNullOrEmpty(stTaille.Taille))
                        {
                            taillem = modele.GetTaille(Convert.ToInt64(dictailles[stTaille.Taille].No_LibTaille));
                        }
                        else if (!string.IsNullOrEmpty(stTaille.TailleFour))
                        {
                            contextemetier.SQLReader(string.Format("SELECT lt.no_libtaille, lt.libelle FROM dispotaille LEFT JOIN libtaille as lt USING(no_libtaille) WHERE libellefour = '{0}'", StringSQL.AddSlash(stTaille.TailleFour)), data =>
                            {
                                // The LEFT JOIN can give no size number; in that case taillem
                                // stays null.
                                if (data.DataReader.IsDBNull(0))
                                    return;
                                taillem = modele.GetTaille(data.DataReader.GetInt64(0));
                                // Writing the resolved code back lets the second pass find this
                                // size in dictailles.
                                stTaille.Taille = data.DataReader.GetString(1);
                            });
                        }


                        // An unresolved size is reported, and continue also skips the price
                        // comparison for it.
                        if (taillem == null)
                        {
                            lstError.Add(LoadPack.StringFormat("Erreur lors de la création de la taille : {0} pour le modèle : {1}", stTaille.Taille, CodageModele(stModele)));
                            continue;
                        }

                        // A null No_Code from the factory raises ModifModele, which forces the
                        // save and the re-adding of articles later.
                        if (!string.IsNullOrEmpty(stTaille.Gencod))
                        {
                            if (gencodfactory.AddGencod(critmod, taillem, stTaille.Gencod).No_Code == null)
                                ModifModele = true;
                        }
                        else
                        {
                            // on verifie que la quantité > 0
                            var qte = 0;
                            if (!string.IsNullOrEmpty(stTaille.TailleFour))
                                qte++;
                            else
                            {
                                foreach (var item in stTaille.CdeMagasins)
                                    qte += item.Qte.GetValueOrDefault();
                            }

                            if (qte > 0)
                            {
                                if (gencodfactory.AddGencod(critmod, taillem, TTypeDeCode.Sans).No_Code == null)
                                    ModifModele = true;
                            }
                        }
                    }

                    // Each effective price is the size's nonzero value, else the model's value,
                    // else 0. Example: size S has pv 20 and size M has pv 0 with a model Pv of 25;
                    // M's effective pv is 25, which differs from 20, so the critmod is marked as
                    // price-differentiated.
                    if (pcf != -1)
                    {
                        if (pcf == (ZeroToNull(stTaille.PCF) ?? stModele.PCF.GetValueOrDefault())
                            && pv == (ZeroToNull(stTaille.Pv) ?? stModele.Pv.GetValueOrDefault())
                            && pa == (ZeroToNull(stTaille.PA_Reel) ?? stModele.PA_Reel.GetValueOrDefault())
                            && pvht == (ZeroToNull(stTaille.PvHT) ?? stModele.PvHT.GetValueOrDefault()))
                        {

                        }
                        else
                        {
                            // A critmod not known from the file is just flagged. An existing
                            // critmod not yet flagged is flagged and also marked as modified, so
                            // it is saved.
                            if (stModele.No_CritMod == null)
                            {
                                stModele.Pm = true;
                                critmod.SetPrixDif(true);
                            }
                            else
                            {
                                if (!critmod.Pm)
                                {
                                    critmod.SetPrixDif(true);
                                    ModifModele = true;
                                    stModele.Pm = true;
                                }
                            }
                        }
                    }

                    // Stored after the comparison, so the next size is compared with this one.
                    pcf = ZeroToNull(stTaille.PCF) ?? stModele.PCF.GetValueOrDefault();
                    pv = ZeroToNull(stTaille.Pv) ?? stModele.Pv.GetValueOrDefault();
                    pvht = ZeroToNull(stTaille.PvHT) ?? stModele.PvHT.GetValueOrDefault();
                    pa = ZeroToNull(stTaille.PA_Reel) ?? stModele.PA_Reel.GetValueOrDefault();
                }

                // Articles go to each listed store, or only to the context's own store when none
                // are listed. A listed store with a null No makes .Value throw.
                var magasinlist = new List<long>();
                if (stModele.NoMagasins.Count > 0)
                {
                    var nosPalist = stModele.NoMagasins.Select(x => x.No.Value).ToList();
                    magasinlist.AddRange(nosPalist);
                }
                else
                {
                    magasinlist.Add(Convert.ToInt64(contextemetier.RepNoMagasin));
                }



                bool ArticleCree = false;
                // test and the known sizes are reset for each store, so prices read from one
                // store's articles are not reused for the next.
                foreach (var NoMagasin in magasinlist)
                {
                    Dictionary<string, int> dictailleexiste = new Dictionary<string, int>();
                    decimal pa_hc = 0;
                    decimal pamp = 0;
                    decimal pva = 0;
                    decimal pvaht = 0;
                    bool test = false;
                    // With no critmod number, neither query runs, dictailleexiste stays empty and
                    // every known size is created.
                    if (stModele.No_CritMod != null)
                    {
                        // For an existing critmod without differentiated prices, one existing
                        // article in this store supplies the prices used for every size, so new
                        // sizes match it.
                        if (!stModele.Pm)
                        { // On recupère les prix & CA
                            decimal r_pcf = 0, r_pa = 0, r_pv = 0, r_pamp = 0, r_pvht = 0;
                            contextemetier.SQLReader(string.Format("SELECT a.pa_hc, a.pa, a.pva, a.pamp, a.pvaht FROM article AS a WHERE a.no_critmod = '{0}' AND a.no_magasin = '{1}' LIMIT 1", stModele.No_CritMod, NoMagasin), data =>
                            {
                                test = true;
                                r_pcf = data.DataReader.GetDecimal(0);
                                r_pa = data.DataReader.GetDecimal(1);
                                r_pv = data.DataReader.GetDecimal(2);
                                r_pamp = data.DataReader.GetDecimal(3);
                                r_pvht = data.DataReader.GetDecimal(4);
                            });
                            if (test)
                            {
                                pa_hc = r_pcf;
                                pa = r_pa;
                                pv = r_pv;
                                pvht = r_pvht;
                                pamp = r_pamp;
                            }
                        }

                        // On recupere lez liste des taille existante du CritMod
                        contextemetier.SQLReader(string.Format("SELECT DISTINCT a.no_libtaille, a.qsm FROM article AS a WHERE a.no_critmod = '{0}' AND a.no_magasin = '{1}'", stModele.No_CritMod, NoMagasin), data =>
                        {
                            dictailleexiste.Add(data.DataReader.GetString(0), data.DataReader.GetInt32(1));
                        });
                    }

                    foreach (var stTaille in stModele._Tailles.Values)
                    {
                        // This also catches sizes whose supplier label could not be resolved in
                        // the first pass.
                        if (stTaille.Taille == null || stTaille.Taille == "")
                        {
                            lstError.Add(LoadPack.StringFormat("La taille est vide pour le modèle : {0}", CodageModele(stModele)));
                            continue;
                        }

                        // Without prices read from an existing article, each size uses its own
                        // nonzero prices, falling back to the model's.
                        if (!test)
                        {
                            pa = ZeroToNull(stTaille.PA_Reel) ?? stModele.PA_Reel.GetValueOrDefault();
                            pa_hc = ZeroToNull(stTaille.PCF) ?? stModele.PCF.GetValueOrDefault();
                            pv = ZeroToNull(stTaille.Pv) ?? stModele.Pv.GetValueOrDefault();
                            pvht = ZeroToNull(stTaille.PvHT) ?? stModele.PvHT.GetValueOrDefault();
                            pamp = ZeroToNull(stTaille.PA_Reel) ?? stModele.PA_Reel.GetValueOrDefault();
                        }

                        if (dictailles.ContainsKey(stTaille.Taille))
                        {
                            // Si une taille existe (vrac/pm) on ajoute pas
                            if (!dictailleexiste.ContainsKey(dictailles[stTaille.Taille].No_LibTaille) ||
                                    ((stModele.Pm == false) && (ModifModele == true)))
                            {
                                critmod.AddArticle(contextemetier, Convert.ToInt64(NoMagasin), Convert.ToInt64(dictailles[stTaille.Taille].No_LibTaille), pa_hc, pa, pv, pvht);

                                ArticleCree = true;

                                // A price of zero does not block creation; it only adds a warning.
                                if (pv == 0 && pvht == 0)
                                    lstError.Add(LoadPack.StringFormat("La taille ({0}) pour le modèle ({1}) a un prix de vente à 0", stTaille.Taille, CodageModele(stModele)));
                            }
                        }
                        else
                        {
                            lstError.Add(LoadPack.StringFormat("La taille ({0}) n'existe pas pour le modèle ({1})", stTaille.Taille, CodageModele(stModele)));
                        }

                    }
                }








                // The handler reads critmod and modele when the event is raised, so it picks up
                // the numbers assigned during the save. It runs DispoModele only if a critmod
                // number is then known.
                contextemetier.Transaction(true).EvCloture += (sender, e) =>
                {
                    stModele.No_CritMod = critmod.No_CritMod;
                    stModele.No_Modele = modele.GetModeleNoModele();
                    stModele.DejaImporter = true;
                    if (stModele.No_CritMod != null)
                        DispoModele(contextemetier, stModele, listGrille);
                };

                var inst = new Instructions();

                // Nothing is saved unless a barcode, a price change, the caller or a new article
                // marked the record. Example: a new article logs "Importation de : " followed by
                // the model code.
                if (ModifModele || ArticleCree)
                {
                    lstLog.Add(LoadPack.StringFormat("{1} de : {0}", CodageModele(stModele), ArticleCree ? "Importation" : "Modification"));
                    modele.Sauvegarde(contextemetier, true);
                }

                // The instructions are sent to the replicator only if they hold at least one
                // entry.
                inst.Add(instgrille);

                if (inst.Count > 0)
                    contextemetier.SendToReplicateur(inst, RepCommon.Constantes.RepPriorities.Exec, RepCommon.Constantes.JobTypes.Default);

                contextemetier.Commit();
            }
            catch (CancelException)
            {
                lstError.Clear();
                contextemetier.RollBack();
            }
            catch (Exception ex)
            {
                lstError.Add(CodageModele(stModele));
                lstError.Add(LoadPack.StringFormat("Erreur d'importation de : {0}", CodageModele(stModele)));
                WriteException(ex, lstError);
                contextemetier.RollBack();
            }
            finally
            {
                foreach (var s in lstLog)
                    contextemetier.Logs.Info(s);

                foreach (var s in lstError)
                    contextemetier.Logs.Warning(s);
            }

            // Empty when no warning was queued or the import was cancelled.
            return string.Join("<br/>", lstError);
        }

    }
}

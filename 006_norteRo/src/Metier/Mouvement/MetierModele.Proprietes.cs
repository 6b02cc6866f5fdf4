/*
 * Reads and writes the fields of a product model and of its critmod rows, all held in the
 * `_Modele` table tree. It also loads a model from the database by model number, model code,
 * critmod number or bar code. Getters cast the raw column values to typed results. Nullable
 * references come back as null, and some strings come back as "" when empty. Setters normalise
 * text to trimmed lower case before storing it. Sizes, weights and volumes go through
 * `ConvertionMetrique.NormalisationValeur` in both directions, and the `_GetTailleEnX` and
 * `_SetTailleEnX` pair chooses the unit for each measurement system. Critmod accessors find a row
 * by its MagicNumber inside the "critmod" child tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepMetier;
using RepCommon;
using logger;
using LoadResources;
using RepGestionBase.Replication;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierModele : CMetier
    {
        #region Propriété du modèle
        /// <summary>
        /// Links a theme to the model and returns the MagicNumber of the link row. If a
        /// "thememodele" row already has this `no_theme`, that row is restored and reused, so the
        /// same theme is never linked twice. Otherwise the theme row is read for writing and
        /// attached under a new child row.
        /// </summary>
        public MagicNumber AddThemes(ContexteMetier ContexteMetier, long No_Theme)
        {
            foreach (TClassTable var in (TClassTable)_Modele.GetTables("thememodele"))
            {
                // The loop stops at the first match, so only one existing link row is restored.
                if ((long)var["no_theme"] == No_Theme)
                {
                    var.Restore(var.MagicNumber);
                    return var.MagicNumber;
                }
            }

            TClassTable ATable = new TClassTable(new Ref_Theme(TypeRW.Write), _ContexteCMetier);
            // Reads only the row whose `no_theme` equals the argument. The number is formatted
            // straight into the condition.
            ATable.Read(ContexteMetier, new ChampWhere("theme", string.Format("theme.no_theme = {0}", No_Theme)));
            TClassTable tableres = _Modele.GetTables("thememodele").AddNewClassTable();
            // Attaches the read theme table under the name "theme" to the new link row. The
            // returned MagicNumber identifies this link row, not the theme.
            tableres.SetTableRead("theme", ATable);
            return tableres.MagicNumber;
        }

        /// <summary>
        /// Deletes the link row with this MagicNumber from the model's theme links. The theme
        /// record itself is not touched.
        /// </summary>
        public void DeleteThemes(MagicNumber MagicNumber)
        {
            ((TClassTable)_Modele.GetTables("thememodele")).Delete(MagicNumber);
        }

        public void DeleteThemes(Theme Theme)
        {
            // A `Theme` object finds its link row through `MagicLien`, which is the MagicNumber
            // that `AddThemes` returned.
            DeleteThemes(Theme.MagicLien);
        }
        #endregion

        #region Propriété du modèle
        /// <summary>
        /// Property slots are named "propriete" followed by the number in decimal. For example,
        /// Numero 3 reads "propriete3".
        /// </summary>
        public string GetModelePropriete(byte Numero) { return (string)_Modele["propriete" + Numero.ToString()]; }
        public string GetModeleZonage() { return (string)_Modele["zonage"]; }
        public string GetModeleLibelle() { return (string)_Modele["libelle"]; }
        public long? GetModeleNoModele() { return (long?)_Modele["no_modele"]; }
        /// <summary>
        /// Category slots exist only for numbers 1 to 4. Any other number throws before the field
        /// name is built.
        /// </summary>
        public long? GetModeleNoCategorie(byte Numero)
        {
            if (Numero < 1 || Numero > 4)
                throw new UEG_Exception(16777378, new object[] { LoadPack.Translate("La categorie doit être comprise entre 1 et 4") });

            return (long?)_Modele["no_categorie" + Numero.ToString()];
        }

        public string GetModeleCode_Modele()
        {
            // A missing code comes back as "", so callers can compare strings without checking for
            // null.
            object valeur = _Modele["code_modele"];
            return valeur == null ? "" : (string)valeur;
        }
        public string GetModeleCodeDouane()
        {
            object valeur = _Modele["codedouane"];
            return valeur == null ? "" : (string)valeur;
        }
        /// <summary>
        /// Unboxing a null value into `int` throws, so this getter expects "encombrement" to be
        /// set.
        /// </summary>
        public int GetModeleEncombrement() { return (int)_Modele["encombrement"]; }
        /// <summary>
        /// "volume" holds an int array of length 3: index 0 is length, index 1 is width and index 2
        /// is height. With no array the result is 0. Otherwise the stored value is normalised into
        /// the requested unit.
        /// </summary>
        public int GetModeleLongueur(UniteMettre UniteMettre) { return _Modele["volume"] == null ? 0 : ConvertionMetrique.NormalisationValeur((decimal)((int[])_Modele["volume"])[0], UniteMettre); }
        public int GetModeleLargeur(UniteMettre UniteMettre) { return _Modele["volume"] == null ? 0 : ConvertionMetrique.NormalisationValeur((decimal)((int[])_Modele["volume"])[1], UniteMettre); }
        public int GetModeleHauteur(UniteMettre UniteMettre) { return _Modele["volume"] == null ? 0 : ConvertionMetrique.NormalisationValeur((decimal)((int[])_Modele["volume"])[2], UniteMettre); }
        /// <summary>
        /// Unlike the volume getters, this has no null check, so "poids" must hold a value.
        /// </summary>
        public int GetModelePoids(UnitePoid UnitePoid) { return ConvertionMetrique.NormalisationValeur((decimal)(int)_Modele["poids"], UnitePoid); }
        public SystemeMetrique GetModeleUnite() { return (SystemeMetrique)_Modele["unite"]; }
        /// <summary>
        /// Converts the stored sale size into the unit chosen by `_GetTailleEnX` for the given
        /// system. The overload without arguments returns the raw stored integer.
        /// </summary>
        public int GetModeleTailleEnVente(SystemeMetrique SystemeMetrique, ConvertionMetrique UniteType = null)
        {
            return _GetTailleEnX("tailleenvente", SystemeMetrique, UniteType);
        }
        public int GetModeleTailleEnVente()
        {
            return (int)_Modele["tailleenvente"];
        }
        /// <summary>
        /// Divides the converted size by 1000 in decimal, so a converted value of 1234 reads back
        /// as 1.234.
        /// </summary>
        public decimal GetModeleTailleEnVenteX1000(SystemeMetrique SystemeMetrique, ConvertionMetrique UniteType = null)
        {
            return ((decimal)_GetTailleEnX("tailleenvente", SystemeMetrique, UniteType)) / 1000;
        }
        public int GetModeleTailleEnAchat(SystemeMetrique SystemeMetrique, ConvertionMetrique UniteType = null)
        {
            return _GetTailleEnX("tailleenachat", SystemeMetrique, UniteType);
        }
        public int GetModeleTailleEnAchat()
        {
            return (int)_Modele["tailleenachat"];
        }
        public decimal GetModeleTailleEnAchatX1000(SystemeMetrique SystemeMetrique, ConvertionMetrique UniteType = null)
        {
            return ((decimal)_GetTailleEnX("tailleenachat", SystemeMetrique, UniteType)) / 1000;
        }
        /// <summary>
        /// Shared by the sale-size and purchase-size getters. For length systems the unit defaults
        /// to centimetre, for weight to gram and for volume to cubic metre. The caller's unit
        /// replaces the default unless it is metre, kilogram or cubic inch respectively. Imperiale
        /// and Decimal pass 2 and 3 as an extra argument to the normaliser. Any system without a
        /// case here, such as Taille, returns 1000 without reading the field.
        /// </summary>
        private int _GetTailleEnX(string variable, SystemeMetrique SystemeMetrique, ConvertionMetrique UniteType)
        {
            UniteMettre UM = UniteMettre.Centimetre;
            switch (SystemeMetrique)
            {
                case SystemeMetrique.Metrique:
                    UM = UniteMettre.Centimetre;
                    // The unit given by UniteType is used only when it is not Metre, the same
                    // test as in _SetTailleEnX, so a size reads back as it was written.
                    if (UniteType != null && UniteType.UniteMettre != UniteMettre.Metre)
                        UM = UniteType.UniteMettre;
                    return ConvertionMetrique.NormalisationValeur((decimal)(int)_Modele[variable], UM);

                case SystemeMetrique.Imperiale:
                    UM = UniteMettre.Centimetre;
                    if (UniteType != null && UniteType.UniteMettre != UniteMettre.Metre)
                        UM = UniteType.UniteMettre;
                    return ConvertionMetrique.NormalisationValeur((decimal)(int)_Modele[variable], UM, 2);

                case SystemeMetrique.Decimal:
                    UM = UniteMettre.Centimetre;
                    if (UniteType != null && UniteType.UniteMettre != UniteMettre.Metre)
                        UM = UniteType.UniteMettre;
                    return ConvertionMetrique.NormalisationValeur((decimal)(int)_Modele[variable], UM, 3);

                // Weight uses the `UnitePoid` member of UniteType, so a caller passing a converter
                // for another kind of unit still gets the gram default or that converter's weight
                // unit.
                case SystemeMetrique.Poids:
                    UnitePoid UP = UnitePoid.Gramme;
                    if (UniteType != null && UniteType.UnitePoid != UnitePoid.Kilogramme)
                        UP = UniteType.UnitePoid;
                    return ConvertionMetrique.NormalisationValeur((decimal)(int)_Modele[variable], UP);

                case SystemeMetrique.Volume:
                    UniteVolume UV = UniteVolume.Mètre_Cube;
                    if (UniteType != null && UniteType.UniteVolume != UniteVolume.Pouce_Cube)
                        UV = UniteType.UniteVolume;
                    return ConvertionMetrique.NormalisationValeur((decimal)(int)_Modele[variable], UV);

                default:
                    return 1000;
            }
        }
        /// <summary>
        /// These nullable reference getters return null when the column is empty and the stored
        /// long otherwise.
        /// </summary>
        public long? GetModeleMarque() { return _Modele["no_marque"] != null ? (long?)_Modele["no_marque"] : null; }
        public long? GetModelePays() { return (long?)_Modele["no_pays"]; }
        public long? GetModeleSous_Famille() { return _Modele["no_sous_famille"] != null ? (long?)_Modele["no_sous_famille"] : null; }
        public long? GetModeleClassification() { return _Modele["no_classification"] != null ? (long?)_Modele["no_classification"] : null; }
        public long? GetModeleGrilleTaille() { return _Modele["no_grille_taille"] != null ? (long?)_Modele["no_grille_taille"] : null; }
        public long? GetModeleGroupeTaxe() { return _Modele["no_groupe_taxe"] != null ? (long?)_Modele["no_groupe_taxe"] : null; }
        public long? GetModeleEtiquette() { return _Modele["no_etiquette"] != null ? (long?)_Modele["no_etiquette"] : null; }
        /// <summary>
        /// The type of model lives in the low four bits of "flag". For example, a flag of 53
        /// (binary 110101) gives 53 &amp; 15 = 5.
        /// </summary>
        public TypeModeles GetModeleTypeModeles() { return (TypeModeles)((int)_Modele["flag"] & 15); }
        /// <summary>
        /// A missing eco-tax reads as 0 rather than null.
        /// </summary>
        public decimal GetModeleEcoTaxe()
        {
            if (_Modele["ecotaxeht"] != null)
                return (decimal)_Modele["ecotaxeht"];
            else
                return 0;
        }

        /// <summary>
        /// Stores a free property value. Unless `normal` is true, the text is lowered before
        /// trimming. Either way "true" and "false", in any case, are stored as "1" and "0". For
        /// example, " TRUE " with normal true becomes "TRUE" after trimming and is then stored as
        /// "1". A null Libelle is stored as null.
        /// </summary>
        public void SetModelePropriete(byte Numero, string Libelle = null, bool normal = false)
        {
            Libelle = normal ? Libelle?.Trim() : Libelle?.ToLower()?.Trim();
            if (Libelle?.ToLower() == "true")
                Libelle = "1";
            else if (Libelle?.ToLower() == "false")
                Libelle = "0";

            _Modele["propriete" + Numero.ToString()] = Libelle;
        }

        /// <summary>
        /// Zonage and libelle must not be null, because `Trim` and `ToLower` are called on them
        /// directly.
        /// </summary>
        public void SetModeleZonage(string zonage) { _Modele["zonage"] = zonage.Trim().ToLower(); }
        public void SetModeleLibelle(string Libelle) { _Modele["libelle"] = Libelle.ToLower().Trim(); }
        /// <summary>
        /// Sets category slot 1 to 4, and Libelle must not be null. With a non-zero `No_Interne`,
        /// the category table points at that existing record and takes the label. With no number
        /// but a label, the model's category number is cleared and the table is flagged for
        /// creation with that label. With neither, the table is set through
        /// `SetNotCreation(16384)`.
        /// </summary>
        public void SetModeleCategorie(byte Numero, long? No_Interne = null, string Libelle = "")
        {
            if (Numero < 1 || Numero > 4)
                throw new UEG_Exception(16777378, new object[] { LoadPack.Translate("La categorie doit être comprise entre 1 et 4") });

            // The label is lowered and trimmed once here, and the branches below compare against
            // the normalised value. A label of only spaces therefore counts as empty.
            Libelle = Libelle.ToLower().Trim();
            TClassTable itable = _Modele.GetTable("categorie" + Numero.ToString());
            if (No_Interne != null && No_Interne != 0)
            {
                itable["libelle"] = Libelle.Trim();
                itable.SetNotCreation((long)No_Interne);
            }
            else if (Libelle != "")
            {
                _Modele["no_categorie" + Numero.ToString()] = null;
                itable["libelle"] = Libelle;
                itable.SetCreation();
            }
            else
                itable.SetNotCreation(16384);
        }
        /// <summary>
        /// Codes are stored lowered but not trimmed, unlike libelle and zonage.
        /// </summary>
        public void SetModeleCode_Modele(string Code_Modele) { _Modele["code_modele"] = Code_Modele.ToLower(); }
        public void SetModeleCodeDouane(string CodeDouane) { _Modele["codedouane"] = CodeDouane.ToLower(); }
        public void SetModeleEncombrement(int Encombrement) { _Modele["encombrement"] = Encombrement; }

        /// <summary>
        /// Writes slot 0 of the volume array. A zero length on a model with no array returns
        /// without creating one, so an all-empty volume stays null. A non-zero value first creates
        /// a zeroed array of three.
        /// </summary>
        public void SetModeleLongueur(int Longueur, UniteMettre UniteMettre)
        {
            if (_Modele["volume"] == null)
                if (Longueur != 0)
                    _Modele["volume"] = new int[3];
                else
                    return;

            ((int[])_Modele["volume"])[0] = ConvertionMetrique.NormalisationValeur((decimal)Longueur, UniteMettre);
            // The array is changed in place rather than reassigned through the indexer, so the
            // field is flagged as modified explicitly.
            _Modele.SetModifDonnee("volume");
        }
        /// <summary>
        /// Same pattern as `SetModeleLongueur`, but for slot 1 (width).
        /// </summary>
        public void SetModeleLargeur(int Largeur, UniteMettre UniteMettre)
        {
            if (_Modele["volume"] == null)
                if (Largeur != 0)
                    _Modele["volume"] = new int[3];
                else
                    return;

            ((int[])_Modele["volume"])[1] = ConvertionMetrique.NormalisationValeur((decimal)Largeur, UniteMettre);
            _Modele.SetModifDonnee("volume");
        }
        /// <summary>
        /// Same pattern as `SetModeleLongueur`, but for slot 2 (height).
        /// </summary>
        public void SetModeleHauteur(int Hauteur, UniteMettre UniteMettre)
        {
            if (_Modele["volume"] == null)
                if (Hauteur != 0)
                    _Modele["volume"] = new int[3];
                else
                    return;

            ((int[])_Modele["volume"])[2] = ConvertionMetrique.NormalisationValeur((decimal)Hauteur, UniteMettre);
            _Modele.SetModifDonnee("volume");
        }
        /// <summary>
        /// Replaces the whole volume array as given, with no length check and no unit
        /// normalisation.
        /// </summary>
        public void SetModeleVolume(int[] Volume) { _Modele["volume"] = Volume; }
        public void SetModeleUnite(SystemeMetrique SystemeMetrique) { _Modele["unite"] = (int)SystemeMetrique; }
        public void SetModeleTailleEnVente(int TailleEnVente, SystemeMetrique SystemeMetrique, ConvertionMetrique UniteType = null)
        {
            _SetTailleEnX("tailleenvente", TailleEnVente, SystemeMetrique, UniteType);
        }
        /// <summary>
        /// Scales a decimal size by 1000 and truncates toward zero before converting it. For
        /// example, 1.2345 becomes 1234.5 and then 1234, which `GetModeleTailleEnVenteX1000` reads
        /// back as 1.234 when both use the same unit.
        /// </summary>
        public void SetModeleTailleEnVenteX1000(decimal TailleEnVente, SystemeMetrique SystemeMetrique, ConvertionMetrique UniteType = null)
        {
            _SetTailleEnX("tailleenvente", (int)Math.Truncate(TailleEnVente * 1000), SystemeMetrique, UniteType);
        }
        public void SetModeleTailleEnAchat(int TailleEnAchat, SystemeMetrique SystemeMetrique, ConvertionMetrique UniteType = null)
        {
            _SetTailleEnX("tailleenachat", TailleEnAchat, SystemeMetrique, UniteType);
        }
        public void SetModeleTailleEnAchatX1000(decimal TailleEnAchat, SystemeMetrique SystemeMetrique, ConvertionMetrique UniteType = null)
        {
            _SetTailleEnX("tailleenachat", (int)Math.Truncate(TailleEnAchat * 1000), SystemeMetrique, UniteType);
        }
        /// <summary>
        /// Mirror of `_GetTailleEnX`: it uses the same unit defaults and overrides, so a value
        /// written and read with the same system and converter round-trips through the normaliser.
        /// Taille stores a fixed 1 whatever TailleEnX is. A system with no case leaves the field
        /// unchanged.
        /// </summary>
        private void _SetTailleEnX(string variable, int TailleEnX, SystemeMetrique SystemeMetrique, ConvertionMetrique UniteType)
        {
            UniteMettre UM = UniteMettre.Centimetre;
            switch (SystemeMetrique)
            {
                case SystemeMetrique.Taille:
                    // The explicit `int` cast keeps the boxed type as `int`, which the getters
                    // unbox with `(int)`.
                    _Modele[variable] = (int)1;
                    break;

                case SystemeMetrique.Metrique:
                    UM = UniteMettre.Centimetre;
                    if (UniteType != null && UniteType.UniteMettre != UniteMettre.Metre)
                        UM = UniteType.UniteMettre;
                    _Modele[variable] = ConvertionMetrique.NormalisationValeur((decimal)TailleEnX, UM);
                    break;

                case SystemeMetrique.Imperiale:
                    UM = UniteMettre.Centimetre;
                    if (UniteType != null && UniteType.UniteMettre != UniteMettre.Metre)
                        UM = UniteType.UniteMettre;
                    _Modele[variable] = ConvertionMetrique.NormalisationValeur((decimal)TailleEnX, UM, 2);
                    break;

                case SystemeMetrique.Decimal:
                    UM = UniteMettre.Centimetre;
                    if (UniteType != null && UniteType.UniteMettre != UniteMettre.Metre)
                        UM = UniteType.UniteMettre;
                    _Modele[variable] = ConvertionMetrique.NormalisationValeur((decimal)TailleEnX, UM, 3);
                    break;

                case SystemeMetrique.Poids:
                    UnitePoid UP = UnitePoid.Gramme;
                    if (UniteType != null && UniteType.UnitePoid != UnitePoid.Kilogramme)
                        UP = UniteType.UnitePoid;
                    _Modele[variable] = ConvertionMetrique.NormalisationValeur((decimal)TailleEnX, UP);
                    break;

                case SystemeMetrique.Volume:
                    UniteVolume UV = UniteVolume.Mètre_Cube;
                    if (UniteType != null && UniteType.UniteVolume != UniteVolume.Pouce_Cube)
                        UV = UniteType.UniteVolume;
                    _Modele[variable] = ConvertionMetrique.NormalisationValeur((decimal)TailleEnX, UV);
                    break;

                default:
                    return;
            }
        }
        /// <summary>
        /// The weight is normalised from the given unit before it is stored, and `GetModelePoids`
        /// converts it back.
        /// </summary>
        public void SetModelePoids(int Poids, UnitePoid UnitePoid) { _Modele["poids"] = ConvertionMetrique.NormalisationValeur((decimal)Poids, UnitePoid); }
        public void SetModeleMarque(long? No_Marque) { _Modele["no_marque"] = No_Marque; }
        public void SetModelePays(long? No_Pays) { _Modele["no_pays"] = No_Pays; }
        public void SetModeleSous_Famille(long? No_Sous_Famille)
        {
            _Modele["no_sous_famille"] = No_Sous_Famille;
        }
        public void SetModeleClassification(long? No_Classification) { _Modele["no_classification"] = No_Classification; }
        /// <summary>
        /// A new size grid number causes reset work only when it differs from both the stored
        /// number and `_NewNo_Grille_Taille`. In that case the cached size list is dropped. On a
        /// model being created, every article row under each critmod is removed, because those rows
        /// were built for the old grid.
        /// </summary>
        public void SetModeleGrilleTaille(long? No_Grille_Taille)
        {
            if ((long?)_Modele["no_grille_taille"] != No_Grille_Taille && _NewNo_Grille_Taille != No_Grille_Taille)
            {
                _EncoursListeTaille = null;

                if (IsCreation())
                    foreach (TClassTable CritmodTable in (TClassTable)_Modele.GetTables("critmod"))
                        CritmodTable.GetTables("article").RemoveAll();
            }
            _Modele["no_grille_taille"] = No_Grille_Taille;
        }
        /// <summary>
        /// Sets the grid number with no comparison, no cache reset and no article removal.
        /// </summary>
        internal void _SetModeleGrilleTaille(long? No_Grille_Taille)
        {
            _Modele["no_grille_taille"] = No_Grille_Taille;
        }
        public void SetModeleGroupeTaxe(long? No_Groupe_Taxe) { _Modele["no_groupe_taxe"] = No_Groupe_Taxe; }
        public void SetModeleEtiquette(long? No_Etiquette) { _Modele["no_etiquette"] = No_Etiquette; }
        /// <summary>
        /// Clears the low four bits of "flag" and adds the new type, leaving the higher bits as
        /// they were. For example, flag 53 with type 2 gives (53 &amp; ~15) + 2 = 48 + 2 = 50. The
        /// sum equals a bitwise OR only while the type fits in four bits.
        /// </summary>
        public void SetModeleTypeModeles(TypeModeles TypeModeles)
        {
            _Modele["flag"] = ((int)_Modele["flag"] & ~(15)) + (int)TypeModeles;
        }
        public void SetModeleEcoTaxe(decimal EcoTaxe) { _Modele["ecotaxeht"] = EcoTaxe; }
        public void SetModeleCodeRef(int? CodeRef)
        {
        }
        /// <summary>
        /// Reads "coderef" as a nullable int, so an empty column gives null.
        /// </summary>
        public int? GetModeleCodeRef()
        {
            return (int?)_Modele["coderef"];
        }
        #endregion

        #region Chargement
        /// <summary>
        /// `Convert.ToInt64` throws `FormatException` on non-numeric text and turns a null string
        /// into 0.
        /// </summary>
        public static MetierModele LoadFromModele(ContexteMetier Contexte, string No_Modele, bool SansQuarantaine = false, List<PluginMetier> PluginMetiers = null)
        {
            return LoadFromModele(Contexte, Convert.ToInt64(No_Modele), SansQuarantaine, PluginMetiers);
        }

        /// <summary>
        /// Loads the model with every critmod row. When `SansQuarantaine` is set, critmod rows
        /// flagged as quarantined are filtered out at load time.
        /// </summary>
        public static MetierModele LoadFromModele(ContexteMetier Contexte, long No_Modele, bool SansQuarantaine = false, List<PluginMetier> PluginMetiers = null)
        {
            List<ChampWhere> Wheres = new List<ChampWhere>();
            if (SansQuarantaine)
                Wheres.Add(new ChampWhere("critmod", "critmod.quarantaine = false"));
            Wheres.Add(new ChampWhere("modele", "modele.no_modele = " + No_Modele));

            MetierModele Modele = new MetierModele(PluginMetiers);
            Modele.Load(Contexte, Wheres.ToArray());
            return Modele;
        }

        /// <summary>
        /// Restricting critmod to `no_critmod = 0` loads the model row with only critmod rows
        /// numbered 0.
        /// </summary>
        public static MetierModele LoadFromModeleOnly(ContexteMetier Contexte, long No_Modele, bool SansQuarantaine = false, List<PluginMetier> PluginMetiers = null)
        {
            List<ChampWhere> Wheres = new List<ChampWhere>();
            Wheres.Add(new ChampWhere("critmod", "critmod.no_critmod = 0"));
            Wheres.Add(new ChampWhere("modele", "modele.no_modele = " + No_Modele.ToString()));

            MetierModele Modele = new MetierModele(PluginMetiers);
            Modele.Load(Contexte, Wheres.ToArray());
            return Modele;
        }

        /// <summary>
        /// Same as the number overload, but matches on `code_modele`. Single quotes are doubled so
        /// that the code stays inside its string literal.
        /// </summary>
        public static MetierModele LoadFromModeleOnly(ContexteMetier Contexte, string CodeModele, bool SansQuarantaine = false, List<PluginMetier> PluginMetiers = null)
        {
            List<ChampWhere> Wheres = new List<ChampWhere>();
            Wheres.Add(new ChampWhere("critmod", "critmod.no_critmod = 0"));
            Wheres.Add(new ChampWhere("modele", "modele.code_modele = '" + CodeModele?.Replace("'", "''") + "'"));

            MetierModele Modele = new MetierModele(PluginMetiers);
            Modele.Load(Contexte, Wheres.ToArray());
            return Modele;
        }

        public static MetierModele LoadFromCritMod(ContexteMetier Contexte, string No_CritMod, List<PluginMetier> PluginMetiers = null)
        {
            return LoadFromCritMod(Contexte, Convert.ToInt64(No_CritMod), PluginMetiers);
        }

        /// <summary>
        /// Loads the model that owns this critmod, with only that one critmod row under it.
        /// </summary>
        public static MetierModele LoadFromCritMod(ContexteMetier Contexte, long No_CritMod, List<PluginMetier> PluginMetiers = null)
        {
            MetierModele Modele = new MetierModele(PluginMetiers);
            Modele.Load(Contexte,
                    new ChampWhere("modele", "modele.no_modele IN(SELECT no_modele FROM critmod WHERE no_critmod = " + No_CritMod + ")"),
                    new ChampWhere("critmod", "no_critmod = " + No_CritMod)
                     );
            return Modele;
        }
        /// <summary>
        /// Finds a critmod from a bar code and loads it the same way as `LoadFromCritMod`, with no
        /// plugins. Leading zeros are stripped first, so "000123" is looked up as "123". Only codes
        /// with a type below 3 or from 14 upward match. If no critmod is found, the returned model
        /// has never been loaded.
        /// </summary>
        public static MetierModele LoadFromCodeBarre(ContexteMetier Contexte, string codebarre)
        {
            MetierModele Modele = new MetierModele(null);
            long? No_Critmod = (long?)Contexte.SQLReader("SELECT no_critmod FROM critcode as cc" +
                                                         " LEFT JOIN code as c USING(no_code) " +
                                                        $" WHERE c.code = '{codebarre.Trim().TrimStart('0').Replace("'", "''")}' and (c.type < 3 or c.type >= 14) ");
            if (No_Critmod != null)
                Modele.Load(Contexte,
                      new ChampWhere("modele", "modele.no_modele IN(SELECT no_modele FROM critmod WHERE no_critmod = " + No_Critmod + ")"),
                      new ChampWhere("critmod", "no_critmod = " + No_Critmod)
                      );
            return Modele;
        }

        /// <summary>
        /// Loads the model that owns the critmod with all its critmod rows, not only the one given.
        /// </summary>
        public static MetierModele LoadFromCritModAll(ContexteMetier Contexte, long No_CritMod, List<PluginMetier> PluginMetiers = null)
        {
            MetierModele Modele = new MetierModele(PluginMetiers);
            Modele.Load(Contexte,
                      new ChampWhere("modele", "modele.no_modele IN(SELECT no_modele FROM critmod WHERE no_critmod = " + No_CritMod + ")"));
            return Modele;
        }
        public static MetierModele LoadFromCritModAll(ContexteMetier Contexte, string No_CritMod, List<PluginMetier> PluginMetiers = null)
        {
            return LoadFromCritModAll(Contexte, Convert.ToInt64(No_CritMod), PluginMetiers);
        }

        #endregion

        #region critmod
        /// <summary>
        /// Wraps each displayable critmod that is not quarantined. As a side effect, each
        /// quarantined displayable row is marked deleted on the model, so reading the list also
        /// changes pending state.
        /// </summary>
        public List<CritMod> GetCritMods()
        {
            List<CritMod> ListeCritmod = new List<CritMod>();
            
            foreach (TClassTable Critmod in ((TClassTable)_Modele.GetTables("critmod")).A_Afficher)
                if ((TypeQuarantaine)Critmod["quarantaine"] == TypeQuarantaine.Non)
                    ListeCritmod.Add(new CritMod(Critmod, this));
                else
                    Critmod.Delete();

            return ListeCritmod;
        }

        /// <summary>
        /// Includes every critmod row that has a primary key or is not flagged for deletion,
        /// whatever its quarantine state.
        /// </summary>
        public List<CritMod> GetCritModsFull()
        {
            List<CritMod> ListeCritmod = new List<CritMod>();
            foreach (TClassTable Critmod in (TClassTable)_Modele.GetTables("critmod"))
                if (Critmod.IsPrimaryKey || !Critmod.A_Supprimer)
                    ListeCritmod.Add(new CritMod(Critmod, this));
            return ListeCritmod;
        }

        /// <summary>
        /// Also skips rows with no `no_critmod` yet, such as rows still being created, so the list
        /// holds only numbered critmods.
        /// </summary>
        public List<long> GetNoCritMods()
        {
            List<long> ListeNoCritmod = new List<long>();
            foreach (TClassTable Critmod in ((TClassTable)_Modele.GetTables("critmod")).A_Afficher)
                if ((TypeQuarantaine)Critmod["quarantaine"] == TypeQuarantaine.Non && Critmod["no_critmod"] != null)
                    ListeNoCritmod.Add((long)Critmod["no_critmod"]);
            return ListeNoCritmod;
        }

        /// <summary>
        /// Each call builds a new `CritMod` wrapper over the same underlying row.
        /// </summary>
        public CritMod GetCritMod(MagicNumber MagicCritMod) { return new CritMod(((TClassTable)_Modele.GetTables("critmod"))[MagicCritMod], this); }
        public CritMod GetCritMod(long No_CritMod) { return new CritMod(((TClassTable)_Modele.GetTables("critmod")).GetNo(No_CritMod), this); }
        /// <summary>
        /// Returns the first displayable critmod that is not quarantined, or null if there is none.
        /// Quarantined rows met before it are marked deleted, but rows after it are left alone.
        /// </summary>
        public CritMod GetCritMod()
        {
            foreach (TClassTable Critmod in ((TClassTable)_Modele.GetTables("critmod")).A_Afficher)
                if ((TypeQuarantaine)Critmod["quarantaine"] == TypeQuarantaine.Non)
                    return new CritMod(Critmod, this);
                else
                    Critmod.Delete();

            return null;
        }
        public bool GetCritModIsCreation(MagicNumber MagicCritmod) { return ((TClassTable)_Modele.GetTables("critmod"))[MagicCritmod].IsCreation; }
        public bool GetCritModExist(MagicNumber MagicCritmod) { return ((TClassTable)_Modele.GetTables("critmod"))[MagicCritmod] != null; }
        /// <summary>
        /// These three getters return an empty string when the reference column is null, and the
        /// number as text otherwise.
        /// </summary>
        public string GetCritModNoSaison(MagicNumber MagicCritmod)
        {
            object valeur = ((TClassTable)_Modele.GetTables("critmod"))[MagicCritmod]["no_saison"];
            return valeur == null ? "" : Convert.ToString(valeur);
        }
        public string GetCritModNoColisGrille(MagicNumber MagicCritmod)
        {
            object valeur = ((TClassTable)_Modele.GetTables("critmod"))[MagicCritmod]["no_colisgrille"];
            return valeur == null ? "" : Convert.ToString(valeur);
        }
        public string GetCritModNoCollection(MagicNumber MagicCritmod)
        {
            object valeur = ((TClassTable)_Modele.GetTables("critmod"))[MagicCritmod]["no_collection"];
            return valeur == null ? "" : Convert.ToString(valeur);
        }
        /// <summary>
        /// Unboxing into `bool` throws if "vrac" is null.
        /// </summary>
        public bool GetCritModVrac(MagicNumber MagicCritmod) { return (bool)((TClassTable)_Modele.GetTables("critmod"))[MagicCritmod]["vrac"]; }
        /// <summary>
        /// A null quarantine column is read as `TypeQuarantaine.Non`.
        /// </summary>
        public TypeQuarantaine GetCritModQuarantaine(MagicNumber MagicCritmod)
        {
            object valeur = ((TClassTable)_Modele.GetTables("critmod"))[MagicCritmod]["quarantaine"];
            return valeur == null ? TypeQuarantaine.Non : (TypeQuarantaine)valeur;
        }
        /// <summary>
        /// Tag, libelle and zonage on a critmod row are lowered and trimmed, so none of these
        /// arguments may be null.
        /// </summary>
        public void SetCritModTag(MagicNumber MagicCritmod, string Tag) { ((TClassTable)_Modele.GetTables("critmod"))[MagicCritmod]["tag"] = Tag.ToLower().Trim(); }
        public void SetCritModLibelle(MagicNumber MagicCritmod, string Libelle) { ((TClassTable)_Modele.GetTables("critmod"))[MagicCritmod]["libelle"] = Libelle.ToLower().Trim(); }
        public void SetCritModZonage(MagicNumber MagicCritmod, string Zonage) { ((TClassTable)_Modele.GetTables("critmod"))[MagicCritmod]["zonage"] = Zonage.ToLower().Trim(); }
        /// <summary>
        /// Uses the same normalisation as `SetModelePropriete`, including "true" to "1" and "false"
        /// to "0", but writes to the numbered property slot of the given critmod row.
        /// </summary>
        public void SetCritPropriete(MagicNumber MagicCritmod, byte Numero, string Libelle = null, bool normal = false)
        {
            Libelle = normal ? Libelle?.Trim() : Libelle?.ToLower()?.Trim();
            if (Libelle?.ToLower() == "true")
                Libelle = "1";
            else if (Libelle?.ToLower() == "false")
                Libelle = "0";

            ((TClassTable)_Modele.GetTables("critmod"))[MagicCritmod]["propriete" + Numero.ToString()] = Libelle;
        }
        #endregion
    }
}

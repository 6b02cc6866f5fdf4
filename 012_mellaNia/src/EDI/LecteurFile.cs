using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LoadResources;
using logger;
using mellaNia.Common;
using mellaNia.Utilitaire;
using TemplateObjet;

namespace mellaNia.EDI
{
    /// <summary>
    /// Reader of an import file: skips the first lines (option SautLigne), cuts each line into
    /// columns (option Separateur, fixed widths for Fixe, double quotes around a column keep its
    /// separators), puts in each mapped field (InfoChamp) the value of its column and hands the
    /// line to the importer. The norm of the file (option NormeEDI) is a delimited text file
    /// ("", CSV, PLAT, TEXTE); another norm is refused.
    /// </summary>
    public class LecteurFile
    {
        /// <summary>What the importer does with a line once its fields are filled.</summary>
        public delegate void TraitmentLigne(ProgressTraitment Source, string Ligne);

        readonly string _FileName;
        readonly InfoImportation _InfoImportation;
        readonly TraitmentLigne _Traitment;
        readonly IExtracteur _IExtracteur;
        readonly TImp _TypeImport;

        protected LecteurFile(string FileName, InfoImportation InfoImportation, TraitmentLigne Traitment, IExtracteur IExtracteur, TImp TypeImport)
        {
            _FileName = FileName;
            _InfoImportation = InfoImportation;
            _Traitment = Traitment;
            _IExtracteur = IExtracteur;
            _TypeImport = TypeImport;
        }

        /// <summary>The reader of the file's norm.</summary>
        public static LecteurFile ReturnLecteurEDI(string FileName, InfoImportation InfoImportation, TraitmentLigne Traitment, IExtracteur IExtracteur, TImp TypeImport)
        {
            string norme = InfoImportation[OptionImportion.NormeEDI].String.Trim().ToUpperInvariant();
            switch (norme)
            {
                case "":
                case "CSV":
                case "PLAT":
                case "TEXTE":
                    return new LecteurFile(FileName, InfoImportation, Traitment, IExtracteur, TypeImport);
                default:
                    throw new UEG_Exception(16777319, LoadPack.StringFormat("Norme EDI non supportée : {0}", norme));
            }
        }

        /// <summary>
        /// Reads the whole file; a line whose treatment fails is reported and counted, the others
        /// go on. Returns the number of lines in error.
        /// </summary>
        public virtual int Run(ProgressTraitment Source, Extracteur Extracteur)
        {
            int erreurs = 0;
            Encoding encodage = (Encoding)_InfoImportation[OptionImportion.Encoding].Donnee;
            int saut = (int)_InfoImportation[OptionImportion.SautLigne].Donnee;
            TSeparateur separateur = (TSeparateur)_InfoImportation[OptionImportion.Separateur].Donnee;
            int numero = 0;
            using (var lecteur = new StreamReader(_FileName, encodage, true))
            {
                string ligne;
                while ((ligne = lecteur.ReadLine()) != null)
                {
                    numero++;
                    Source.CancelCheck();
                    if (numero <= saut || ligne.Trim() == "") continue;
                    try
                    {
                        Remplir(ligne, separateur);
                        _Traitment(Source, ligne);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        erreurs++;
                        _IExtracteur.Warning(LoadPack.StringFormat("Ligne {0} : {1}", numero, e.Message));
                        _IExtracteur.WriteException(e);
                    }
                }
            }
            return erreurs;
        }

        /// <summary>Puts in each mapped field the value of its column in the line.</summary>
        protected void Remplir(string Ligne, TSeparateur Separateur)
        {
            List<string> colonnes = Separateur == TSeparateur.Fixe ? null : AvSplit(Ligne, Separateur);
            foreach (InfoChamp champ in _InfoImportation.Champs)
            {
                string v = "";
                if (champ.Actif)
                {
                    if (colonnes == null)
                    {
                        int debut = Math.Max(0, champ.Debut);
                        if (debut < Ligne.Length)
                            v = Ligne.Substring(debut, Math.Min(champ.Longueur > 0 ? champ.Longueur : Ligne.Length, Ligne.Length - debut));
                    }
                    else if (champ.Position < colonnes.Count)
                        v = colonnes[champ.Position];
                }
                champ.ChampBrut = v;
                champ.Champ = v.Trim();
            }
        }

        static char Caractere(TSeparateur Separateur)
        {
            switch (Separateur)
            {
                case TSeparateur.Virgule: return ',';
                case TSeparateur.Tabulation: return '\t';
                case TSeparateur.Pipe: return '|';
                case TSeparateur.Espace: return ' ';
                default: return ';';
            }
        }

        /// <summary>
        /// Cuts a line into its columns; a column between double quotes keeps the separators it
        /// holds ("" inside stands for one quote).
        /// </summary>
        public static List<string> AvSplit(string Ligne, TSeparateur Separateur)
        {
            var res = new List<string>();
            if (Ligne == null) return res;
            char sep = Caractere(Separateur);
            var courant = new StringBuilder();
            bool guillemets = false;
            for (int i = 0; i < Ligne.Length; i++)
            {
                char c = Ligne[i];
                if (guillemets)
                {
                    if (c == '"')
                    {
                        if (i + 1 < Ligne.Length && Ligne[i + 1] == '"') { courant.Append('"'); i++; }
                        else guillemets = false;
                    }
                    else courant.Append(c);
                }
                else if (c == '"' && courant.ToString().Trim() == "")
                {
                    courant.Clear();
                    guillemets = true;
                }
                else if (c == sep)
                {
                    res.Add(courant.ToString());
                    courant.Clear();
                }
                else courant.Append(c);
            }
            res.Add(courant.ToString());
            return res;
        }
    }
}

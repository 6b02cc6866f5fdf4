/*
 * Builds SQL over the barcode lines of one entry header, grouped by code, either joined to model,
 * size and level labels for codes that have a Critcode row or alone for codes that have none. It
 * then writes each result row to a ticket through the CodePos base's WriteLn and Command. The row
 * printer stores the current row's labels in fields, and editeEnteteModele compares them with the
 * previous row's so that model and criterion headings print only when they change. For that to
 * work, rows must arrive in the order Tri_Choisi puts on the query. Line widths come from the
 * PoliceB ticket width.
 */
namespace ImpressionDirect.SaisieBar
{
    using System;
    using System.Data;
    using RepGestionSQL;
    using System.Globalization;
    using Port;
    using TemplateObjet.API;

    public class EditSaisieBarreWeb :
        CodePos, IEditPort
    {
        /// <summary>
        /// Options that drive the sort order, the currency decimals and which model and criterion
        /// headings are printed.
        /// </summary>
        private Port.Params.OptionSaisieBarre _Params;
        /// <summary>
        /// Model code of the previously printed row; it starts empty, so the first row with a
        /// non-empty model code prints its heading.
        /// </summary>
        private string _last_codeModele = "";
        /// <summary>
        /// Criterion heading lines printed last, compared slot by slot to skip repeats.
        /// </summary>
        private string[] _last_libcrit = { "","" };
        /// <summary>
        /// Labels of the current row, set by print in mode 0 before editeEnteteModele reads them.
        /// </summary>
        private string _libmodele;
        private string _libniv1;
        private string _libniv2;
        private string _libniv3;
        private string _libniv4;
        private string _libtaille;
        private string _code_modele;
        private string _libcrit;
        private string _marque;
        private string _code_rfs;

        #region IEditPort Membres

        public EditSaisieBarreWeb()
        {
        }

        public void Print(
            RepGestionBase.ContexteMetier ContexteMetier, params object[] donnees)
        {
            // Only the first extra argument is used; an empty array throws
            // IndexOutOfRangeException and an argument of any other type throws
            // InvalidCastException.
            this._Print(ContexteMetier, (Port.Params.OptionSaisieBarre)donnees[0]);
        }

        #endregion IEditPort Membres

        #region Edition des codes barres non connus

        /// <summary>
        /// Mode 1 selects codes with a Critcode match, adding ten label columns before code, summed
        /// quantity and the type flag; any other mode selects only code, quantity and flag for
        /// codes without a match.
        /// </summary>
        private String genereRequete(int mode, string No_Entete)
        {
            string whereopt = "";
            string fromopt;
            string selectopt;
            string _orderbyopt = "";

            if (mode == 1)
            {
                whereopt = "(Critcode.No_Code IS NOT NULL)";
                selectopt = "modele.libelle, niveau1.libelle, niveau2.libelle, niveau3.libelle, niveau4.libelle, libtaille.libelle, modele.code_modele, critmod.libelle, marque.nom, sous_famille.code_rfs,";
                fromopt = "LEFT JOIN Critcode ON (Critcode.No_Code = Code.No_Code) LEFT JOIN libtaille ON (Critcode.No_LibTaille = libtaille.No_LibTaille) LEFT JOIN critmod ON (critcode.no_critmod = critmod.no_critmod) LEFT JOIN modele ON (Critmod.No_modele = Modele.No_modele) LEFT JOIN niveau1 ON (Critmod.No_niveau1 = Niveau1.No_niveau1) LEFT JOIN niveau2 ON (Critmod.No_Niveau2 = Niveau2.No_niveau2) LEFT JOIN niveau3 ON (Critmod.No_Niveau3 = Niveau3.No_niveau3) LEFT JOIN niveau4 ON (critmod.No_niveau4 = niveau4.no_niveau4) LEFT JOIN marque ON (modele.no_marque = marque.no_marque) LEFT JOIN sous_famille ON (sous_famille.no_sous_famille = modele.no_sous_famille)";
                // Every selected label and libtaille.ordre is added to GROUP BY so that the ORDER
                // BY from Tri_Choisi can name them in a grouped query.
                _orderbyopt = ", " + selectopt + "libtaille.ordre";
            }
            else
            {
                whereopt = "(Critcode.No_Code IS NULL)";
                selectopt = "";
                fromopt = "LEFT JOIN Critcode ON (Critcode.No_Code = Code.No_Code) ";
                _orderbyopt = "";
            }

            // Selected and grouped as a boolean column; print reads it at index 12 to set
            // codesdoublons.
            string strType = "(code.type = " + 10.ToString() + ")";

            long noEntete;
            // Header text that does not parse leaves noEntete at 0, so the filter becomes
            // c.no_barreent = 0; the number, not the raw text, goes into the SQL.
            long.TryParse(No_Entete, out noEntete);

            string selectString = "SELECT " + selectopt + "c.code" + ", SUM(c.qte)" + ", " +
                strType;

            selectString += "FROM " + ("barrecode AS c") + " LEFT JOIN " + ("code") +
                " ON (" + "c." + "code" + " = " + "code." + "code" + ") " + fromopt;
            selectString += " WHERE " + whereopt + string.Format(" AND c.no_barreent = {0}", noEntete) +
                " GROUP BY " + "c.code" + "," + strType +

                _orderbyopt;

            // Matched codes follow the user's chosen sort; unmatched codes are listed by code.
            if (mode == 1)
            {
                selectString += " " + Tri_Choisi(this._Params);
            }
            else
            {
                selectString += " ORDER BY " + "c.code";
            }

            return selectString;
        }

        private string FormatMonnaie(decimal Value)
        {
            // The clone is writable, so the decimal count can be changed without touching the
            // culture's own format.
            NumberFormatInfo tmpFormat = (NumberFormatInfo)LoadResources.LoadPack.CurrentCulture.NumberFormat.Clone();
            tmpFormat.CurrencyDecimalDigits = this._Params.UserParams.LocalComportement.TailleDecimal;
            // Normal and non-breaking spaces (char 160) are removed, e.g. a French culture with
            // two decimals turns "1 234,50 €" into "1234,50€".
            return string.Format(tmpFormat, "{0:C}", Value).Replace(((char)160).ToString(), "").Replace(" ", "").Trim();
        }

        /// <summary>
        /// Affiche une ligne de détail avec Libelle
        /// coté gauche et qte coté droit
        /// </summary>
        private void print(RepGestionSQL.SQLReaderResult data, int mode, ref int totalqte, ref bool first, ref bool codesdoublons)
        {
            String Code;
            int Qte;

            // Mode 0 expects the thirteen-column layout that genereRequete builds for mode 1:
            // labels 0 to 9, code 10, quantity 11, flag 12. Mode 1 expects code and quantity at 0
            // and 1.
            if (mode == 0)
            {
                this._libmodele = data.DataReader.GetString(0);
                this._libniv1 = data.DataReader.GetString(1);
                this._libniv2 = data.DataReader.GetString(2);
                this._libniv3 = data.DataReader.GetString(3);
                this._libniv4 = data.DataReader.GetString(4);
                this._libtaille = data.DataReader.GetString(5).ToUpper();
                this._code_modele = data.DataReader.GetString(6);
                this._libcrit = data.DataReader.GetString(7);
                this._marque = data.DataReader.GetString(8);
                this._code_rfs = data.DataReader.GetString(9);

                Code = data.DataReader.GetString(10).Trim();
                Qte = data.DataReader.GetInt32(11);

                // Only ever set to true here, so once any row has the flag it stays true for the
                // caller.
                if (data.DataReader.GetBoolean(12))
                    codesdoublons = true;
            }
            else
            {
                Code = data.DataReader.GetString(0).Trim();
                Qte = data.DataReader.GetInt32(1);
                // Cleared so the detail line shows no size left over from an earlier row.
                _libtaille = "";
            }

            // first is shared by reference across rows, so in mode 1 the unknown-codes heading
            // prints once, before the first row.
            if (first)
            {
                first = false;

                if (mode == 1)
                {
                    this.Command(CodePos.SautLigne);
                    this.Command(CodePos.FontAGras);

                    this.WriteLn(LoadResources.LoadPack.Translate("Code(s) non reconnu(s) :"));
                    this.Command(CodePos.FontBNormal);
                }

            }

            // The heading fields were set above, so this row's model and criteria are compared
            // with the previous row's.
            if (mode == 0)
                editeEnteteModele();

            // For example, code 123 with size M gives "    123    M".
            String s1 = "    " + Code + "    " + _libtaille;

            this._WriteLigne(
                s1, Qte.ToString());

            // Totals are summed across calls through the caller's variable.
            totalqte = totalqte + Convert.ToInt32(Qte);
        }

        private void _WriteLigne(string Donnee, string Number)
        {
            // Text is padded to the PoliceB width minus ten and the number is right-aligned in the
            // last ten columns; with a width of 42, text fills 32 columns. PadRight never
            // truncates, so longer text pushes the number to the right.
            this.WriteLn(Donnee.PadRight(
                                ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB - 10, ' ') +
                                    Number.PadLeft(10, ' '));
        }

        #endregion Edition des codes barres non connus

        /// <summary>
        /// Each of the three sort keys ends on libtaille.ordre, so sizes keep their set order
        /// within a model. The criterion and level labels then keep rows that share a heading next
        /// to each other for editeEnteteModele.
        /// </summary>
        internal static string Tri_Choisi(Port.Params.OptionSaisieBarre Params)
        {
            string selectString = "";
            switch (Params.OptionsEdition.TriCriteres)
            {
                case Port.Params.ModesTriAffichageCritere.NoModele:
                    selectString = ("ORDER BY modele.code_modele, libtaille.ordre");
                    break;
                case Port.Params.ModesTriAffichageCritere.Marque:
                    selectString = ("ORDER BY marque.nom, modele.code_modele, libtaille.ordre");
                    break;
                case Port.Params.ModesTriAffichageCritere.ReflectoStock:
                    selectString = ("ORDER BY sous_famille.code_rfs, modele.code_modele, libtaille.ordre");
                    break;
            }
            switch (Params.OptionsEdition.AffichageCriteres)
            {
                case (Port.Params.ModesAffichageCritere.CriteresPlusNiveaux):
                    // Both combined modes sort by the same columns; only the heading layout in
                    // editeEnteteModele differs.
                    selectString += (", critmod.libelle, niveau1.libelle, niveau2.libelle, niveau3.libelle, niveau4.libelle");
                    break;
                case (Port.Params.ModesAffichageCritere.NiveauxPlusCriteres):
                    selectString += (", critmod.libelle, niveau1.libelle, niveau2.libelle, niveau3.libelle, niveau4.libelle");
                    break;
                case (Port.Params.ModesAffichageCritere.CriteresSeul):
                    selectString += (", critmod.libelle");
                    break;
                case (Port.Params.ModesAffichageCritere.NiveauxSeul):
                    selectString += (", niveau1.libelle, niveau2.libelle, niveau3.libelle, niveau4.libelle");
                    break;
                case Port.Params.ModesAffichageCritere.Aucun:
                    break;
            }
            return selectString;
        }

        private void editeEnteteModele()
        {
            // On a model change, code and label print as the options allow, and the remembered
            // criteria are cleared so the new model's criterion lines print even when they match
            // the last model's.
            if (_code_modele != _last_codeModele)
            {
                if (this._Params.OptionsEdition.AfficherCodeModele) this.WriteLn(_code_modele.ToUpper());
                if (_libmodele != string.Empty && _Params.OptionsEdition.AfficherLibelleModele) this.WriteLn("  " + FormatString.Style(_libmodele));
                _last_libcrit = new string[] { "", "" };
            }
            // Joins only the non-empty styled level labels into one heading.
            string niveau = FormatString.SansChaineVide(
                                FormatString.Style(_libniv1),     /* Concatene les chaines non vide */
                                FormatString.Style(_libniv2),
                                FormatString.Style(_libniv3),
                                FormatString.Style(_libniv4)
                                );
            string[] crit = new string[] { "", "" };
            switch (_Params.OptionsEdition.AffichageCriteres)
            {
                case (Port.Params.ModesAffichageCritere.CriteresPlusNiveaux):
                    if (_libcrit != string.Empty) crit[0] = "  " + FormatString.Style(_libcrit);
                    if (niveau != string.Empty) crit[1] = "  " + niveau;
                    break;
                case (Port.Params.ModesAffichageCritere.CriteresSeul):
                    if (_libcrit != string.Empty) crit[0] = "  " + FormatString.Style(_libcrit);
                    break;
                case (Port.Params.ModesAffichageCritere.NiveauxSeul):
                    if (niveau != string.Empty) crit[0] = "  " + niveau;
                    break;
                case (Port.Params.ModesAffichageCritere.NiveauxPlusCriteres):
                    // Prints a single line: the criterion label in slot 0, or the levels in slot 1
                    // when the label is empty.
                    if (_libcrit != string.Empty)
                    {
                        crit[0] = "  " + FormatString.Style(_libcrit);
                    }
                    else if (niveau != string.Empty) crit[1] = "  " + niveau;
                    break;
                // Any option value without its own case throws; the position of this label among
                // the cases has no effect.
                default:
                    throw new NotSupportedException(LoadResources.LoadPack.StringFormat("L'impression des codes barres ne gère pas l'option «{0}»", this._Params.OptionsEdition.AffichageCriteres));
                case (Port.Params.ModesAffichageCritere.Aucun):
                    break;
            }
            // Lines print only when either slot differs from the last, e.g. two sizes under the
            // same criterion show it once.
            if (crit[0] != _last_libcrit[0] || crit[1] != _last_libcrit[1])
            {
                foreach (var c in crit)
                {
                    // Slots already start with two spaces, so criterion lines end up indented by
                    // four.
                    if (c != string.Empty) this.WriteLn("  " + c);
                }
            }
            _last_libcrit = crit;
            _last_codeModele = _code_modele;
        }

        public void SeparateurZB()
        {
            // A full-width dashed rule in the PoliceB font.
            WriteLn("".PadRight(ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceB, '-'));
        }

        public void _Print(RepGestionBase.ContexteMetier ContexteMetier, Port.Params.OptionSaisieBarre param)
        { }
    }
}

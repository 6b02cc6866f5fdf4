using System;
using System.Windows.Forms;
namespace Ventes.Statistiques
{
    public partial class AnalyseRFS : AvForm.VForm
    {
        #region Controles

        private System.ComponentModel.IContainer components;
        private VegaControl.VTabControl vTabControl1;
        private VegaControl.VTabPage vRayon;
        private VegaControl.VTabPage vFamille;
        private VegaControl.VTabPage vSousfamille;
        private VegaControl.VTabPage vVendeur;
        private VegaControl.VTabPage vMarque;
        private VegaControl.Templates.VButtonTemplate vFermer;
        private Browse.Browse browseSF;
        private Browse.BrowseColumnHeader bHeaderSF1;
        private Browse.BrowseColumnHeader bHeaderSF2;
        private Browse.BrowseColumnHeader bHeaderSF3;
        private Browse.BrowseColumnHeader bHeaderSF4;
        private Browse.BrowseColumnHeader bHeaderSF5;
        private Browse.BrowseColumnHeader bHeaderSF6;
        private Browse.BrowseColumnHeader bHeaderSF7;
        private Browse.BrowseColumnHeader bHeaderSF8;
        private Browse.BrowseColumnHeader bHeaderSF9;
        private Browse.Browse browseF;
        private Browse.BrowseColumnHeader bHeaderF1;
        private Browse.BrowseColumnHeader bHeaderF2;
        private Browse.BrowseColumnHeader bHeaderF3;
        private Browse.BrowseColumnHeader bHeaderF4;
        private Browse.BrowseColumnHeader bHeaderF5;
        private Browse.BrowseColumnHeader bHeaderF6;
        private Browse.BrowseColumnHeader bHeaderF7;
        private Browse.BrowseColumnHeader bHeaderF8;
        private Browse.BrowseColumnHeader bHeaderF9;
        private Browse.Browse browseR;
        private Browse.BrowseColumnHeader bHeaderR1;
        private Browse.BrowseColumnHeader bHeaderR2;
        private Browse.BrowseColumnHeader bHeaderR3;
        private Browse.BrowseColumnHeader bHeaderR4;
        private Browse.BrowseColumnHeader bHeaderR5;
        private Browse.BrowseColumnHeader bHeaderR6;
        private Browse.BrowseColumnHeader bHeaderR7;
        private Browse.BrowseColumnHeader bHeaderR8;
        private Browse.BrowseColumnHeader bHeaderR9;
        private Browse.Browse browseV;
        private Browse.BrowseColumnHeader bHeaderV1;
        private Browse.BrowseColumnHeader bHeaderV2;
        private Browse.BrowseColumnHeader bHeaderV3;
        private Browse.BrowseColumnHeader bHeaderV4;
        private Browse.BrowseColumnHeader bHeaderV5;
        private Browse.BrowseColumnHeader bHeaderV6;
        private Browse.BrowseColumnHeader bHeaderV7;
        private Browse.BrowseColumnHeader bHeaderV8;
        private Browse.BrowseColumnHeader bHeaderV9;
        private Browse.Browse browseM;
        private Browse.BrowseColumnHeader bHeaderM1;
        private Browse.BrowseColumnHeader bHeaderM2;
        private Browse.BrowseColumnHeader bHeaderM3;
        private Browse.BrowseColumnHeader bHeaderM4;
        private Browse.BrowseColumnHeader bHeaderM5;
        private Browse.BrowseColumnHeader bHeaderM6;
        private Browse.BrowseColumnHeader bHeaderM7;
        private Browse.BrowseColumnHeader bHeaderM8;
        private Browse.BrowseColumnHeader bHeaderM9;
        private BlockDePassage blockDePassage1;
        private Browse.BrowseColumnHeader bHeaderR10;
        private Browse.BrowseColumnHeader bHeaderF10;
        private Browse.BrowseColumnHeader bHeaderSF10;
        private Browse.BrowseColumnHeader bHeaderV10;
        private Browse.BrowseColumnHeader bHeaderM10;
        private Browse.BrowseColumnHeader bCAHTR;
        private Browse.BrowseColumnHeader bCAHTF;
        private Browse.BrowseColumnHeader bCAHTSF;
        private Browse.BrowseColumnHeader bCAHTV;
        private Browse.BrowseColumnHeader bCAHTM;
        /// <summary>
        /// The 3b header of each tab gets its SQL from sqltheo in _Lecture, which sets it for every
        /// command.
        /// </summary>
        private Browse.BrowseColumnHeader bHr2b;
        private Browse.BrowseColumnHeader bHr3b;
        private Browse.BrowseColumnHeader bHf2b;
        private Browse.BrowseColumnHeader bHf3b;
        private Browse.BrowseColumnHeader bHsf2b;
        private Browse.BrowseColumnHeader bHsf3b;
        private Browse.BrowseColumnHeader bHv2b;
        private Browse.BrowseColumnHeader bHv3b;
        private Browse.BrowseColumnHeader bHm2b;
        private Browse.BrowseColumnHeader bHm3b;

        #endregion

        #region Variables

        /// <summary>
        /// Templates captured once in the constructor, still holding the {0} placeholder. _Lecture
        /// formats from these copies and not from the live properties, because after the first
        /// format the live strings no longer contain {0}.
        /// </summary>
        string bHeaderSF3ChampSQL = "";
        string bHeaderSF5ChampSQL = "";
        string bHeaderSF8ChampSQL = "";
        string browseSFSqlAddColSelect = "";
        string browseSFSqlAddWhere = "";

        string bHeaderF3ChampSQL = "";
        string bHeaderF5ChampSQL = "";
        string bHeaderF8ChampSQL = "";
        string browseFSqlAddColSelect = "";
        string browseFSqlAddWhere = "";

        string bHeaderR3ChampSQL = "";
        string bHeaderR5ChampSQL = "";
        string bHeaderR8ChampSQL = "";
        string browseRSqlAddColSelect = "";
        string browseRSqlAddWhere = "";

        string bHeaderV3ChampSQL = "";
        string bHeaderV5ChampSQL = "";
        string bHeaderV8ChampSQL = "";
        string browseVSqlAddColSelect = "";
        string browseVSqlAddWhere = "";

        string bHeaderM3ChampSQL = "";
        string bHeaderM5ChampSQL = "";
        string bHeaderM8ChampSQL = "";
        string browseMSqlAddColSelect = "";
        string browseMSqlAddWhere = "";

        /// <summary>
        /// Share of revenue for a group: SUM(d.pvt) of the group divided through SDIV by SUM(d.pvt)
        /// over all lines of the selected sales. {0} receives the command as the contents of
        /// IN(...). The denominator keeps only lines that are not cancelled, have no no_ligvteann,
        /// have flag bits 1 and 2 clear and have typevente bit 1 clear. Example: a group with 250
        /// out of 1000 gives 0.25. The string is passed to string.Format, so any literal brace
        /// added here must be doubled.
        /// </summary>
        string sqltheo = @"SDIV(SUM(d.pvt), (SELECT SUM(d.pvt) FROM detvte AS d LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) WHERE l.no_entvte IN({0})  and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";

        #endregion

        #region Constructeurs

        public AnalyseRFS()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Sets the fixed column formats, then appends the rights filter to each browse. Only after
        /// that does it capture the templates that _Lecture reuses.
        /// </summary>
        public AnalyseRFS(RepCommon.ParameCaisse ParameCaisse)
            :this()
        {
            // Only the last two digits of the till numbers are kept, e.g. 1203 becomes 3. This
            // matches the "e.caisse % 100" comparison used in the rights filter. It changes the
            // object passed in before blockDePassage1 receives it.
            ParameCaisse.CaisseDeb = ParameCaisse.CaisseDeb % 100;
            ParameCaisse.CaisseFin = ParameCaisse.CaisseFin % 100;
            blockDePassage1.ParameCaisse = ParameCaisse;

            // Sous-famille
            Browse.AutoFormat.ForceFormat(bHeaderSF1,
                                Browse.FormatHeaderType.Code,
                                "sf");
              bHeaderSF1.procStyle =
                new RepCommon.ProcedureFormatage.PTransform(_TransformRFS);

            // famille
            Browse.AutoFormat.ForceFormat(bHeaderF1,
                                Browse.FormatHeaderType.Code,
                                new string[] { });
            bHeaderF1.procStyle =
                new RepCommon.ProcedureFormatage.PTransform(_TransformF);
            // If the article has no family, the family column falls back to its sub-family code
            // and label. The aliases code_rfs and rfs_libelle are shared with the department tab.
            bHeaderF1.ChampSQL = "COALESCE(f.t_coderef, sf.t_coderef) as code_rfs, COALESCE(f.libelle, sf.libelle) as rfs_libelle";

            // rayon
            Browse.AutoFormat.ForceFormat(bHeaderR1,
                                Browse.FormatHeaderType.Code,
                                new string[] { });
            bHeaderR1.procStyle =
                new RepCommon.ProcedureFormatage.PTransform(_TransformR);
            // For department the fallback runs department, then family, then sub-family, so an
            // article is never left out when a higher level is missing.
            bHeaderR1.ChampSQL = "COALESCE(r.t_coderef, COALESCE(f.t_coderef, sf.t_coderef)) as code_rfs, COALESCE(r.libelle, COALESCE(f.libelle, sf.libelle)) as rfs_libelle";

            // vendeur
            Browse.AutoFormat.ForceFormat(bHeaderV1,
                                Browse.FormatHeaderType.Libelle,
                                "v");
              bHeaderV1.procStyle =
                new RepCommon.ProcedureFormatage.PTransform(_TransformV);

            // marque
            Browse.AutoFormat.ForceFormat(bHeaderM1,
                                Browse.FormatHeaderType.Marque,
                                "m");
              bHeaderM1.procStyle =
                new RepCommon.ProcedureFormatage.PTransform(_TransformM);

            Browse.AutoFormat.ForceFormat(bHeaderF2,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHf2b,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderF6,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderR2,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHr2b,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderR6,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderSF2,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHsf2b,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderSF6,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderV2,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHv2b,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderV6,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderM2,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHm2b,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderM6,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderV10,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderR10,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderF10,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderSF10,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bHeaderM10,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bCAHTR,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bCAHTF,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bCAHTSF,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bCAHTV,
                                          Browse.FormatHeaderType.Param,
                                          "mag");

            Browse.AutoFormat.ForceFormat(bCAHTM,
                                          Browse.FormatHeaderType.Param,
                                          "mag");


            // bHeaderM1 is forced to the same Marque format as above.
            Browse.AutoFormat.ForceFormat(bHeaderM1,
                                Browse.FormatHeaderType.Marque,
                                "m");

            #region SF
            // Captured before the rights clause is added. _Lecture formats these column templates
            // with the command on every read.
            bHeaderSF3ChampSQL = bHeaderSF3.ChampSQL;
            bHeaderSF5ChampSQL = bHeaderSF5.ChampSQL;
            bHeaderSF8ChampSQL = bHeaderSF8.ChampSQL;
            // A user without Visu_Tous_Points_de_vente sees only the shop of their profile and
            // their own till. Because of the else, a user lacking both rights gets only this
            // filter and not the service filter.
            if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(
                new IOLicence.CSTRights[] {IOLicence.CSTRights.Visu_Tous_Points_de_vente}))
            {
                // The values are inserted as numbers. No_Profil goes through Convert.ToInt64, so a
                // value that does not convert throws here and the screen is not built.
                browseSF.SqlAddWhere +=
                    string.Format(@" AND e.no_magasin = (SELECT no_magasin FROM profil WHERE no_profil = {0}) and e.caisse % 100 = {1}",
                                  Convert.ToInt64(LienSGBDM.SGBDM.Replicateur.CurrentUser.NoProfil),
                                  LienSGBDM.SGBDM.Replicateur.CurrentToken.CodeCaisse);
            }
            else if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(
                new IOLicence.CSTRights[] {IOLicence.CSTRights.Visu_Toutes_Les_Cabines}))
            {
                // Only the low 14 bits of no_entvte are compared with BaseNUR. For example, 16385
                // & 16383 = 1.
                browseSF.SqlAddWhere +=
                    string.Format(" and (e.no_entvte & 16383) = {0}",
                        LienSGBDM.SGBDM.Replicateur.CurrentService.BaseNUR);
            }
            // Captured after the rights clause has been appended. Every later format therefore
            // keeps the restriction, because _Lecture reassigns SqlAddWhere from this copy.
            // Because this copy goes through string.Format, it must not contain unescaped braces
            // other than {0}.
            browseSFSqlAddColSelect = browseSF.SqlAddColSelect;
            browseSFSqlAddWhere = browseSF.SqlAddWhere;
            #endregion

            #region F
            // Same capture and rights filter as the sub-family tab. The five tabs must stay in
            // step, or one tab will show data that another hides.
            bHeaderF3ChampSQL = bHeaderF3.ChampSQL;
            bHeaderF5ChampSQL = bHeaderF5.ChampSQL;
            bHeaderF8ChampSQL = bHeaderF8.ChampSQL;
            if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(
                new IOLicence.CSTRights[] { IOLicence.CSTRights.Visu_Tous_Points_de_vente }))
            {
                browseF.SqlAddWhere +=
                    string.Format(@" AND e.no_magasin = (SELECT no_magasin FROM profil WHERE no_profil = {0}) and e.caisse % 100 = {1}",
                                    Convert.ToInt64(LienSGBDM.SGBDM.Replicateur.CurrentUser.NoProfil),
                                    LienSGBDM.SGBDM.Replicateur.CurrentToken.CodeCaisse);
            }
            else if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(
                new IOLicence.CSTRights[] { IOLicence.CSTRights.Visu_Toutes_Les_Cabines }))
            {
                browseF.SqlAddWhere +=
                    string.Format(" and (e.no_entvte & 16383) = {0}",
                        LienSGBDM.SGBDM.Replicateur.CurrentService.BaseNUR);
            }
            browseFSqlAddColSelect = browseF.SqlAddColSelect;
            browseFSqlAddWhere = browseF.SqlAddWhere;
            #endregion

            #region R
            bHeaderR3ChampSQL = bHeaderR3.ChampSQL;
            bHeaderR5ChampSQL = bHeaderR5.ChampSQL;
            bHeaderR8ChampSQL = bHeaderR8.ChampSQL;
            if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(
                new IOLicence.CSTRights[] { IOLicence.CSTRights.Visu_Tous_Points_de_vente }))
            {
                browseR.SqlAddWhere +=
                    string.Format(@" AND e.no_magasin = (SELECT no_magasin FROM profil WHERE no_profil = {0}) and e.caisse % 100 = {1}",
                                    Convert.ToInt64(LienSGBDM.SGBDM.Replicateur.CurrentUser.NoProfil),
                                    LienSGBDM.SGBDM.Replicateur.CurrentToken.CodeCaisse);
            }
            else if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(
                new IOLicence.CSTRights[] { IOLicence.CSTRights.Visu_Toutes_Les_Cabines }))
            {
                browseR.SqlAddWhere +=
                    string.Format(" and (e.no_entvte & 16383) = {0}",
                        LienSGBDM.SGBDM.Replicateur.CurrentService.BaseNUR);
            }
            browseRSqlAddColSelect = browseR.SqlAddColSelect;
            browseRSqlAddWhere = browseR.SqlAddWhere;
            #endregion

            #region V
            bHeaderV3ChampSQL = bHeaderV3.ChampSQL;
            bHeaderV5ChampSQL = bHeaderV5.ChampSQL;
            bHeaderV8ChampSQL = bHeaderV8.ChampSQL;
            if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(
                new IOLicence.CSTRights[] { IOLicence.CSTRights.Visu_Tous_Points_de_vente }))
            {
                browseV.SqlAddWhere +=
                    string.Format(@" AND e.no_magasin = (SELECT no_magasin FROM profil WHERE no_profil = {0}) and e.caisse % 100 = {1}",
                                    Convert.ToInt64(LienSGBDM.SGBDM.Replicateur.CurrentUser.NoProfil),
                                    LienSGBDM.SGBDM.Replicateur.CurrentToken.CodeCaisse);
            }
            else if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(
                new IOLicence.CSTRights[] { IOLicence.CSTRights.Visu_Toutes_Les_Cabines }))
            {
                browseV.SqlAddWhere +=
                    string.Format(" and (e.no_entvte & 16383) = {0}",
                        LienSGBDM.SGBDM.Replicateur.CurrentService.BaseNUR);
            }
            browseVSqlAddColSelect = browseV.SqlAddColSelect;
            browseVSqlAddWhere = browseV.SqlAddWhere;
            #endregion

            #region M
            bHeaderM3ChampSQL = bHeaderM3.ChampSQL;
            bHeaderM5ChampSQL = bHeaderM5.ChampSQL;
            bHeaderM8ChampSQL = bHeaderM8.ChampSQL;
            if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(
                new IOLicence.CSTRights[] { IOLicence.CSTRights.Visu_Tous_Points_de_vente }))
            {
                browseM.SqlAddWhere +=
                    string.Format(@" AND e.no_magasin = (SELECT no_magasin FROM profil WHERE no_profil = {0}) and e.caisse % 100 = {1}",
                                    Convert.ToInt64(LienSGBDM.SGBDM.Replicateur.CurrentUser.NoProfil),
                                    LienSGBDM.SGBDM.Replicateur.CurrentToken.CodeCaisse);
            }
            else if (!LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(
                new IOLicence.CSTRights[] { IOLicence.CSTRights.Visu_Toutes_Les_Cabines }))
            {
                browseM.SqlAddWhere +=
                    string.Format(" and (e.no_entvte & 16383) = {0}",
                        LienSGBDM.SGBDM.Replicateur.CurrentService.BaseNUR);
            }
            browseMSqlAddColSelect = browseM.SqlAddColSelect;
            browseMSqlAddWhere = browseM.SqlAddWhere;
            #endregion
        }

        #endregion

        #region Getion des transform
        /// <summary>
        /// A code that is not a string, as for a sale line whose article no longer exists, shows
        /// the translated "Article inexistant" instead of calling the sub-family formatter.
        /// </summary>
        private string _TransformRFS(TemplateObjet.ParamsControl.IParamsValues UserParams, RepCommon.IDonneeTransform IDonneeTransform, object[] Reader)
        {
            if (Reader[0] is string)
                return RepCommon.ProcedureFormatage.PSousFamille(UserParams, IDonneeTransform, Reader);
            else return LoadResources.LoadPack.Translate("Article inexistant");
        }

        private string _TransformF(TemplateObjet.ParamsControl.IParamsValues UserParams, RepCommon.IDonneeTransform IDonneeTransform, object[] Reader)
        {
            if (Reader[0] is string)
                return RepCommon.ProcedureFormatage.PFamille(UserParams, IDonneeTransform, Reader);
            else return LoadResources.LoadPack.Translate("Article inexistant");
        }

        private string _TransformR(TemplateObjet.ParamsControl.IParamsValues UserParams, RepCommon.IDonneeTransform IDonneeTransform, object[] Reader)
        {
            if (Reader[0] is string)
                return RepCommon.ProcedureFormatage.PRayon(UserParams, IDonneeTransform, Reader);
            else return LoadResources.LoadPack.Translate("Article inexistant");
        }

        #endregion


        #region Gestion des actions

        private void vFermer_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The command from blockDePassage1 identifies the selected sales. It fills every {0}
        /// placeholder in the SQL templates.
        /// </summary>
        private void blockDePassage1_EvActionCommande(object sender, CommandeEventArgs e)
        {
            _Lecture(e.Commande);
        }

        /// <summary>
        /// All five browses get SQL for the new command, but only the browse on the visible tab is
        /// regenerated.
        /// </summary>
        private void _Lecture(string commande)
        {
            #region SF
            bHeaderSF3.ChampSQL = string.Format(bHeaderSF3ChampSQL, commande);
            // The revenue share uses the shared sqltheo template, not a template captured from the
            // column.
            bHsf3b.ChampSQL = string.Format(sqltheo, commande);
            bHeaderSF5.ChampSQL = string.Format(bHeaderSF5ChampSQL, commande);
            bHeaderSF8.ChampSQL = string.Format(bHeaderSF8ChampSQL, commande);
            // SqlAddColSelect and SqlAddWhere are reassigned from their saved templates. Appending
            // to the live values would repeat the rights clause on each read.
            browseSF.SqlAddColSelect = string.Format(browseSFSqlAddColSelect, commande);
            browseSF.SqlAddWhere = string.Format(browseSFSqlAddWhere, commande);
            #endregion

            #region F
            bHeaderF3.ChampSQL = string.Format(bHeaderF3ChampSQL, commande);
            bHf3b.ChampSQL = string.Format(sqltheo, commande);
            bHeaderF5.ChampSQL = string.Format(bHeaderF5ChampSQL, commande);
            bHeaderF8.ChampSQL = string.Format(bHeaderF8ChampSQL, commande);
            browseF.SqlAddColSelect = string.Format(browseFSqlAddColSelect, commande);
            browseF.SqlAddWhere = string.Format(browseFSqlAddWhere, commande);
            #endregion

            #region R
            bHeaderR3.ChampSQL = string.Format(bHeaderR3ChampSQL, commande);
            bHr3b.ChampSQL = string.Format(sqltheo, commande);
            bHeaderR5.ChampSQL = string.Format(bHeaderR5ChampSQL, commande);
            bHeaderR8.ChampSQL = string.Format(bHeaderR8ChampSQL, commande);
            browseR.SqlAddColSelect = string.Format(browseRSqlAddColSelect, commande);
            browseR.SqlAddWhere = string.Format(browseRSqlAddWhere, commande);
            #endregion

            #region V
            bHeaderV3.ChampSQL = string.Format(bHeaderV3ChampSQL, commande);
            bHv3b.ChampSQL = string.Format(sqltheo, commande);
            bHeaderV5.ChampSQL = string.Format(bHeaderV5ChampSQL, commande);
            bHeaderV8.ChampSQL = string.Format(bHeaderV8ChampSQL, commande);
            browseV.SqlAddColSelect = string.Format(browseVSqlAddColSelect, commande);
            browseV.SqlAddWhere = string.Format(browseVSqlAddWhere, commande);
            #endregion

            #region M
            bHeaderM3.ChampSQL = string.Format(bHeaderM3ChampSQL, commande);
            bHm3b.ChampSQL = string.Format(sqltheo, commande);
            bHeaderM5.ChampSQL = string.Format(bHeaderM5ChampSQL, commande);
            bHeaderM8.ChampSQL = string.Format(bHeaderM8ChampSQL, commande);
            browseM.SqlAddColSelect = string.Format(browseMSqlAddColSelect, commande);
            browseM.SqlAddWhere = string.Format(browseMSqlAddWhere, commande);
            #endregion

            // Puis on arrange le tout.
            if (ReferenceEquals(vTabControl1.SelectedTab, vSousfamille))
            {
                browseSF.GeneListe();
            }
            else if (ReferenceEquals(vTabControl1.SelectedTab, vFamille))
            {
                browseF.GeneListe();
            }
            else if (ReferenceEquals(vTabControl1.SelectedTab, vRayon))
            {
                browseR.GeneListe();
            }
            else if (ReferenceEquals(vTabControl1.SelectedTab, vVendeur))
            {
                browseV.GeneListe();
            }
            else if (ReferenceEquals(vTabControl1.SelectedTab, vMarque))
            {
                browseM.GeneListe();
            }
        }
        

        /// <summary>
        /// Every tab change asks blockDePassage1 to read again, because _Lecture regenerates only
        /// the tab that is visible.
        /// </summary>
        private void vTabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            blockDePassage1.Lecture();
        }


        /// <summary>
        /// A brand name that is a string is passed through StylePrenom. Any other value shows
        /// "Article inexistant".
        /// </summary>
        private string _TransformM(TemplateObjet.ParamsControl.IParamsValues UserParams, RepCommon.IDonneeTransform IDonneeTransform, object[] Reader)
        {
            if (Reader[0] is string)
                return TemplateObjet.API.FormatString.StylePrenom((string)(Reader[0]));

            else
                return LoadResources.LoadPack.Translate("Article inexistant");
        }

        /// <summary>
        /// Unlike the other transforms, there is no string check. Reader goes to PVendeur whatever
        /// the code column holds.
        /// </summary>
        private string _TransformV(TemplateObjet.ParamsControl.IParamsValues UserParams, RepCommon.IDonneeTransform IDonneeTransform, object[] Reader)
        {
            return RepCommon.ProcedureFormatage.PVendeur(UserParams, IDonneeTransform, Reader);
        }
        #endregion

        #region Gestion des events
        /// <summary>
        /// Resets the total row before the list is generated, so the totals start from zero on each
        /// read. Nothing is reset when donneeTotal is null. Columns 6 and 10 take a pair of 0m and
        /// an empty string, column 7 an int 0, and column 9 a decimal 0m.
        /// </summary>
        private void browseR_EventAvantGesliste(object sender, EventArgs e)
        {
            if (browseR.donneeTotal != null)
            {
                browseR.donneeTotal.data[bHeaderR6.Index].donnee = new object[] {0m, ""};
                browseR.donneeTotal.data[bHeaderR7.Index].donnee = (int)(0);
                browseR.donneeTotal.data[bHeaderR9.Index].donnee = 0m;
                browseR.donneeTotal.data[bHeaderR10.Index].donnee = new object[] { 0m, "" };
            }
        }

        /// <summary>
        /// Same total reset as the department tab, applied to the family browse.
        /// </summary>
        private void browseF_EventAvantGesliste(object sender, EventArgs e)
        {
            if (browseF.donneeTotal != null)
            {
                browseF.donneeTotal.data[bHeaderF6.Index].donnee = new object[] { 0m, "" };
                browseF.donneeTotal.data[bHeaderF7.Index].donnee = (int)(0);
                browseF.donneeTotal.data[bHeaderF9.Index].donnee = 0m;
                browseF.donneeTotal.data[bHeaderF10.Index].donnee = new object[] { 0m, "" };
            }
        }

        /// <summary>
        /// Same total reset as the department tab, applied to the sub-family browse.
        /// </summary>
        private void browseSF_EventAvantGesliste(object sender, EventArgs e)
        {
            if (browseSF.donneeTotal != null)
            {
                browseSF.donneeTotal.data[bHeaderSF6.Index].donnee = new object[] { 0m, "" };
                browseSF.donneeTotal.data[bHeaderSF7.Index].donnee = (int)(0);
                browseSF.donneeTotal.data[bHeaderSF9.Index].donnee = 0m;
                browseSF.donneeTotal.data[bHeaderSF10.Index].donnee = new object[] { 0m, "" };
            }

        }

        /// <summary>
        /// Same total reset as the department tab, applied to the seller browse.
        /// </summary>
        private void browseV_EventAvantGesliste(object sender, EventArgs e)
        {
            if (browseV.donneeTotal != null)
            {
                browseV.donneeTotal.data[bHeaderV6.Index].donnee = new object[] { 0m, "" };
                browseV.donneeTotal.data[bHeaderV7.Index].donnee = (int)(0);
                browseV.donneeTotal.data[bHeaderV9.Index].donnee = 0m;
                browseV.donneeTotal.data[bHeaderV10.Index].donnee = new object[] { 0m, "" };
            }
        }

        /// <summary>
        /// Same total reset as the department tab, applied to the brand browse.
        /// </summary>
        private void browseM_EventAvantGesliste(object sender, EventArgs e)
        {
            if (browseM.donneeTotal != null)
            {
                browseM.donneeTotal.data[bHeaderM6.Index].donnee = new object[] { 0m, "" };
                browseM.donneeTotal.data[bHeaderM7.Index].donnee = (int)(0);
                browseM.donneeTotal.data[bHeaderM9.Index].donnee = 0m;
                browseM.donneeTotal.data[bHeaderM10.Index].donnee = new object[] { 0m, "" };
            }
        }
        #endregion    
    }
}

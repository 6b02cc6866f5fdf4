namespace Ventes.Statistiques
{
    // The designer part of AnalyseRFS (missing from the first commit): the plainest layout that
    // builds the controls the screen's code uses. Each tab lists the sales of the selection by one
    // axis (department, family, sub-family, salesperson, brand); the columns, in order: the axis,
    // sales incl. VAT, its share, theoretical sales (d.pvt), its share (sqltheo), sales excl. VAT,
    // receipts, their share, average receipt, customers, their share, receipts per customer,
    // sales per customer. {0} in the SQL is the query of the sales selected (BlockDePassage).
    public partial class AnalyseRFS
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.vTabControl1 = new VegaControl.VTabControl();
            this.vFermer = new VegaControl.Templates.VButtonTemplate();
            this.blockDePassage1 = new BlockDePassage();
            this.vRayon = new VegaControl.VTabPage();
            this.browseR = new Browse.Browse();
            this.bHeaderR1 = new Browse.BrowseColumnHeader();
            this.bHeaderR2 = new Browse.BrowseColumnHeader();
            this.bHeaderR3 = new Browse.BrowseColumnHeader();
            this.bHeaderR4 = new Browse.BrowseColumnHeader();
            this.bHeaderR5 = new Browse.BrowseColumnHeader();
            this.bHeaderR6 = new Browse.BrowseColumnHeader();
            this.bHeaderR7 = new Browse.BrowseColumnHeader();
            this.bHeaderR8 = new Browse.BrowseColumnHeader();
            this.bHeaderR9 = new Browse.BrowseColumnHeader();
            this.bHeaderR10 = new Browse.BrowseColumnHeader();
            this.bCAHTR = new Browse.BrowseColumnHeader();
            this.bHr2b = new Browse.BrowseColumnHeader();
            this.bHr3b = new Browse.BrowseColumnHeader();
            this.vFamille = new VegaControl.VTabPage();
            this.browseF = new Browse.Browse();
            this.bHeaderF1 = new Browse.BrowseColumnHeader();
            this.bHeaderF2 = new Browse.BrowseColumnHeader();
            this.bHeaderF3 = new Browse.BrowseColumnHeader();
            this.bHeaderF4 = new Browse.BrowseColumnHeader();
            this.bHeaderF5 = new Browse.BrowseColumnHeader();
            this.bHeaderF6 = new Browse.BrowseColumnHeader();
            this.bHeaderF7 = new Browse.BrowseColumnHeader();
            this.bHeaderF8 = new Browse.BrowseColumnHeader();
            this.bHeaderF9 = new Browse.BrowseColumnHeader();
            this.bHeaderF10 = new Browse.BrowseColumnHeader();
            this.bCAHTF = new Browse.BrowseColumnHeader();
            this.bHf2b = new Browse.BrowseColumnHeader();
            this.bHf3b = new Browse.BrowseColumnHeader();
            this.vSousfamille = new VegaControl.VTabPage();
            this.browseSF = new Browse.Browse();
            this.bHeaderSF1 = new Browse.BrowseColumnHeader();
            this.bHeaderSF2 = new Browse.BrowseColumnHeader();
            this.bHeaderSF3 = new Browse.BrowseColumnHeader();
            this.bHeaderSF4 = new Browse.BrowseColumnHeader();
            this.bHeaderSF5 = new Browse.BrowseColumnHeader();
            this.bHeaderSF6 = new Browse.BrowseColumnHeader();
            this.bHeaderSF7 = new Browse.BrowseColumnHeader();
            this.bHeaderSF8 = new Browse.BrowseColumnHeader();
            this.bHeaderSF9 = new Browse.BrowseColumnHeader();
            this.bHeaderSF10 = new Browse.BrowseColumnHeader();
            this.bCAHTSF = new Browse.BrowseColumnHeader();
            this.bHsf2b = new Browse.BrowseColumnHeader();
            this.bHsf3b = new Browse.BrowseColumnHeader();
            this.vVendeur = new VegaControl.VTabPage();
            this.browseV = new Browse.Browse();
            this.bHeaderV1 = new Browse.BrowseColumnHeader();
            this.bHeaderV2 = new Browse.BrowseColumnHeader();
            this.bHeaderV3 = new Browse.BrowseColumnHeader();
            this.bHeaderV4 = new Browse.BrowseColumnHeader();
            this.bHeaderV5 = new Browse.BrowseColumnHeader();
            this.bHeaderV6 = new Browse.BrowseColumnHeader();
            this.bHeaderV7 = new Browse.BrowseColumnHeader();
            this.bHeaderV8 = new Browse.BrowseColumnHeader();
            this.bHeaderV9 = new Browse.BrowseColumnHeader();
            this.bHeaderV10 = new Browse.BrowseColumnHeader();
            this.bCAHTV = new Browse.BrowseColumnHeader();
            this.bHv2b = new Browse.BrowseColumnHeader();
            this.bHv3b = new Browse.BrowseColumnHeader();
            this.vMarque = new VegaControl.VTabPage();
            this.browseM = new Browse.Browse();
            this.bHeaderM1 = new Browse.BrowseColumnHeader();
            this.bHeaderM2 = new Browse.BrowseColumnHeader();
            this.bHeaderM3 = new Browse.BrowseColumnHeader();
            this.bHeaderM4 = new Browse.BrowseColumnHeader();
            this.bHeaderM5 = new Browse.BrowseColumnHeader();
            this.bHeaderM6 = new Browse.BrowseColumnHeader();
            this.bHeaderM7 = new Browse.BrowseColumnHeader();
            this.bHeaderM8 = new Browse.BrowseColumnHeader();
            this.bHeaderM9 = new Browse.BrowseColumnHeader();
            this.bHeaderM10 = new Browse.BrowseColumnHeader();
            this.bCAHTM = new Browse.BrowseColumnHeader();
            this.bHm2b = new Browse.BrowseColumnHeader();
            this.bHm3b = new Browse.BrowseColumnHeader();
            this.vTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vRayon
            // 
            this.vRayon.Controls.Add(this.browseR);
            this.vRayon.Name = "vRayon";
            this.vRayon.Text = "Rayons";
            // 
            // browseR
            // 
            this.browseR.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bHeaderR1,
            this.bHeaderR2,
            this.bHeaderR3,
            this.bHr2b,
            this.bHr3b,
            this.bCAHTR,
            this.bHeaderR4,
            this.bHeaderR5,
            this.bHeaderR6,
            this.bHeaderR7,
            this.bHeaderR8,
            this.bHeaderR9,
            this.bHeaderR10});
            this.browseR.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browseR.Name = "browseR";
            this.browseR.SqlAddTable = "detvte AS d JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) JOIN entvte AS e ON(e.no_entvte = l.no_entvte) LEFT JOIN critmod AS cm ON(cm.no_critmod = d.no_critmod) LEFT JOIN modele AS mo ON(mo.no_modele = cm.no_modele) LEFT JOIN classification AS sf ON(sf.no_classification = COALESCE(d.no_classification, mo.no_classification)) LEFT JOIN classification AS f ON(f.no_classification = sf.no_classificationlien) LEFT JOIN classification AS r ON(r.no_classification = f.no_classificationlien) LEFT JOIN vendeur AS v ON(v.no_vendeur = d.no_vendeur) LEFT JOIN marque AS m ON(m.no_marque = mo.no_marque)";
            this.browseR.SqlAddWhere = "l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1";
            this.browseR.SqlAddColSelect = "(SELECT COUNT(DISTINCT l.no_carte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1)";
            this.browseR.SqlGroupBy = "code_rfs, rfs_libelle";
            this.browseR.EventAvantGesliste += new System.EventHandler(this.browseR_EventAvantGesliste);
            this.browseR.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.browseR_SelectedIndexChanged);
            this.bHeaderR1.Text = "Rayon";
            this.bHeaderR1.Width = 180;
            this.bHeaderR2.Text = "CA TTC";
            this.bHeaderR2.ChampSQL = "SUM(d.pvtttc), MIN(e.no_magasin)";
            this.bHeaderR2.Width = 90;
            this.bHeaderR2.AutoTotal = true;
            this.bHeaderR3.Text = "% CA";
            this.bHeaderR3.ChampSQL = "SDIV(SUM(d.pvtttc), (SELECT SUM(d.pvtttc) FROM detvte AS d LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderR3.Width = 60;
            this.bHeaderR3.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderR3.AutoTotal = true;
            this.bHr2b.Text = "CA théorique";
            this.bHr2b.ChampSQL = "SUM(d.pvt), MIN(e.no_magasin)";
            this.bHr2b.Width = 90;
            this.bHr2b.AutoTotal = true;
            this.bHr3b.Text = "% CA théorique";
            this.bHr3b.Width = 60;
            this.bHr3b.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHr3b.AutoTotal = true;
            this.bCAHTR.Text = "CA HT";
            this.bCAHTR.ChampSQL = "SUM(d.pvtht), MIN(e.no_magasin)";
            this.bCAHTR.Width = 90;
            this.bCAHTR.AutoTotal = true;
            this.bHeaderR4.Text = "Nb tickets";
            this.bHeaderR4.ChampSQL = "COUNT(DISTINCT l.no_ligvte)";
            this.bHeaderR4.Width = 70;
            this.bHeaderR4.AutoTotal = true;
            this.bHeaderR5.Text = "% tickets";
            this.bHeaderR5.ChampSQL = "SDIV(COUNT(DISTINCT l.no_ligvte), (SELECT COUNT(DISTINCT l.no_ligvte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderR5.Width = 60;
            this.bHeaderR5.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderR6.Text = "Panier moyen";
            this.bHeaderR6.ChampSQL = "SDIV(SUM(d.pvtttc), COUNT(DISTINCT l.no_ligvte)), MIN(e.no_magasin)";
            this.bHeaderR6.Width = 90;
            this.bHeaderR7.Text = "Nb clients";
            this.bHeaderR7.ChampSQL = "COUNT(DISTINCT l.no_carte)";
            this.bHeaderR7.Width = 70;
            this.bHeaderR8.Text = "% clients";
            this.bHeaderR8.ChampSQL = "SDIV(COUNT(DISTINCT l.no_carte), (SELECT COUNT(DISTINCT l.no_carte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderR8.Width = 60;
            this.bHeaderR8.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderR9.Text = "Tickets / client";
            this.bHeaderR9.ChampSQL = "SDIV(COUNT(DISTINCT l.no_ligvte), COUNT(DISTINCT l.no_carte))";
            this.bHeaderR9.Width = 70;
            this.bHeaderR9.FormatChamp = RepCommon.ColumnCasing.Decimal;
            this.bHeaderR10.Text = "CA / client";
            this.bHeaderR10.ChampSQL = "SDIV(SUM(d.pvtttc), COUNT(DISTINCT l.no_carte)), MIN(e.no_magasin)";
            this.bHeaderR10.Width = 90;
            // 
            // vFamille
            // 
            this.vFamille.Controls.Add(this.browseF);
            this.vFamille.Name = "vFamille";
            this.vFamille.Text = "Familles";
            // 
            // browseF
            // 
            this.browseF.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bHeaderF1,
            this.bHeaderF2,
            this.bHeaderF3,
            this.bHf2b,
            this.bHf3b,
            this.bCAHTF,
            this.bHeaderF4,
            this.bHeaderF5,
            this.bHeaderF6,
            this.bHeaderF7,
            this.bHeaderF8,
            this.bHeaderF9,
            this.bHeaderF10});
            this.browseF.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browseF.Name = "browseF";
            this.browseF.SqlAddTable = "detvte AS d JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) JOIN entvte AS e ON(e.no_entvte = l.no_entvte) LEFT JOIN critmod AS cm ON(cm.no_critmod = d.no_critmod) LEFT JOIN modele AS mo ON(mo.no_modele = cm.no_modele) LEFT JOIN classification AS sf ON(sf.no_classification = COALESCE(d.no_classification, mo.no_classification)) LEFT JOIN classification AS f ON(f.no_classification = sf.no_classificationlien) LEFT JOIN classification AS r ON(r.no_classification = f.no_classificationlien) LEFT JOIN vendeur AS v ON(v.no_vendeur = d.no_vendeur) LEFT JOIN marque AS m ON(m.no_marque = mo.no_marque)";
            this.browseF.SqlAddWhere = "l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1";
            this.browseF.SqlAddColSelect = "(SELECT COUNT(DISTINCT l.no_carte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1)";
            this.browseF.SqlGroupBy = "code_rfs, rfs_libelle";
            this.browseF.EventAvantGesliste += new System.EventHandler(this.browseF_EventAvantGesliste);
            this.browseF.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.browseF_SelectedIndexChanged);
            this.bHeaderF1.Text = "Famille";
            this.bHeaderF1.Width = 180;
            this.bHeaderF2.Text = "CA TTC";
            this.bHeaderF2.ChampSQL = "SUM(d.pvtttc), MIN(e.no_magasin)";
            this.bHeaderF2.Width = 90;
            this.bHeaderF2.AutoTotal = true;
            this.bHeaderF3.Text = "% CA";
            this.bHeaderF3.ChampSQL = "SDIV(SUM(d.pvtttc), (SELECT SUM(d.pvtttc) FROM detvte AS d LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderF3.Width = 60;
            this.bHeaderF3.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderF3.AutoTotal = true;
            this.bHf2b.Text = "CA théorique";
            this.bHf2b.ChampSQL = "SUM(d.pvt), MIN(e.no_magasin)";
            this.bHf2b.Width = 90;
            this.bHf2b.AutoTotal = true;
            this.bHf3b.Text = "% CA théorique";
            this.bHf3b.Width = 60;
            this.bHf3b.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHf3b.AutoTotal = true;
            this.bCAHTF.Text = "CA HT";
            this.bCAHTF.ChampSQL = "SUM(d.pvtht), MIN(e.no_magasin)";
            this.bCAHTF.Width = 90;
            this.bCAHTF.AutoTotal = true;
            this.bHeaderF4.Text = "Nb tickets";
            this.bHeaderF4.ChampSQL = "COUNT(DISTINCT l.no_ligvte)";
            this.bHeaderF4.Width = 70;
            this.bHeaderF4.AutoTotal = true;
            this.bHeaderF5.Text = "% tickets";
            this.bHeaderF5.ChampSQL = "SDIV(COUNT(DISTINCT l.no_ligvte), (SELECT COUNT(DISTINCT l.no_ligvte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderF5.Width = 60;
            this.bHeaderF5.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderF6.Text = "Panier moyen";
            this.bHeaderF6.ChampSQL = "SDIV(SUM(d.pvtttc), COUNT(DISTINCT l.no_ligvte)), MIN(e.no_magasin)";
            this.bHeaderF6.Width = 90;
            this.bHeaderF7.Text = "Nb clients";
            this.bHeaderF7.ChampSQL = "COUNT(DISTINCT l.no_carte)";
            this.bHeaderF7.Width = 70;
            this.bHeaderF8.Text = "% clients";
            this.bHeaderF8.ChampSQL = "SDIV(COUNT(DISTINCT l.no_carte), (SELECT COUNT(DISTINCT l.no_carte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderF8.Width = 60;
            this.bHeaderF8.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderF9.Text = "Tickets / client";
            this.bHeaderF9.ChampSQL = "SDIV(COUNT(DISTINCT l.no_ligvte), COUNT(DISTINCT l.no_carte))";
            this.bHeaderF9.Width = 70;
            this.bHeaderF9.FormatChamp = RepCommon.ColumnCasing.Decimal;
            this.bHeaderF10.Text = "CA / client";
            this.bHeaderF10.ChampSQL = "SDIV(SUM(d.pvtttc), COUNT(DISTINCT l.no_carte)), MIN(e.no_magasin)";
            this.bHeaderF10.Width = 90;
            // 
            // vSousfamille
            // 
            this.vSousfamille.Controls.Add(this.browseSF);
            this.vSousfamille.Name = "vSousfamille";
            this.vSousfamille.Text = "Sous-familles";
            // 
            // browseSF
            // 
            this.browseSF.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bHeaderSF1,
            this.bHeaderSF2,
            this.bHeaderSF3,
            this.bHsf2b,
            this.bHsf3b,
            this.bCAHTSF,
            this.bHeaderSF4,
            this.bHeaderSF5,
            this.bHeaderSF6,
            this.bHeaderSF7,
            this.bHeaderSF8,
            this.bHeaderSF9,
            this.bHeaderSF10});
            this.browseSF.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browseSF.Name = "browseSF";
            this.browseSF.SqlAddTable = "detvte AS d JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) JOIN entvte AS e ON(e.no_entvte = l.no_entvte) LEFT JOIN critmod AS cm ON(cm.no_critmod = d.no_critmod) LEFT JOIN modele AS mo ON(mo.no_modele = cm.no_modele) LEFT JOIN classification AS sf ON(sf.no_classification = COALESCE(d.no_classification, mo.no_classification)) LEFT JOIN classification AS f ON(f.no_classification = sf.no_classificationlien) LEFT JOIN classification AS r ON(r.no_classification = f.no_classificationlien) LEFT JOIN vendeur AS v ON(v.no_vendeur = d.no_vendeur) LEFT JOIN marque AS m ON(m.no_marque = mo.no_marque)";
            this.browseSF.SqlAddWhere = "l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1";
            this.browseSF.SqlAddColSelect = "(SELECT COUNT(DISTINCT l.no_carte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1)";
            this.browseSF.SqlGroupBy = "code_rfs, rfs_libelle";
            this.browseSF.EventAvantGesliste += new System.EventHandler(this.browseSF_EventAvantGesliste);
            this.browseSF.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.browseSF_SelectedIndexChanged);
            this.bHeaderSF1.Text = "Sous-famille";
            this.bHeaderSF1.ChampSQL = "sf.t_coderef AS code_rfs, sf.libelle AS rfs_libelle";
            this.bHeaderSF1.Width = 180;
            this.bHeaderSF2.Text = "CA TTC";
            this.bHeaderSF2.ChampSQL = "SUM(d.pvtttc), MIN(e.no_magasin)";
            this.bHeaderSF2.Width = 90;
            this.bHeaderSF2.AutoTotal = true;
            this.bHeaderSF3.Text = "% CA";
            this.bHeaderSF3.ChampSQL = "SDIV(SUM(d.pvtttc), (SELECT SUM(d.pvtttc) FROM detvte AS d LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderSF3.Width = 60;
            this.bHeaderSF3.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderSF3.AutoTotal = true;
            this.bHsf2b.Text = "CA théorique";
            this.bHsf2b.ChampSQL = "SUM(d.pvt), MIN(e.no_magasin)";
            this.bHsf2b.Width = 90;
            this.bHsf2b.AutoTotal = true;
            this.bHsf3b.Text = "% CA théorique";
            this.bHsf3b.Width = 60;
            this.bHsf3b.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHsf3b.AutoTotal = true;
            this.bCAHTSF.Text = "CA HT";
            this.bCAHTSF.ChampSQL = "SUM(d.pvtht), MIN(e.no_magasin)";
            this.bCAHTSF.Width = 90;
            this.bCAHTSF.AutoTotal = true;
            this.bHeaderSF4.Text = "Nb tickets";
            this.bHeaderSF4.ChampSQL = "COUNT(DISTINCT l.no_ligvte)";
            this.bHeaderSF4.Width = 70;
            this.bHeaderSF4.AutoTotal = true;
            this.bHeaderSF5.Text = "% tickets";
            this.bHeaderSF5.ChampSQL = "SDIV(COUNT(DISTINCT l.no_ligvte), (SELECT COUNT(DISTINCT l.no_ligvte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderSF5.Width = 60;
            this.bHeaderSF5.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderSF6.Text = "Panier moyen";
            this.bHeaderSF6.ChampSQL = "SDIV(SUM(d.pvtttc), COUNT(DISTINCT l.no_ligvte)), MIN(e.no_magasin)";
            this.bHeaderSF6.Width = 90;
            this.bHeaderSF7.Text = "Nb clients";
            this.bHeaderSF7.ChampSQL = "COUNT(DISTINCT l.no_carte)";
            this.bHeaderSF7.Width = 70;
            this.bHeaderSF8.Text = "% clients";
            this.bHeaderSF8.ChampSQL = "SDIV(COUNT(DISTINCT l.no_carte), (SELECT COUNT(DISTINCT l.no_carte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderSF8.Width = 60;
            this.bHeaderSF8.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderSF9.Text = "Tickets / client";
            this.bHeaderSF9.ChampSQL = "SDIV(COUNT(DISTINCT l.no_ligvte), COUNT(DISTINCT l.no_carte))";
            this.bHeaderSF9.Width = 70;
            this.bHeaderSF9.FormatChamp = RepCommon.ColumnCasing.Decimal;
            this.bHeaderSF10.Text = "CA / client";
            this.bHeaderSF10.ChampSQL = "SDIV(SUM(d.pvtttc), COUNT(DISTINCT l.no_carte)), MIN(e.no_magasin)";
            this.bHeaderSF10.Width = 90;
            // 
            // vVendeur
            // 
            this.vVendeur.Controls.Add(this.browseV);
            this.vVendeur.Name = "vVendeur";
            this.vVendeur.Text = "Vendeurs";
            // 
            // browseV
            // 
            this.browseV.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bHeaderV1,
            this.bHeaderV2,
            this.bHeaderV3,
            this.bHv2b,
            this.bHv3b,
            this.bCAHTV,
            this.bHeaderV4,
            this.bHeaderV5,
            this.bHeaderV6,
            this.bHeaderV7,
            this.bHeaderV8,
            this.bHeaderV9,
            this.bHeaderV10});
            this.browseV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browseV.Name = "browseV";
            this.browseV.SqlAddTable = "detvte AS d JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) JOIN entvte AS e ON(e.no_entvte = l.no_entvte) LEFT JOIN critmod AS cm ON(cm.no_critmod = d.no_critmod) LEFT JOIN modele AS mo ON(mo.no_modele = cm.no_modele) LEFT JOIN classification AS sf ON(sf.no_classification = COALESCE(d.no_classification, mo.no_classification)) LEFT JOIN classification AS f ON(f.no_classification = sf.no_classificationlien) LEFT JOIN classification AS r ON(r.no_classification = f.no_classificationlien) LEFT JOIN vendeur AS v ON(v.no_vendeur = d.no_vendeur) LEFT JOIN marque AS m ON(m.no_marque = mo.no_marque)";
            this.browseV.SqlAddWhere = "l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1";
            this.browseV.SqlAddColSelect = "(SELECT COUNT(DISTINCT l.no_carte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1)";
            this.browseV.SqlGroupBy = "v.code_vendeur, v.nom, v.prenom";
            this.browseV.EventAvantGesliste += new System.EventHandler(this.browseV_EventAvantGesliste);
            this.browseV.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.browseV_SelectedIndexChanged);
            this.bHeaderV1.Text = "Vendeur";
            this.bHeaderV1.ChampSQL = "v.code_vendeur, v.nom, v.prenom";
            this.bHeaderV1.Width = 180;
            this.bHeaderV2.Text = "CA TTC";
            this.bHeaderV2.ChampSQL = "SUM(d.pvtttc), MIN(e.no_magasin)";
            this.bHeaderV2.Width = 90;
            this.bHeaderV2.AutoTotal = true;
            this.bHeaderV3.Text = "% CA";
            this.bHeaderV3.ChampSQL = "SDIV(SUM(d.pvtttc), (SELECT SUM(d.pvtttc) FROM detvte AS d LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderV3.Width = 60;
            this.bHeaderV3.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderV3.AutoTotal = true;
            this.bHv2b.Text = "CA théorique";
            this.bHv2b.ChampSQL = "SUM(d.pvt), MIN(e.no_magasin)";
            this.bHv2b.Width = 90;
            this.bHv2b.AutoTotal = true;
            this.bHv3b.Text = "% CA théorique";
            this.bHv3b.Width = 60;
            this.bHv3b.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHv3b.AutoTotal = true;
            this.bCAHTV.Text = "CA HT";
            this.bCAHTV.ChampSQL = "SUM(d.pvtht), MIN(e.no_magasin)";
            this.bCAHTV.Width = 90;
            this.bCAHTV.AutoTotal = true;
            this.bHeaderV4.Text = "Nb tickets";
            this.bHeaderV4.ChampSQL = "COUNT(DISTINCT l.no_ligvte)";
            this.bHeaderV4.Width = 70;
            this.bHeaderV4.AutoTotal = true;
            this.bHeaderV5.Text = "% tickets";
            this.bHeaderV5.ChampSQL = "SDIV(COUNT(DISTINCT l.no_ligvte), (SELECT COUNT(DISTINCT l.no_ligvte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderV5.Width = 60;
            this.bHeaderV5.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderV6.Text = "Panier moyen";
            this.bHeaderV6.ChampSQL = "SDIV(SUM(d.pvtttc), COUNT(DISTINCT l.no_ligvte)), MIN(e.no_magasin)";
            this.bHeaderV6.Width = 90;
            this.bHeaderV7.Text = "Nb clients";
            this.bHeaderV7.ChampSQL = "COUNT(DISTINCT l.no_carte)";
            this.bHeaderV7.Width = 70;
            this.bHeaderV8.Text = "% clients";
            this.bHeaderV8.ChampSQL = "SDIV(COUNT(DISTINCT l.no_carte), (SELECT COUNT(DISTINCT l.no_carte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderV8.Width = 60;
            this.bHeaderV8.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderV9.Text = "Tickets / client";
            this.bHeaderV9.ChampSQL = "SDIV(COUNT(DISTINCT l.no_ligvte), COUNT(DISTINCT l.no_carte))";
            this.bHeaderV9.Width = 70;
            this.bHeaderV9.FormatChamp = RepCommon.ColumnCasing.Decimal;
            this.bHeaderV10.Text = "CA / client";
            this.bHeaderV10.ChampSQL = "SDIV(SUM(d.pvtttc), COUNT(DISTINCT l.no_carte)), MIN(e.no_magasin)";
            this.bHeaderV10.Width = 90;
            // 
            // vMarque
            // 
            this.vMarque.Controls.Add(this.browseM);
            this.vMarque.Name = "vMarque";
            this.vMarque.Text = "Marques";
            // 
            // browseM
            // 
            this.browseM.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bHeaderM1,
            this.bHeaderM2,
            this.bHeaderM3,
            this.bHm2b,
            this.bHm3b,
            this.bCAHTM,
            this.bHeaderM4,
            this.bHeaderM5,
            this.bHeaderM6,
            this.bHeaderM7,
            this.bHeaderM8,
            this.bHeaderM9,
            this.bHeaderM10});
            this.browseM.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browseM.Name = "browseM";
            this.browseM.SqlAddTable = "detvte AS d JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) JOIN entvte AS e ON(e.no_entvte = l.no_entvte) LEFT JOIN critmod AS cm ON(cm.no_critmod = d.no_critmod) LEFT JOIN modele AS mo ON(mo.no_modele = cm.no_modele) LEFT JOIN classification AS sf ON(sf.no_classification = COALESCE(d.no_classification, mo.no_classification)) LEFT JOIN classification AS f ON(f.no_classification = sf.no_classificationlien) LEFT JOIN classification AS r ON(r.no_classification = f.no_classificationlien) LEFT JOIN vendeur AS v ON(v.no_vendeur = d.no_vendeur) LEFT JOIN marque AS m ON(m.no_marque = mo.no_marque)";
            this.browseM.SqlAddWhere = "l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1";
            this.browseM.SqlAddColSelect = "(SELECT COUNT(DISTINCT l.no_carte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1)";
            this.browseM.SqlGroupBy = "m.libelle";
            this.browseM.EventAvantGesliste += new System.EventHandler(this.browseM_EventAvantGesliste);
            this.browseM.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.browseM_SelectedIndexChanged);
            this.bHeaderM1.Text = "Marque";
            this.bHeaderM1.ChampSQL = "m.libelle";
            this.bHeaderM1.Width = 180;
            this.bHeaderM2.Text = "CA TTC";
            this.bHeaderM2.ChampSQL = "SUM(d.pvtttc), MIN(e.no_magasin)";
            this.bHeaderM2.Width = 90;
            this.bHeaderM2.AutoTotal = true;
            this.bHeaderM3.Text = "% CA";
            this.bHeaderM3.ChampSQL = "SDIV(SUM(d.pvtttc), (SELECT SUM(d.pvtttc) FROM detvte AS d LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderM3.Width = 60;
            this.bHeaderM3.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderM3.AutoTotal = true;
            this.bHm2b.Text = "CA théorique";
            this.bHm2b.ChampSQL = "SUM(d.pvt), MIN(e.no_magasin)";
            this.bHm2b.Width = 90;
            this.bHm2b.AutoTotal = true;
            this.bHm3b.Text = "% CA théorique";
            this.bHm3b.Width = 60;
            this.bHm3b.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHm3b.AutoTotal = true;
            this.bCAHTM.Text = "CA HT";
            this.bCAHTM.ChampSQL = "SUM(d.pvtht), MIN(e.no_magasin)";
            this.bCAHTM.Width = 90;
            this.bCAHTM.AutoTotal = true;
            this.bHeaderM4.Text = "Nb tickets";
            this.bHeaderM4.ChampSQL = "COUNT(DISTINCT l.no_ligvte)";
            this.bHeaderM4.Width = 70;
            this.bHeaderM4.AutoTotal = true;
            this.bHeaderM5.Text = "% tickets";
            this.bHeaderM5.ChampSQL = "SDIV(COUNT(DISTINCT l.no_ligvte), (SELECT COUNT(DISTINCT l.no_ligvte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderM5.Width = 60;
            this.bHeaderM5.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderM6.Text = "Panier moyen";
            this.bHeaderM6.ChampSQL = "SDIV(SUM(d.pvtttc), COUNT(DISTINCT l.no_ligvte)), MIN(e.no_magasin)";
            this.bHeaderM6.Width = 90;
            this.bHeaderM7.Text = "Nb clients";
            this.bHeaderM7.ChampSQL = "COUNT(DISTINCT l.no_carte)";
            this.bHeaderM7.Width = 70;
            this.bHeaderM8.Text = "% clients";
            this.bHeaderM8.ChampSQL = "SDIV(COUNT(DISTINCT l.no_carte), (SELECT COUNT(DISTINCT l.no_carte) FROM ligvte AS l WHERE l.no_entvte IN({0}) and l.annulation = false and l.no_ligvteann is null and l.flag & 3 = 0 and l.typevente & 1 <> 1))";
            this.bHeaderM8.Width = 60;
            this.bHeaderM8.FormatChamp = RepCommon.ColumnCasing.Percent;
            this.bHeaderM9.Text = "Tickets / client";
            this.bHeaderM9.ChampSQL = "SDIV(COUNT(DISTINCT l.no_ligvte), COUNT(DISTINCT l.no_carte))";
            this.bHeaderM9.Width = 70;
            this.bHeaderM9.FormatChamp = RepCommon.ColumnCasing.Decimal;
            this.bHeaderM10.Text = "CA / client";
            this.bHeaderM10.ChampSQL = "SDIV(SUM(d.pvtttc), COUNT(DISTINCT l.no_carte)), MIN(e.no_magasin)";
            this.bHeaderM10.Width = 90;
            // 
            // vTabControl1
            // 
            this.vTabControl1.Controls.Add(this.vRayon);
            this.vTabControl1.Controls.Add(this.vFamille);
            this.vTabControl1.Controls.Add(this.vSousfamille);
            this.vTabControl1.Controls.Add(this.vVendeur);
            this.vTabControl1.Controls.Add(this.vMarque);
            this.vTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vTabControl1.Name = "vTabControl1";
            this.vTabControl1.SelectedIndex = 0;
            this.vTabControl1.SelectedIndexChanged += new System.EventHandler(this.vTabControl1_SelectedIndexChanged);
            // 
            // blockDePassage1
            // 
            this.blockDePassage1.Dock = System.Windows.Forms.DockStyle.Top;
            this.blockDePassage1.Name = "blockDePassage1";
            this.blockDePassage1.EvActionCommande += new System.EventHandler<CommandeEventArgs>(this.blockDePassage1_EvActionCommande);
            // 
            // vFermer
            // 
            this.vFermer.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.Fermer;
            this.vFermer.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.vFermer.Name = "vFermer";
            this.vFermer.Click += new System.EventHandler(this.vFermer_Click);
            // 
            // AnalyseRFS
            // 
            this.ClientSize = new System.Drawing.Size(1000, 560);
            this.Controls.Add(this.vTabControl1);
            this.Controls.Add(this.blockDePassage1);
            this.Controls.Add(this.vFermer);
            this.Name = "AnalyseRFS";
            this.Text = "Analyse des ventes";
            this.Load += new System.EventHandler(this.AnalyseRFS_Load);
            this.vTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

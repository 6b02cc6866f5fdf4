/*
 * Dialog for reading, proposing and saving a replenishment code for each model in the prioreappro
 * table. The constructor loads the codes of non-quarantined stores, and each model selection
 * starts a Traitment that reads the saved code and runs CalculPrioReapro for a proposal. The
 * result fills the labels, the text box and a per-store grid taken from the calculator's
 * InfosCritmod. The save buttons check the typed code against the store list, then send
 * InstInsToUpdate instructions to the replicator; any answer other than 250 raises RepException.
 * _IsLoad blocks recalculation until the first model-selection or checkbox event has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Browse;
using LoadResources;
using Listes;
using AvForm;
using VegaControl;
using VegaControl.Templates;
using RepGestionBase.Replication;
using TemplateObjet;
using DesignProgress;
using Parametre;
using RepCommon;
using RepGestionSQL;
using LienSGBDM;
using RepGestionBase;
using SelectionUniversel;
using norteRo.StockMini;
using TemplateObjet.API;
#pragma warning disable CS1591

namespace StockIdeal.TransfertsAuto
{
	public class SaisiePrioReapro : AvForm.VForm
	{
		/// <summary>
		/// Starts true. While it stays true, the parameterless SelectionModele returns at once, so
		/// dates set before any model is chosen start no calculation. The first model-selection or
		/// checkbox event clears it.
		/// </summary>
		private bool _IsLoad = true;
		/// <summary>
		/// Calculator shared by single-model selection, the info grid (through InfosCritmod) and
		/// the date handlers, which clear its brand statistics.
		/// </summary>
		private CalculPrioReapro _CalcReappro = new CalculPrioReapro();
		/// <summary>
		/// Filled once in the constructor. CheckCodeReappro accepts only dot-separated segments
		/// found in this list.
		/// </summary>
		private List<string> _Codes_Magasins;
		/// <summary>
		/// Code saved in prioreappro for the selected model. The save buttons compare the typed
		/// code with it and skip the write when they are equal.
		/// </summary>
		private string _CodeActuel = "";
		/// <summary>
		/// First value from the last calculation's result, shown in vLabelP and recalled by
		/// vButton2.
		/// </summary>
		private string _CodeProposition = "";
		/// <summary>
		/// Calculation started by the latest selection. It is kept so the next selection can cancel
		/// it before starting its own.
		/// </summary>
		private DesignProgress.Traitment _CurrentCalculReaproTraitment = null;

		private System.ComponentModel.IContainer components = null;
		private Browse.BrowseColumnHeader browseColumnHeaderModele;
		private Browse.BrowseColumnHeader browseColumnHeaderN1;
		private Browse.BrowseColumnHeader browseColumnHeaderN2;
		private Browse.BrowseColumnHeader browseColumnHeaderN3;
		private Browse.BrowseColumnHeader browseColumnHeaderN4;
		private VegaControl.VGroupBox vGroupBoxDecli;
		private VegaControl.VGroupBox vGroupBoxInfo;
		private Listes.ListeAvecBouton browseInfos;
		private SelectionUniversel.AvListeRecherCriteres avListeRecherCritmod1;
		private Browse.BrowseColumnHeader browseColumnHeaderNoCritMod;
		private Browse.BrowseColumnHeader browseColumnHeaderLastCodeReapro;
		private Browse.BrowseColumnHeader browseColumnHeaderCodeAuto;
		private Browse.BrowseColumnHeader browseColumnHeaderCodeChoisi;
		private Listes.BColumnHeader bColumnHeaderMag;
		private Listes.BColumnHeader bColumnHeaderIndVte;
		private Listes.BColumnHeader bColumnHeaderPA;
		private Listes.BColumnHeader bColumnHeaderPV;
		private Listes.BColumnHeader bColumnHeaderStock;
		private Listes.BColumnHeader bColumnHeaderVte;
		private Listes.BColumnHeader bColumnHeaderLivr;
		private Browse.BrowseColumnHeader browseColumnHeaderNo_Prioreappro;
		private VegaControl.VSplitContainer vSplitContainer1;
		private Listes.BColumnHeader bColumnHeaderCommandes;
		private Listes.BColumnHeader bColumnHeaderPourcentVteMarque;
		private VegaControl.Templates.VButtonTemplate vButtonTemplateOK;
		private VegaControl.Templates.VButtonTemplate vButtonTemplateCancel;
		private VegaControl.VLabel vLabel1;
		private AvForm.AvDate avDateVentes;
		private VegaControl.VLabel vLabel2;
		private AvForm.AvDate avDateMvt;
		private VegaControl.VButton vButtonApplyNext;
		private VegaControl.VButton vButtonApply;
		private VegaControl.VSplitContainer vSplitContainer2;
		private VegaControl.VButton vButtonApplySelectedToAll;
		private VegaControl.VButton vButtonCalcForAll;
		private VegaControl.VButton vModif;
		private VegaControl.VCheckBox vCheckSM;
		private VegaControl.VTextBox vTextBoxCode;
		private VegaControl.VLabel vLabel5;
		private VegaControl.VLabel vLabelP1;
		private VegaControl.VLabel vLabelA1;
		private VegaControl.VButton vButton2;
		private VegaControl.VLabel vLabelP;
		private VegaControl.VLabel vLabelA;

		public SaisiePrioReapro()
		{
			InitializeComponent();
			//
			this.browseInfos.ApresConstructionListe += this.browseInfos_ApresConstructionListe;
			//
			this._Codes_Magasins = new List<string>();
			Traitment tmpTraitment = new Traitment();

			// Only stores with quarantaine = 0 are loaded. The delegate reads every row and adds
			// the first column to _Codes_Magasins.
			SQLDirectReader tmpSQLDirectReader = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT code_magasin FROM magasin m WHERE quarantaine = 0");
			tmpSQLDirectReader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read()) {
					this._Codes_Magasins.Add(SqlDataResult.DataReader.GetString(0));
				}
			};
			tmpSQLDirectReader.Execute(tmpTraitment);
			//
			this.avDateMvt.Date = DateTime.Now.AddMonths(-1).Date;
			this.avDateVentes.Date = DateTime.Now.AddMonths(-1).Date;
			return;
		}

		private void browseInfos_ApresConstructionListe(object sender, EventBrowseArgs e)
		{
			// Rebuilds the per-store grid once the list has finished building.
			this.browseReapro_SelectedIndexChanged(null, null);
		}

		private void browseModeles_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.SelectionModele();
			return;
		}

		/// <summary>
		/// Writes one code for one model as a single InstInsToUpdate on prioreappro keyed by
		/// no_critmod. It runs inside a Traitment procedure. A replicator answer other than 250
		/// throws, and the callers act on success only when Error is null.
		/// </summary>
		private void SaveCodesModele(Traitment Source, string No_Critmod, string Code)
		{
			Instructions instructions = new Instructions();
			//
			Fields tmpFields = new Fields();
			//
			tmpFields.Add(new Field("no_critmod", No_Critmod));
			//
			Field tmpFieldLibelle = new Field("code_reappro", Code);
			tmpFields.Add(tmpFieldLibelle);
			//
			InstInsToUpdate tmpInstruction = new InstInsToUpdate("prioreappro", tmpFields.ToArray());
			//
			instructions.Add(tmpInstruction);
			//
			Source.CancelCheck();
			//
			if (instructions.Count > 0) {
				RepClient.RepMessage tmpMessage = SGBDM.SendToReplicateur(Source, instructions);
				if ((int)tmpMessage.AnswerCode != 250)
					throw new RepGestionBase.RepException(tmpMessage);
			}
		}

		private void SelectionModele()
		{
			// Passes true, so this call does nothing while _IsLoad is still set.
			this.SelectionModele(true);
		}

		private void SelectionModele(bool isLoad)
		{
			// Only returns when both flags are true. Callers that pass false force the calculation
			// even during loading.
			if (_IsLoad & isLoad)
				return;
			// An empty Choix means no model is selected, so nothing is computed.
			if (this.avListeRecherCritmod1.Choix != "") {
				List<string> tmpListe = new List<string>();
				tmpListe.Add(this.avListeRecherCritmod1.Choix);
				bool tmpvchecksm = this.vCheckSM.Checked;
				if (tmpListe.Count > 0) {
					long tmpNoCritmod;
					// The choice must parse as a long before it is formatted into the SQL below. A
					// non-numeric choice returns silently and leaves the display unchanged.
					if (long.TryParse(this.avListeRecherCritmod1.Choix, out tmpNoCritmod) == false)
						return;
					Traitment tmpTraitmentSelectCode = new Traitment(LoadPack.Translate("Calcul des codes réapprovisionnement"));
					// Dates and the checkbox are read before the Traitment starts, so the delegate
					// works with the values from the moment of selection.
					DateTime tmpDateVte = this.avDateVentes.Date;
					DateTime tmpDateMvt = this.avDateMvt.Date;
					Dictionary<string, string> tmpCodesReapro = null;
					// The LEFT JOIN returns a row for the model even when prioreappro holds
					// nothing for it.
					string querie = string.Format("SELECT pr.code_reappro FROM critmod as c LEFT JOIN prioreappro pr ON (c.no_critmod=pr.no_critmod) WHERE c.no_critmod = {0}", tmpNoCritmod);
					string code = "";
					tmpTraitmentSelectCode.TraitmentProc += delegate(Traitment Source, ProgressStats Stats)
					{
						SQLDirectReader tmpSQLDirectReader = new SQLDirectReader(SGBDM.ListeConnexions,querie);
						tmpSQLDirectReader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							if (SqlDataResult.DataReader.Read())
							{
								code = SqlDataResult.DataReader.GetString(0);
							}
						};
						tmpSQLDirectReader.Execute(Source);
						// Runs after the saved code has been read, using the one-model list and
						// the captured period and checkbox.
						tmpCodesReapro = _CalcReappro.Calcul(SGBDM.ListeConnexions, Source, tmpListe, Parametre.CurrentUser.Params, tmpDateVte, tmpDateMvt, tmpvchecksm);
					};
					tmpTraitmentSelectCode.TraitmentComplete += delegate(Traitment Source, Exception Error, ref bool ExceptionHandled)
					{
						// When the calculation returned null, labels, text box and grid keep their
						// previous content.
						if (tmpCodesReapro != null) {
							// recuperer avec reader le code actuel sinon proposition
							this.vLabelA.Text = code;
							this._CodeActuel = code;
							// Only the first value enumerated is kept. The list passed to Calcul
							// holds a single model.
							foreach (string tmpCode in tmpCodesReapro.Values) {
								this._CodeProposition = tmpCode;
								break;
							}
							this.vLabelP.Text = this._CodeProposition;
							// The text box prefers the saved code and falls back to the proposal.
							// With a saved code of "" and a proposal of "3.1", the box shows
							// "3.1".
							if (code != "") {
								this.vTextBoxCode.Text = code;
							}
							else {
								this.vTextBoxCode.Text = this._CodeProposition;
							}
							this.browseReapro_SelectedIndexChanged(null, null);
							this.vTextBoxCode.Select();
						}
					};
					// Cancels the calculation from an earlier selection before this one becomes
					// current.
					if (this._CurrentCalculReaproTraitment != null) {
						this._CurrentCalculReaproTraitment.SystemCancel();
					}
					this._CurrentCalculReaproTraitment = tmpTraitmentSelectCode;
					tmpTraitmentSelectCode.BeginExecute(this);
				}
			}
		}

		public override void UpdateIU(UserConfort UserConfort)
		{
			base.UpdateIU(UserConfort);
			// Restores the checkbox from the user's comfort parameters, defaulting to true.
			// Changing it raises CheckedChanged, which saves it again and may recalculate.
			this.vCheckSM.Checked = (bool)Parametre.CurrentUser.ConfortParams.GetParam(base.NomDeSauveGarde, "vCheckSM", true);
		}

		private void avListeRecherModeles1_EvNewSelectModele(object sender, EventArgs e)
		{
			// The first event passes false, so the selection is computed even though _IsLoad is
			// set; the flag is cleared afterwards.
			this.SelectionModele(!this._IsLoad);
			this._IsLoad = false;
		}

		/// <summary>
		/// An empty or blank code is accepted. Otherwise the code must start and end with a digit
		/// and contain only digits and dots. For example, "3.1.7" passes when stores 3, 1 and 7 are
		/// listed, while "3.1.3" and ".3" fail. Each failure flags the text box and returns false.
		/// </summary>
		private bool CheckCodeReappro(string Valeur)
		{
			string tmpValeur = Valeur.Trim();
			bool tmpCheck = true;
			if (tmpValeur == "") {//code vide autorisé
				return true;
			}
			if (char.IsDigit(tmpValeur[0]) == false) {
				tmpCheck = false;
				new VCtrlHotSpot(this.vTextBoxCode, 150995034);
				return tmpCheck;
			}
			if (char.IsDigit(tmpValeur[tmpValeur.Length - 1]) == false) {
				tmpCheck = false;
				new VCtrlHotSpot(this.vTextBoxCode, 150995034);
				return tmpCheck;
			}
			foreach (char tmpCaractures in tmpValeur) {
				if (char.IsDigit(tmpCaractures) == false && tmpCaractures != '.') {
					tmpCheck = false;
					new VCtrlHotSpot(this.vTextBoxCode, 150995034);
					return tmpCheck;
				}
			}
			//code magasin
			Dictionary<string, bool> codes_utilises = new Dictionary<string, bool>();
			// Every dot-separated segment must be a listed store code and appear only once. The
			// comparison is exact, and callers lowercase the text before calling.
			string[] tableauCode = tmpValeur.Split('.');
			foreach (string tmpcode in tableauCode) {
				if (this._Codes_Magasins.Contains(tmpcode) == false) {
					tmpCheck = false;
					new VCtrlHotSpot(this.vTextBoxCode, 150995034);
					return tmpCheck;
				}
				if (codes_utilises.ContainsKey(tmpcode)) {
					tmpCheck = false;
					new VCtrlHotSpot(this.vTextBoxCode, 150995034);
					return tmpCheck;
				}
				else {
					codes_utilises.Add(tmpcode, true);
				}
			}

			return tmpCheck;
		}

		/// <summary>
		/// Fills nine columns per store in the same order as the column headers. PourcentMarque is
		/// divided by 100 because the last column uses Percent formatting, so 45 is shown from
		/// 0.45.
		/// </summary>
		private void browseReapro_SelectedIndexChanged(object sender, EventArgs e)
		{
			CalculPrioReapro tmpCalcReappro = this._CalcReappro;
			// Without a calculator there is nothing to show.
			if (tmpCalcReappro == null)
				return;
			//
			this.browseInfos.BeginUpdate();
			// EndUpdate sits in finally so the grid resumes drawing even if building a row throws.
			try {
				//
				this.browseInfos.Items.Clear();
				// Models missing from InfosCritmod leave the grid empty after the Clear.
				if (tmpCalcReappro.InfosCritmod.ContainsKey(this.avListeRecherCritmod1.Choix)) {
					foreach (KeyValuePair<string, InfoPerfMag> tmpMag in tmpCalcReappro.InfosCritmod[this.avListeRecherCritmod1.Choix]) {
						BListViewItem tmpItem = new BListViewItem();
						tmpItem.data = new BListViewModule[9];
						tmpItem.data[0].donnee = tmpMag.Key + " - " + tmpMag.Value.Magasin.Style();
						tmpItem.data[1].donnee = System.Math.Round(tmpMag.Value.IndVte, 4);
						// Prices are rounded to the user's decimal setting; the sales index always
						// uses 4 decimals.
						tmpItem.data[2].donnee = System.Math.Round(tmpMag.Value.PA, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal);
						tmpItem.data[3].donnee = System.Math.Round(tmpMag.Value.PV, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal);
						tmpItem.data[4].donnee = tmpMag.Value.Stock;
						tmpItem.data[5].donnee = tmpMag.Value.Ventes;
						tmpItem.data[6].donnee = tmpMag.Value.Livres;
						tmpItem.data[7].donnee = tmpMag.Value.Commandes;
						tmpItem.data[8].donnee = tmpMag.Value.PourcentMarque / 100;
						this.browseInfos.Items.Add(tmpItem);
					}
				}
			}
			finally
			{
				this.browseInfos.EndUpdate();
			}
			//
			this.browseInfos.OrderList();
			//
			return;
		}

		private void browseReapro_DoubleClick(object sender, EventArgs e)
		{
			// Opens a stock form positioned on the selected model.
			var modifStockForm = AvSaisie.Lieur.FormLierFiche.CreateFicheStock();
			modifStockForm.SelectModele(avListeRecherCritmod1.Choix);
			modifStockForm.Show();
		}

		/// <summary>
		/// Validates first. An unchanged code closes at once. A changed code is saved and the form
		/// closes only when the save reported no error, so a failed save keeps the dialog open.
		/// </summary>
		private void vButtonTemplateOK_Click(object sender, EventArgs e)
		{
			string no_critmod = this.avListeRecherCritmod1.Choix;
			// The code is lowercased and trimmed before validation, comparison and saving.
			string code = this.vTextBoxCode.Text.ToLower().Trim();
			if (CheckCodeReappro(code) == false) {
				return;
			}
			if (code != this._CodeActuel)
			{
				Traitment tmpTraitment = new Traitment();
				tmpTraitment.Title = LoadPack.Translate("Enregistrement des codes de réapprovisionnement pour ce modèle");
				//
				tmpTraitment.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
				{
					this.SaveCodesModele(Source, no_critmod, code);
				};
				tmpTraitment.TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
				{
					if (Error == null) {
						this.Close();
					}
				};
				tmpTraitment.BeginExecute(this.FindForm());
				return;
			}
			//
			this.Close();
		}

		private void vButtonTemplateCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void avDateVentes_DataChanged(object sender, EventArgs e)
		{
			// Clears the cached brand statistics so the next calculation uses the new sales
			// period, then recomputes unless still loading.
			this._CalcReappro.ClearBrandsStats();
			this.SelectionModele();
		}

		private void avDateMvt_DataChanged(object sender, EventArgs e)
		{
			// Same as the sales date: clears brand statistics, then recomputes.
			this._CalcReappro.ClearBrandsStats();
			this.SelectionModele();
		}

		/// <summary>
		/// Saves without closing. On success _CodeActuel and the label take the new code, so
		/// clicking again with the same text sends nothing.
		/// </summary>
		private void vButtonApply_Click(object sender, EventArgs e)
		{
			string no_critmod = this.avListeRecherCritmod1.Choix;
			string code = this.vTextBoxCode.Text.ToLower().Trim();
			if (CheckCodeReappro(code) == false) {
				return;
			}
			if (code != this._CodeActuel)
			{
				Traitment tmpTraitment = new Traitment();
				tmpTraitment.Title = LoadPack.Translate("Enregistrement des codes de réapprovisionnement pour ce modèle");
				//
				tmpTraitment.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
				{
					this.SaveCodesModele(Source, no_critmod, code);
				};
				tmpTraitment.TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
				{
					if (Error == null) {
						this._CodeActuel = code;
						this.vLabelA.Text = code;
					}
				};
				tmpTraitment.BeginExecute(this.FindForm());
			}
		}

		/// <summary>
		/// Saves when the code has changed, then moves to the next model via OnSuivant only after a
		/// successful save. An unchanged code moves on at once.
		/// </summary>
		private void vButtonApplyNext_Click(object sender, EventArgs e)
		{
			string no_critmod = this.avListeRecherCritmod1.Choix;
			string code = this.vTextBoxCode.Text.ToLower().Trim();
			if (CheckCodeReappro(code) == false) {
				return;
			}
			if (code != this._CodeActuel)
			{
				Traitment tmpTraitment = new Traitment();
				tmpTraitment.Title = LoadPack.Translate("Enregistrement des codes de réapprovisionnement pour ce modèle");
				//
				tmpTraitment.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
				{
					this.SaveCodesModele(Source, no_critmod, code);
				};
				tmpTraitment.TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
				{
					if (Error == null) {
						this.avListeRecherCritmod1.OnSuivant();
					}
				};
				tmpTraitment.BeginExecute(this.FindForm());
				return;
			}
			//
			this.avListeRecherCritmod1.OnSuivant();
		}

		/// <summary>
		/// Applies the typed code to every model number returned by ToArrayNo, after confirmation.
		/// All instructions go in one replicator send and share the same code Field. On success the
		/// current model is recomputed.
		/// </summary>
		private void vButtonApplySelectedToAll_Click(object sender, EventArgs e)
		{
			List<string> nos_critmod = this.avListeRecherCritmod1.ToArrayNo();
			string code = this.vTextBoxCode.Text.ToLower().Trim();
			if (CheckCodeReappro(code) == false) {
				return;
			}
			Field champCodeReapro = new Field("code_reappro", code);
			//proposer oui ou non
			if (MessageBox.Show(LoadPack.StringFormat("Vous allez appliquer le code réapprovisionnement sélectionné à {0} modèle(s), êtes vous sur de vouloir continuer ?", nos_critmod.Count), LoadPack.Translate("Appliquer à tous les modèles"), MessageBoxButtons.OKCancel) == DialogResult.OK)
			{
				Traitment tmpTraitment = new Traitment(LoadPack.Translate("Sauvegarde des priorités de réapprovisionnement pour les modèles choisis"));
				tmpTraitment.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
				{
					Instructions instructions = new Instructions();

					foreach (string tmpNoCritmods in nos_critmod)
					{
						instructions.Add(new InstInsToUpdate("prioreappro", new Field[] { new Field("no_critmod", tmpNoCritmods), champCodeReapro }));
					}

					RepClient.RepMessage tmpMessage = SGBDM.SendToReplicateur(Source, instructions);
					if ((int)tmpMessage.AnswerCode != 250)
						throw new RepGestionBase.RepException(tmpMessage);
				};
				tmpTraitment.TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
				{
					if (Error == null) {
						this.SelectionModele();
					}
				};
				tmpTraitment.BeginExecute(this.FindForm());
			}
		}

		/// <summary>
		/// Uses a fresh CalculPrioReapro, so the shared calculator and its InfosCritmod cache are
		/// untouched. Models absent from the result get no instruction; the rest are written in a
		/// single send.
		/// </summary>
		private void vButtonCalcForAll_Click(object sender, EventArgs e)
		{
			List<string> nos_critmod = this.avListeRecherCritmod1.ToArrayNo();
			if (MessageBox.Show(LoadPack.StringFormat("Vous allez calculer et appliquer le code réapprovisionnement de {0} modèle(s), êtes vous sur de vouloir continuer ?", nos_critmod.Count), LoadPack.Translate("Calculer pour tous les modèles"), MessageBoxButtons.OKCancel) == DialogResult.OK)
			{
				Dictionary<string, string> codes_reappro = null;

				Traitment tmpTraitmentSelectCode = new Traitment(LoadPack.Translate("Sauvegarde des priorités de réapprovisionnement pour les modèles choisis"));
				tmpTraitmentSelectCode.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
				{
					CalculPrioReapro calcReappro = new CalculPrioReapro();
					codes_reappro = calcReappro.Calcul(SGBDM.ListeConnexions, Source, nos_critmod, Parametre.CurrentUser.Params, this.avDateVentes.Date, this.avDateMvt.Date, this.vCheckSM.Checked);

					Instructions instructions = new Instructions();

					foreach (string tmpNoCritmods in nos_critmod)
					{
						if (codes_reappro.ContainsKey(tmpNoCritmods))
						{
							instructions.Add(new InstInsToUpdate("prioreappro", new Field[] { new Field("no_critmod", tmpNoCritmods), new Field("code_reappro", codes_reappro[tmpNoCritmods]) }));
						}
					}

					RepClient.RepMessage tmpMessage = SGBDM.SendToReplicateur(Source, instructions);
					if ((int)tmpMessage.AnswerCode != 250)
						throw new RepGestionBase.RepException(tmpMessage);
				};
				tmpTraitmentSelectCode.TraitmentComplete += delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
				{
					if (Error == null) {
						this.SelectionModele();
					}
				};
				tmpTraitmentSelectCode.BeginExecute(this.FindForm());
			}
		}

		private void vModif_Click(object sender, EventArgs e)
		{
			// Puts the saved code back into the text box.
			this.vTextBoxCode.Text = this._CodeActuel;
			return;
		}

		private void vCheckSM_CheckedChanged(object sender, EventArgs e)
		{
			// Saves the checkbox state under the form's save name, then behaves like a
			// model-selection event, forcing the calculation the first time.
			Parametre.CurrentUser.ConfortParams.SetParam(base.NomDeSauveGarde, "vCheckSM", this.vCheckSM.Checked);
			this.SelectionModele(!this._IsLoad);
			this._IsLoad = false;
			return;
		}

		private void vButton2_Click(object sender, EventArgs e)
		{
			// Puts the last proposed code back into the text box.
			this.vTextBoxCode.Text = this._CodeProposition;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the form. The upper split holds the model list, both dates and the
		/// calculate-for-all button. The lower split holds the code group above the per-store grid.
		/// Control event handlers are attached here, except browseInfos.ApresConstructionListe,
		/// which the constructor attaches.
		/// </summary>
		private void InitializeComponent()
		{
			this.browseColumnHeaderCodeChoisi = new Browse.BrowseColumnHeader();
			this.browseColumnHeaderNoCritMod = new Browse.BrowseColumnHeader();
			this.browseColumnHeaderN1 = new Browse.BrowseColumnHeader();
			this.browseColumnHeaderN2 = new Browse.BrowseColumnHeader();
			this.browseColumnHeaderN3 = new Browse.BrowseColumnHeader();
			this.browseColumnHeaderN4 = new Browse.BrowseColumnHeader();
			this.browseColumnHeaderModele = new Browse.BrowseColumnHeader();
			this.browseColumnHeaderLastCodeReapro = new Browse.BrowseColumnHeader();
			this.browseColumnHeaderCodeAuto = new Browse.BrowseColumnHeader();
			this.browseColumnHeaderNo_Prioreappro = new Browse.BrowseColumnHeader();
			this.vGroupBoxDecli = new VegaControl.VGroupBox();
			this.vLabelP = new VegaControl.VLabel();
			this.vLabelA = new VegaControl.VLabel();
			this.vButton2 = new VegaControl.VButton();
			this.vTextBoxCode = new VegaControl.VTextBox();
			this.vLabel5 = new VegaControl.VLabel();
			this.vLabelP1 = new VegaControl.VLabel();
			this.vLabelA1 = new VegaControl.VLabel();
			this.vModif = new VegaControl.VButton();
			this.vButtonApplySelectedToAll = new VegaControl.VButton();
			this.vButtonApplyNext = new VegaControl.VButton();
			this.vButtonApply = new VegaControl.VButton();
			this.vGroupBoxInfo = new VegaControl.VGroupBox();
			this.browseInfos = new Listes.ListeAvecBouton();
			this.bColumnHeaderMag = new Listes.BColumnHeader();
			this.bColumnHeaderIndVte = new Listes.BColumnHeader();
			this.bColumnHeaderPA = new Listes.BColumnHeader();
			this.bColumnHeaderPV = new Listes.BColumnHeader();
			this.bColumnHeaderStock = new Listes.BColumnHeader();
			this.bColumnHeaderVte = new Listes.BColumnHeader();
			this.bColumnHeaderLivr = new Listes.BColumnHeader();
			this.bColumnHeaderCommandes = new Listes.BColumnHeader();
			this.bColumnHeaderPourcentVteMarque = new Listes.BColumnHeader();
			this.avListeRecherCritmod1 = new SelectionUniversel.AvListeRecherCriteres();
			this.vSplitContainer1 = new VegaControl.VSplitContainer();
			this.vButtonTemplateOK = new VegaControl.Templates.VButtonTemplate();
			this.vButtonTemplateCancel = new VegaControl.Templates.VButtonTemplate();
			this.vLabel1 = new VegaControl.VLabel();
			this.avDateVentes = new AvForm.AvDate();
			this.vLabel2 = new VegaControl.VLabel();
			this.avDateMvt = new AvForm.AvDate();
			this.vSplitContainer2 = new VegaControl.VSplitContainer();
			this.vButtonCalcForAll = new VegaControl.VButton();
			this.vCheckSM = new VegaControl.VCheckBox();
			this.vGroupBoxDecli.SuspendLayout();
			this.vGroupBoxInfo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).BeginInit();
			this.vSplitContainer1.Panel1.SuspendLayout();
			this.vSplitContainer1.Panel2.SuspendLayout();
			this.vSplitContainer1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.vSplitContainer2)).BeginInit();
			this.vSplitContainer2.Panel1.SuspendLayout();
			this.vSplitContainer2.Panel2.SuspendLayout();
			this.vSplitContainer2.SuspendLayout();
			this.SuspendLayout();
			// 
			// browseColumnHeaderCodeChoisi
			// 
			this.browseColumnHeaderCodeChoisi.AutoGt = true;
			this.browseColumnHeaderCodeChoisi.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderCodeChoisi.ColForeColor = Color.Black;
			this.browseColumnHeaderCodeChoisi.ColonneEdit = true;
			this.browseColumnHeaderCodeChoisi.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderCodeChoisi.ForeColor = SystemColors.ControlText;
			this.browseColumnHeaderCodeChoisi.IconPackImg = null;
			this.browseColumnHeaderCodeChoisi.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.browseColumnHeaderCodeChoisi.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderCodeChoisi.Width = 101;
			// 
			// browseColumnHeaderNoCritMod
			// 
			this.browseColumnHeaderNoCritMod.AutoGt = true;
			this.browseColumnHeaderNoCritMod.ChampSQL = "c.no_critmod";
			this.browseColumnHeaderNoCritMod.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderNoCritMod.ColForeColor = Color.Black;
			this.browseColumnHeaderNoCritMod.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderNoCritMod.ForeColor = SystemColors.ControlText;
			this.browseColumnHeaderNoCritMod.IconPackImg = null;
			this.browseColumnHeaderNoCritMod.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.browseColumnHeaderNoCritMod.NonVisible = true;
			this.browseColumnHeaderNoCritMod.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderNoCritMod.Width = 0;
			// 
			// browseColumnHeaderN1
			// 
			this.browseColumnHeaderN1.AutoGt = true;
			this.browseColumnHeaderN1.ChampSQL = "n1.libelle";
			this.browseColumnHeaderN1.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN1.ColForeColor = Color.Black;
			this.browseColumnHeaderN1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN1.ForeColor = SystemColors.ControlText;
			this.browseColumnHeaderN1.IconPackImg = null;
			this.browseColumnHeaderN1.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.browseColumnHeaderN1.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN1.Width = 70;
			// 
			// browseColumnHeaderN2
			// 
			this.browseColumnHeaderN2.AutoGt = true;
			this.browseColumnHeaderN2.ChampSQL = "n2.libelle";
			this.browseColumnHeaderN2.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN2.ColForeColor = Color.Black;
			this.browseColumnHeaderN2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN2.ForeColor = SystemColors.ControlText;
			this.browseColumnHeaderN2.IconPackImg = null;
			this.browseColumnHeaderN2.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.browseColumnHeaderN2.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN2.Width = 70;
			// 
			// browseColumnHeaderN3
			// 
			this.browseColumnHeaderN3.AutoGt = true;
			this.browseColumnHeaderN3.ChampSQL = "n3.libelle";
			this.browseColumnHeaderN3.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN3.ColForeColor = Color.Black;
			this.browseColumnHeaderN3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN3.ForeColor = SystemColors.ControlText;
			this.browseColumnHeaderN3.IconPackImg = null;
			this.browseColumnHeaderN3.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.browseColumnHeaderN3.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN3.Width = 70;
			// 
			// browseColumnHeaderN4
			// 
			this.browseColumnHeaderN4.AutoGt = true;
			this.browseColumnHeaderN4.ChampSQL = "n4.libelle";
			this.browseColumnHeaderN4.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN4.ColForeColor = Color.Black;
			this.browseColumnHeaderN4.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN4.ForeColor = SystemColors.ControlText;
			this.browseColumnHeaderN4.IconPackImg = null;
			this.browseColumnHeaderN4.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.browseColumnHeaderN4.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderN4.Width = 70;
			// 
			// browseColumnHeaderModele
			// 
			this.browseColumnHeaderModele.AutoGt = true;
			this.browseColumnHeaderModele.AutoTrie = false;
			this.browseColumnHeaderModele.ChampSQL = "c.libelle";
			this.browseColumnHeaderModele.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderModele.ColForeColor = Color.Black;
			this.browseColumnHeaderModele.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderModele.ForeColor = SystemColors.ControlText;
			this.browseColumnHeaderModele.FormatChamp = RepCommon.ColumnCasing.Capitalize;
			this.browseColumnHeaderModele.IconPackImg = null;
			this.browseColumnHeaderModele.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.browseColumnHeaderModele.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderModele.Width = 80;
			// 
			// browseColumnHeaderLastCodeReapro
			// 
			this.browseColumnHeaderLastCodeReapro.AutoGt = true;
			this.browseColumnHeaderLastCodeReapro.ChampSQL = "pr.code_reappro";
			this.browseColumnHeaderLastCodeReapro.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderLastCodeReapro.ColForeColor = Color.Black;
			this.browseColumnHeaderLastCodeReapro.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderLastCodeReapro.ForeColor = SystemColors.ControlText;
			this.browseColumnHeaderLastCodeReapro.FormatChamp = RepCommon.ColumnCasing.Upper;
			this.browseColumnHeaderLastCodeReapro.IconPackImg = null;
			this.browseColumnHeaderLastCodeReapro.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.browseColumnHeaderLastCodeReapro.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderLastCodeReapro.Width = 200;
			// 
			// browseColumnHeaderCodeAuto
			// 
			this.browseColumnHeaderCodeAuto.AutoGt = true;
			this.browseColumnHeaderCodeAuto.AutoTotal = true;
			this.browseColumnHeaderCodeAuto.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderCodeAuto.ColForeColor = Color.Black;
			this.browseColumnHeaderCodeAuto.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderCodeAuto.ForeColor = SystemColors.ControlText;
			this.browseColumnHeaderCodeAuto.FormatChamp = RepCommon.ColumnCasing.Upper;
			this.browseColumnHeaderCodeAuto.IconPackImg = null;
			this.browseColumnHeaderCodeAuto.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.browseColumnHeaderCodeAuto.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderCodeAuto.Width = 130;
			// 
			// browseColumnHeaderNo_Prioreappro
			// 
			this.browseColumnHeaderNo_Prioreappro.AutoGt = true;
			this.browseColumnHeaderNo_Prioreappro.ChampSQL = "pr.no_prioreappro";
			this.browseColumnHeaderNo_Prioreappro.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderNo_Prioreappro.ColForeColor = Color.Black;
			this.browseColumnHeaderNo_Prioreappro.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderNo_Prioreappro.ForeColor = SystemColors.ControlText;
			this.browseColumnHeaderNo_Prioreappro.IconPackImg = null;
			this.browseColumnHeaderNo_Prioreappro.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.browseColumnHeaderNo_Prioreappro.NonVisible = true;
			this.browseColumnHeaderNo_Prioreappro.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.browseColumnHeaderNo_Prioreappro.Width = 0;
			// 
			// vGroupBoxDecli
			// 
			this.vGroupBoxDecli.BackColor = SystemColors.Control;
			this.vGroupBoxDecli.Controls.Add(this.vLabelP);
			this.vGroupBoxDecli.Controls.Add(this.vLabelA);
			this.vGroupBoxDecli.Controls.Add(this.vButton2);
			this.vGroupBoxDecli.Controls.Add(this.vTextBoxCode);
			this.vGroupBoxDecli.Controls.Add(this.vLabel5);
			this.vGroupBoxDecli.Controls.Add(this.vLabelP1);
			this.vGroupBoxDecli.Controls.Add(this.vLabelA1);
			this.vGroupBoxDecli.Controls.Add(this.vModif);
			this.vGroupBoxDecli.Controls.Add(this.vButtonApplySelectedToAll);
			this.vGroupBoxDecli.Controls.Add(this.vButtonApplyNext);
			this.vGroupBoxDecli.Controls.Add(this.vButtonApply);
			this.vGroupBoxDecli.Dock = DockStyle.Fill;
			this.vGroupBoxDecli.Location = new Point(0, 0);
			this.vGroupBoxDecli.Name = "vGroupBoxDecli";
			this.vGroupBoxDecli.Size = new Size(834, 123);
			this.vGroupBoxDecli.TabIndex = 0;
			this.vGroupBoxDecli.TabStop = false;
			this.vGroupBoxDecli.Text = "Déclinaisons";
			this.vToolTip.SetToolTip(this.vGroupBoxDecli, "");
			// 
			// vLabelP
			// 
			this.vLabelP.AutoSize = true;
			this.vLabelP.BackColor = SystemColors.Control;
			this.vLabelP.ForeColor = SystemColors.WindowText;
			this.vLabelP.Location = new Point(176, 48);
			this.vLabelP.Name = "vLabelP";
			this.vLabelP.Size = new Size(0, 13);
			this.vLabelP.TabIndex = 15;
			this.vLabelP.TextAlign = ContentAlignment.MiddleLeft;
			this.vToolTip.SetToolTip(this.vLabelP, "");
			// 
			// vLabelA
			// 
			this.vLabelA.AutoSize = true;
			this.vLabelA.BackColor = SystemColors.Control;
			this.vLabelA.ForeColor = SystemColors.WindowText;
			this.vLabelA.Location = new Point(176, 19);
			this.vLabelA.Name = "vLabelA";
			this.vLabelA.Size = new Size(0, 13);
			this.vLabelA.TabIndex = 14;
			this.vLabelA.TextAlign = ContentAlignment.MiddleLeft;
			this.vToolTip.SetToolTip(this.vLabelA, "");
			// 
			// vButton2
			// 
			this.vButton2.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.vButton2.IconSize = 32;
			this.vButton2.ImageAlign = ContentAlignment.MiddleLeft;
			this.vButton2.ImageFromIconPack = "propa_in16off";
			this.vButton2.Location = new Point(721, 43);
			this.vButton2.MultiLineLabel = true;
			this.vButton2.Name = "vButton2";
			this.vButton2.Size = new Size(107, 23);
			this.vButton2.TabIndex = 13;
			this.vButton2.Text = "Code proposé";
			this.vToolTip.SetToolTip(this.vButton2, "Appel du code \"reappro\" proposé");
			this.vButton2.UseVisualStyleBackColor = true;
			this.vButton2.Click += new System.EventHandler(this.vButton2_Click);
			// 
			// vTextBoxCode
			// 
			this.vTextBoxCode.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.vTextBoxCode.ForceColor = false;
			this.vTextBoxCode.Location = new Point(179, 72);
			this.vTextBoxCode.Name = "vTextBoxCode";
			this.vTextBoxCode.Size = new Size(649, 20);
			this.vTextBoxCode.SupportTransparency = false;
			this.vTextBoxCode.TabIndex = 11;
			this.vTextBoxCode.TextInterieur = "";
			this.vToolTip.SetToolTip(this.vTextBoxCode, "");
			// 
			// vLabel5
			// 
			this.vLabel5.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.vLabel5.BackColor = SystemColors.Control;
			this.vLabel5.ForeColor = SystemColors.WindowText;
			this.vLabel5.Location = new Point(3, 72);
			this.vLabel5.Name = "vLabel5";
			this.vLabel5.Size = new Size(144, 20);
			this.vLabel5.TabIndex = 10;
			this.vLabel5.Text = "Nouveau code \"réappro\"";
			this.vLabel5.TextAlign = ContentAlignment.MiddleLeft;
			this.vToolTip.SetToolTip(this.vLabel5, "");
			// 
			// vLabelP1
			// 
			this.vLabelP1.AutoSize = true;
			this.vLabelP1.BackColor = SystemColors.Control;
			this.vLabelP1.ForeColor = SystemColors.WindowText;
			this.vLabelP1.Location = new Point(3, 48);
			this.vLabelP1.Name = "vLabelP1";
			this.vLabelP1.Size = new Size(128, 13);
			this.vLabelP1.TabIndex = 9;
			this.vLabelP1.Text = "Code \"réappro\" proposé :";
			this.vLabelP1.TextAlign = ContentAlignment.MiddleLeft;
			this.vToolTip.SetToolTip(this.vLabelP1, "");
			// 
			// vLabelA1
			// 
			this.vLabelA1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.vLabelA1.AutoSize = true;
			this.vLabelA1.BackColor = SystemColors.Control;
			this.vLabelA1.ForeColor = SystemColors.WindowText;
			this.vLabelA1.Location = new Point(3, 19);
			this.vLabelA1.Name = "vLabelA1";
			this.vLabelA1.Size = new Size(119, 13);
			this.vLabelA1.TabIndex = 8;
			this.vLabelA1.Text = "Code \"réappro\" actuel :";
			this.vLabelA1.TextAlign = ContentAlignment.MiddleLeft;
			this.vToolTip.SetToolTip(this.vLabelA1, "");
			// 
			// vModif
			// 
			this.vModif.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.vModif.IconSize = 32;
			this.vModif.ImageAlign = ContentAlignment.MiddleLeft;
			this.vModif.ImageFromIconPack = "propa_out16on";
			this.vModif.Location = new Point(721, 14);
			this.vModif.MultiLineLabel = true;
			this.vModif.Name = "vModif";
			this.vModif.Size = new Size(107, 23);
			this.vModif.TabIndex = 6;
			this.vModif.Text = "Code actuel";
			this.vToolTip.SetToolTip(this.vModif, "Rappel du code \"reappro\" actuel");
			this.vModif.UseVisualStyleBackColor = true;
			this.vModif.Click += new System.EventHandler(this.vModif_Click);
			// 
			// vButtonApplySelectedToAll
			// 
			this.vButtonApplySelectedToAll.IconSize = 32;
			this.vButtonApplySelectedToAll.ImageAlign = ContentAlignment.MiddleLeft;
			this.vButtonApplySelectedToAll.ImageFromIconPack = "Appliquer";
			this.vButtonApplySelectedToAll.Location = new Point(4, 98);
			this.vButtonApplySelectedToAll.MultiLineLabel = true;
			this.vButtonApplySelectedToAll.Name = "vButtonApplySelectedToAll";
			this.vButtonApplySelectedToAll.Size = new Size(176, 23);
			this.vButtonApplySelectedToAll.TabIndex = 5;
			this.vButtonApplySelectedToAll.Text = "Appliquer à tous les modèles";
			this.vToolTip.SetToolTip(this.vButtonApplySelectedToAll, "");
			this.vButtonApplySelectedToAll.UseVisualStyleBackColor = true;
			this.vButtonApplySelectedToAll.Click += new System.EventHandler(this.vButtonApplySelectedToAll_Click);
			// 
			// vButtonApplyNext
			// 
			this.vButtonApplyNext.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.vButtonApplyNext.IconSize = 32;
			this.vButtonApplyNext.ImageAlign = ContentAlignment.MiddleLeft;
			this.vButtonApplyNext.ImageFromIconPack = "Appliquer";
			this.vButtonApplyNext.Location = new Point(687, 98);
			this.vButtonApplyNext.MultiLineLabel = true;
			this.vButtonApplyNext.Name = "vButtonApplyNext";
			this.vButtonApplyNext.Size = new Size(142, 23);
			this.vButtonApplyNext.TabIndex = 3;
			this.vButtonApplyNext.Text = "Appliquer et continuer";
			this.vToolTip.SetToolTip(this.vButtonApplyNext, "");
			this.vButtonApplyNext.UseVisualStyleBackColor = true;
			this.vButtonApplyNext.Click += new System.EventHandler(this.vButtonApplyNext_Click);
			// 
			// vButtonApply
			// 
			this.vButtonApply.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.vButtonApply.IconSize = 32;
			this.vButtonApply.ImageAlign = ContentAlignment.MiddleLeft;
			this.vButtonApply.ImageFromIconPack = "Appliquer";
			this.vButtonApply.Location = new Point(606, 98);
			this.vButtonApply.MultiLineLabel = true;
			this.vButtonApply.Name = "vButtonApply";
			this.vButtonApply.Size = new Size(75, 23);
			this.vButtonApply.TabIndex = 2;
			this.vButtonApply.Text = "Appliquer";
			this.vToolTip.SetToolTip(this.vButtonApply, "");
			this.vButtonApply.UseVisualStyleBackColor = true;
			this.vButtonApply.Click += new System.EventHandler(this.vButtonApply_Click);
			// 
			// vGroupBoxInfo
			// 
			this.vGroupBoxInfo.BackColor = SystemColors.Control;
			this.vGroupBoxInfo.Controls.Add(this.browseInfos);
			this.vGroupBoxInfo.Dock = DockStyle.Fill;
			this.vGroupBoxInfo.Location = new Point(0, 0);
			this.vGroupBoxInfo.Name = "vGroupBoxInfo";
			this.vGroupBoxInfo.Size = new Size(834, 168);
			this.vGroupBoxInfo.TabIndex = 0;
			this.vGroupBoxInfo.TabStop = false;
			this.vGroupBoxInfo.Text = "Informations pour la déclinaison sélectionnée";
			this.vToolTip.SetToolTip(this.vGroupBoxInfo, "");
			// 
			// browseInfos
			// 
			this.browseInfos.ActiveLecture = false;
			this.browseInfos.BackColor_ligne1 = Color.FromArgb(220, 232, 255);
			this.browseInfos.BackColor_ligne2 = SystemColors.Window;
			this.browseInfos.BClone = null;
			this.browseInfos.BCreer = null;
			this.browseInfos.BModifier = null;
			this.browseInfos.BSelect = null;
			this.browseInfos.BSupprimer = null;
			this.browseInfos.ColorDisable = SystemColors.GrayText;
			this.browseInfos.ColorFondTotal = SystemColors.Window;
			this.browseInfos.ColorGrille = Color.LightGray;
			this.browseInfos.ColorPreSelectFond = Color.FromArgb(224, 238, 249);
			this.browseInfos.ColorSelectContour = SystemColors.Highlight;
			this.browseInfos.ColorSelectFond = Color.FromArgb(160, 208, 246);
			this.browseInfos.ColorTotal = SystemColors.WindowText;
			this.browseInfos.Columns.AddRange(new Listes.BColumnHeader[] {
				this.bColumnHeaderMag,
				this.bColumnHeaderIndVte,
				this.bColumnHeaderPA,
				this.bColumnHeaderPV,
				this.bColumnHeaderStock,
				this.bColumnHeaderVte,
				this.bColumnHeaderLivr,
				this.bColumnHeaderCommandes,
				this.bColumnHeaderPourcentVteMarque});
			this.browseInfos.Dock = DockStyle.Fill;
			this.browseInfos.ForeColor_ligne1 = SystemColors.WindowText;
			this.browseInfos.ForeColor_ligne2 = SystemColors.WindowText;
			this.browseInfos.Location = new Point(3, 16);
			this.browseInfos.Metro = false;
			this.browseInfos.MonoLecture = true;
			this.browseInfos.Name = "browseInfos";
			this.browseInfos.Quarantaine = false;
			this.browseInfos.SelectNiveauTree = 0;
			this.browseInfos.Size = new Size(828, 149);
			this.browseInfos.TabIndex = 0;
			this.browseInfos.TailleHeader = 20;
			this.browseInfos.Tailleligne = 18;
			this.browseInfos.TailleSupHeader = 20;
			this.browseInfos.Text = "browse1";
			this.vToolTip.SetToolTip(this.browseInfos, "");
			this.browseInfos.TreeColumn = null;
			this.browseInfos.TypeFormSaisie = "";
			// 
			// bColumnHeaderMag
			// 
			this.bColumnHeaderMag.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderMag.ColForeColor = Color.Black;
			this.bColumnHeaderMag.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderMag.ForeColor = SystemColors.ControlText;
			this.bColumnHeaderMag.FormatChamp = RepCommon.ColumnCasing.Upper;
			this.bColumnHeaderMag.IconPackImg = null;
			this.bColumnHeaderMag.ListView = this.browseInfos;
			this.bColumnHeaderMag.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.bColumnHeaderMag.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderMag.Text = "Magasins";
			this.bColumnHeaderMag.Width = 90;
			// 
			// bColumnHeaderIndVte
			// 
			this.bColumnHeaderIndVte.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderIndVte.ColForeColor = Color.Black;
			this.bColumnHeaderIndVte.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderIndVte.ForeColor = SystemColors.ControlText;
			this.bColumnHeaderIndVte.FormatChamp = RepCommon.ColumnCasing.Decimal;
			this.bColumnHeaderIndVte.IconPackImg = null;
			this.bColumnHeaderIndVte.ListView = this.browseInfos;
			this.bColumnHeaderIndVte.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.bColumnHeaderIndVte.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderIndVte.Text = "Indice de vente";
			this.bColumnHeaderIndVte.Width = 90;
			// 
			// bColumnHeaderPA
			// 
			this.bColumnHeaderPA.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderPA.ColForeColor = Color.Black;
			this.bColumnHeaderPA.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderPA.ForeColor = SystemColors.ControlText;
			this.bColumnHeaderPA.FormatChamp = RepCommon.ColumnCasing.Money;
			this.bColumnHeaderPA.IconPackImg = null;
			this.bColumnHeaderPA.ListView = this.browseInfos;
			this.bColumnHeaderPA.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.bColumnHeaderPA.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderPA.Text = "Prix d'achat moyen";
			this.bColumnHeaderPA.Width = 80;
			// 
			// bColumnHeaderPV
			// 
			this.bColumnHeaderPV.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderPV.ColForeColor = Color.Black;
			this.bColumnHeaderPV.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderPV.ForeColor = SystemColors.ControlText;
			this.bColumnHeaderPV.FormatChamp = RepCommon.ColumnCasing.Money;
			this.bColumnHeaderPV.IconPackImg = null;
			this.bColumnHeaderPV.ListView = this.browseInfos;
			this.bColumnHeaderPV.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.bColumnHeaderPV.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderPV.Text = "Prix de vente moyen";
			this.bColumnHeaderPV.Width = 80;
			// 
			// bColumnHeaderStock
			// 
			this.bColumnHeaderStock.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderStock.ColForeColor = Color.Black;
			this.bColumnHeaderStock.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderStock.ForeColor = SystemColors.ControlText;
			this.bColumnHeaderStock.FormatChamp = RepCommon.ColumnCasing.Integer;
			this.bColumnHeaderStock.IconPackImg = null;
			this.bColumnHeaderStock.ListView = this.browseInfos;
			this.bColumnHeaderStock.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.bColumnHeaderStock.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderStock.Text = "Stock";
			this.bColumnHeaderStock.Width = 60;
			// 
			// bColumnHeaderVte
			// 
			this.bColumnHeaderVte.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderVte.ColForeColor = Color.Black;
			this.bColumnHeaderVte.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderVte.ForeColor = SystemColors.ControlText;
			this.bColumnHeaderVte.FormatChamp = RepCommon.ColumnCasing.Integer;
			this.bColumnHeaderVte.IconPackImg = null;
			this.bColumnHeaderVte.ListView = this.browseInfos;
			this.bColumnHeaderVte.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.bColumnHeaderVte.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderVte.Text = "Ventes";
			this.bColumnHeaderVte.Width = 60;
			// 
			// bColumnHeaderLivr
			// 
			this.bColumnHeaderLivr.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderLivr.ColForeColor = Color.Black;
			this.bColumnHeaderLivr.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderLivr.ForeColor = SystemColors.ControlText;
			this.bColumnHeaderLivr.FormatChamp = RepCommon.ColumnCasing.Integer;
			this.bColumnHeaderLivr.IconPackImg = null;
			this.bColumnHeaderLivr.ListView = this.browseInfos;
			this.bColumnHeaderLivr.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.bColumnHeaderLivr.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderLivr.Text = "Livraisons";
			this.bColumnHeaderLivr.Width = 80;
			// 
			// bColumnHeaderCommandes
			// 
			this.bColumnHeaderCommandes.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderCommandes.ColForeColor = Color.Black;
			this.bColumnHeaderCommandes.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderCommandes.ForeColor = SystemColors.ControlText;
			this.bColumnHeaderCommandes.FormatChamp = RepCommon.ColumnCasing.Integer;
			this.bColumnHeaderCommandes.IconPackImg = null;
			this.bColumnHeaderCommandes.ListView = this.browseInfos;
			this.bColumnHeaderCommandes.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.bColumnHeaderCommandes.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderCommandes.Text = "Commandes";
			// 
			// bColumnHeaderPourcentVteMarque
			// 
			this.bColumnHeaderPourcentVteMarque.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderPourcentVteMarque.ColForeColor = Color.Black;
			this.bColumnHeaderPourcentVteMarque.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderPourcentVteMarque.ForeColor = SystemColors.ControlText;
			this.bColumnHeaderPourcentVteMarque.FormatChamp = RepCommon.ColumnCasing.Percent;
			this.bColumnHeaderPourcentVteMarque.IconPackImg = null;
			this.bColumnHeaderPourcentVteMarque.ListView = this.browseInfos;
			this.bColumnHeaderPourcentVteMarque.MargeColumn = new Rectangle(0, 0, 0, 0);
			this.bColumnHeaderPourcentVteMarque.SFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.bColumnHeaderPourcentVteMarque.Text = "Pourcentage des ventes de la marque";
			// 
			// avListeRecherCritmod1
			// 
			this.avListeRecherCritmod1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.avListeRecherCritmod1.BackColor = SystemColors.Control;
			this.avListeRecherCritmod1.Location = new Point(4, 7);
			this.avListeRecherCritmod1.MinimumSize = new Size(816, 110);
			this.avListeRecherCritmod1.ModeRecherche = false;
			this.avListeRecherCritmod1.MultiSelect = true;
			this.avListeRecherCritmod1.Name = "avListeRecherCritmod1";
			this.avListeRecherCritmod1.No_LibTaille = 0L;
			this.avListeRecherCritmod1.Size = new Size(827, 129);
			this.avListeRecherCritmod1.TabIndex = 0;
			this.vToolTip.SetToolTip(this.avListeRecherCritmod1, "");
			this.avListeRecherCritmod1.EvNewSelectModele += new System.EventHandler(this.avListeRecherModeles1_EvNewSelectModele);
			// 
			// vSplitContainer1
			// 
			this.vSplitContainer1.Action = false;
			this.vSplitContainer1.BackColor = SystemColors.Control;
			this.vSplitContainer1.Dock = DockStyle.Fill;
			this.vSplitContainer1.FixedPanel = FixedPanel.Panel1;
			this.vSplitContainer1.IsSplitterFixed = true;
			this.vSplitContainer1.Location = new Point(0, 0);
			this.vSplitContainer1.Name = "vSplitContainer1";
			this.vSplitContainer1.Orientation = Orientation.Horizontal;
			this.vSplitContainer1.Panel1.BackColor = SystemColors.Control;
			this.vSplitContainer1.Panel1.Controls.Add(this.vGroupBoxDecli);
			this.vToolTip.SetToolTip(this.vSplitContainer1.Panel1, "");
			this.vSplitContainer1.Panel2.BackColor = SystemColors.Control;
			this.vSplitContainer1.Panel2.Controls.Add(this.vGroupBoxInfo);
			this.vToolTip.SetToolTip(this.vSplitContainer1.Panel2, "");
			this.vSplitContainer1.SavOrientation = false;
			this.vSplitContainer1.Size = new Size(834, 295);
			this.vSplitContainer1.SplitterDistance = 123;
			this.vSplitContainer1.TabIndex = 4;
			this.vSplitContainer1.TabStop = false;
			this.vToolTip.SetToolTip(this.vSplitContainer1, "");
			// 
			// vButtonTemplateOK
			// 
			this.vButtonTemplateOK.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.OK;
			this.vButtonTemplateOK.Location = new Point(683, 479);
			this.vButtonTemplateOK.Name = "vButtonTemplateOK";
			this.vButtonTemplateOK.TabIndex = 5;
			this.vToolTip.SetToolTip(this.vButtonTemplateOK, "Valide les modifications et ferme la fenêtre");
			this.vButtonTemplateOK.UseVisualStyleBackColor = true;
			this.vButtonTemplateOK.Click += new System.EventHandler(this.vButtonTemplateOK_Click);
			// 
			// vButtonTemplateCancel
			// 
			this.vButtonTemplateCancel.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.Cancel;
			this.vButtonTemplateCancel.Location = new Point(764, 479);
			this.vButtonTemplateCancel.Name = "vButtonTemplateCancel";
			this.vButtonTemplateCancel.TabIndex = 6;
			this.vToolTip.SetToolTip(this.vButtonTemplateCancel, "Annule la modification des données et revient aux valeurs précédentes");
			this.vButtonTemplateCancel.UseVisualStyleBackColor = true;
			this.vButtonTemplateCancel.Click += new System.EventHandler(this.vButtonTemplateCancel_Click);
			// 
			// vLabel1
			// 
			this.vLabel1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.vLabel1.BackColor = SystemColors.Control;
			this.vLabel1.ForeColor = SystemColors.WindowText;
			this.vLabel1.Location = new Point(3, 142);
			this.vLabel1.Name = "vLabel1";
			this.vLabel1.Size = new Size(265, 21);
			this.vLabel1.TabIndex = 1;
			this.vLabel1.Text = "Date à partir de laquelle prendre en compte les ventes";
			this.vLabel1.TextAlign = ContentAlignment.MiddleLeft;
			this.vToolTip.SetToolTip(this.vLabel1, "");
			// 
			// avDateVentes
			// 
			this.avDateVentes.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.avDateVentes.BackColor = SystemColors.Control;
			this.avDateVentes.DateMin = null;
			this.avDateVentes.Location = new Point(273, 142);
			this.avDateVentes.MinimumSize = new Size(0, 22);
			this.avDateVentes.Name = "avDateVentes";
			this.avDateVentes.Size = new Size(101, 22);
			this.avDateVentes.TabIndex = 2;
			this.vToolTip.SetToolTip(this.avDateVentes, "");
			this.avDateVentes.DataChanged += new System.EventHandler(this.avDateVentes_DataChanged);
			// 
			// vLabel2
			// 
			this.vLabel2.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
			this.vLabel2.BackColor = SystemColors.Control;
			this.vLabel2.ForeColor = SystemColors.WindowText;
			this.vLabel2.Location = new Point(380, 141);
			this.vLabel2.Name = "vLabel2";
			this.vLabel2.Size = new Size(154, 21);
			this.vLabel2.TabIndex = 3;
			this.vLabel2.Text = "les mouvements";
			this.vLabel2.TextAlign = ContentAlignment.MiddleRight;
			this.vToolTip.SetToolTip(this.vLabel2, "");
			// 
			// avDateMvt
			// 
			this.avDateMvt.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.avDateMvt.BackColor = SystemColors.Control;
			this.avDateMvt.DateMin = null;
			this.avDateMvt.Location = new Point(540, 142);
			this.avDateMvt.MinimumSize = new Size(0, 22);
			this.avDateMvt.Name = "avDateMvt";
			this.avDateMvt.Size = new Size(101, 22);
			this.avDateMvt.TabIndex = 4;
			this.vToolTip.SetToolTip(this.avDateMvt, "");
			this.avDateMvt.DataChanged += new System.EventHandler(this.avDateMvt_DataChanged);
			// 
			// vSplitContainer2
			// 
			this.vSplitContainer2.Action = false;
			this.vSplitContainer2.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.vSplitContainer2.BackColor = SystemColors.Control;
			this.vSplitContainer2.Location = new Point(5, 5);
			this.vSplitContainer2.Margin = new Padding(6);
			this.vSplitContainer2.Name = "vSplitContainer2";
			this.vSplitContainer2.Orientation = Orientation.Horizontal;
			this.vSplitContainer2.Panel1.BackColor = SystemColors.Control;
			this.vSplitContainer2.Panel1.Controls.Add(this.vButtonCalcForAll);
			this.vSplitContainer2.Panel1.Controls.Add(this.avListeRecherCritmod1);
			this.vSplitContainer2.Panel1.Controls.Add(this.avDateMvt);
			this.vSplitContainer2.Panel1.Controls.Add(this.vLabel1);
			this.vSplitContainer2.Panel1.Controls.Add(this.vLabel2);
			this.vSplitContainer2.Panel1.Controls.Add(this.avDateVentes);
			this.vToolTip.SetToolTip(this.vSplitContainer2.Panel1, "");
			this.vSplitContainer2.Panel2.BackColor = SystemColors.Control;
			this.vSplitContainer2.Panel2.Controls.Add(this.vSplitContainer1);
			this.vToolTip.SetToolTip(this.vSplitContainer2.Panel2, "");
			this.vSplitContainer2.SavOrientation = false;
			this.vSplitContainer2.Size = new Size(834, 465);
			this.vSplitContainer2.SplitterDistance = 166;
			this.vSplitContainer2.TabIndex = 7;
			this.vSplitContainer2.TabStop = false;
			this.vToolTip.SetToolTip(this.vSplitContainer2, "");
			// 
			// vButtonCalcForAll
			// 
			this.vButtonCalcForAll.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.vButtonCalcForAll.IconSize = 32;
			this.vButtonCalcForAll.ImageAlign = ContentAlignment.MiddleLeft;
			this.vButtonCalcForAll.ImageFromIconPack = "Appliquer";
			this.vButtonCalcForAll.Location = new Point(650, 141);
			this.vButtonCalcForAll.MultiLineLabel = true;
			this.vButtonCalcForAll.Name = "vButtonCalcForAll";
			this.vButtonCalcForAll.Size = new Size(181, 23);
			this.vButtonCalcForAll.TabIndex = 5;
			this.vButtonCalcForAll.Text = "Calculer et appliquer pour tous";
			this.vToolTip.SetToolTip(this.vButtonCalcForAll, "");
			this.vButtonCalcForAll.UseVisualStyleBackColor = true;
			this.vButtonCalcForAll.Click += new System.EventHandler(this.vButtonCalcForAll_Click);
			// 
			// vCheckSM
			// 
			this.vCheckSM.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
			this.vCheckSM.BackColor = SystemColors.Control;
			this.vCheckSM.ImageFromIconPack = null;
			this.vCheckSM.Location = new Point(5, 479);
			this.vCheckSM.Name = "vCheckSM";
			this.vCheckSM.Size = new Size(672, 25);
			this.vCheckSM.TabIndex = 12;
			this.vCheckSM.Text = "Transférer uniquement dans les magasins où les modèles sont en vente";
			this.vToolTip.SetToolTip(this.vCheckSM, "");
			this.vCheckSM.UseVisualStyleBackColor = true;
			this.vCheckSM.CheckedChanged += new System.EventHandler(this.vCheckSM_CheckedChanged);
			// 
			// SaisiePrioReapro
			// 
			this.AcceptButton = this.vButtonTemplateOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.vButtonTemplateCancel;
			this.ClientSize = new Size(846, 510);
			this.Controls.Add(this.vCheckSM);
			this.Controls.Add(this.vSplitContainer2);
			this.Controls.Add(this.vButtonTemplateCancel);
			this.Controls.Add(this.vButtonTemplateOK);
			this.MinimumSize = new Size(854, 487);
			this.Name = "SaisiePrioReapro";
			this.Text = "Saisie des priorités de réapprovisionnement";
			this.vToolTip.SetToolTip(this, "");
			this.vGroupBoxDecli.ResumeLayout(false);
			this.vGroupBoxDecli.PerformLayout();
			this.vGroupBoxInfo.ResumeLayout(false);
			this.vSplitContainer1.Panel1.ResumeLayout(false);
			this.vSplitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.vSplitContainer1)).EndInit();
			this.vSplitContainer1.ResumeLayout(false);
			this.vSplitContainer2.Panel1.ResumeLayout(false);
			this.vSplitContainer2.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.vSplitContainer2)).EndInit();
			this.vSplitContainer2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}

/*
 * Defines the argument set for an import cron task, and a cron task that runs a configured EDI
 * exporter, delivers the files it produces and queues flag updates for replication. Run builds a
 * ParamExportEdi from the replicator context and the configuration, then picks an exporter from
 * TypeExportEdit. Export then fills two lists that the code reads in parallel: full paths and file
 * names. Each file is then either mailed as a plain-text body, or the set goes out as attachments
 * to one HTML message. For the two ETAM types, flag updates are grouped by store and sent to the
 * replicator. Exceptions are caught and logged, and any logged error or warning marks the run as
 * failed.
 */
using LoadResources;
using NetworkLayer.Utilitaires;
using PlugIns;
using norteRo.Metier.Mouvement;
using mellaNia.Common;
using mellaNia.ExportationEDI;
using mellaNia.Utilitaire;
using ralrifen_Systeme.IMail;
using ralrifen_Systeme.Utilitaire;
using RepGestionBase;
using RepGestionBase.Replication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;
using System.Data;
using System.Drawing;
using RepCommon;
using static RepCommon.Constantes;
using TemplateObjet;
using System.Linq.Expressions;

#pragma warning disable 1591 // désactive l'obligation de documentation en XML
namespace mellaNia.TacheCron
{
	#region Argument
	/// <summary>
	/// Argument de la tache cron importation
	/// </summary>
	public class CronArgsImportation : SerializableXml<CronArgsImportation>
	{
		public CronArgsImportation()
		{

		}

		public TImp TypeImportations = TImp.SX3IMPORT;

		/// <summary>
		/// Paramètre d'importation listant les fichiers à importer
		/// </summary>
		public List<ImportFile> TypeFileImport = new List<ImportFile>();
		

		/// <summary>
		/// Pairs an import kind with a file-type string; TypeFileImport holds one of these per file
		/// kind to import.
		/// </summary>
		public class ImportFile
		{
			public ImportFile()
			{

			}
			public TImp TImp;
			public string TypeFile = "";
		}

        public string NameFiles = "";

        public string No_Param_Referencier = "";

        /// <summary>
        /// paramètre d'importation pour les article ENTRY 
        /// </summary>
       
        public string No_Marque = "";
        public string No_Saison = "";
       
        public NetworkLayer.Utilitaires.VNWURL URL;
        /// <summary>
        /// Liste des magasins de destination
        /// </summary>
        public List<string> ListMagasin = new List<string>();
        public string No_Magasin="";
        public string No_MagasinE = "";
        public string No_MagasinR = "";
        public decimal Coef_Pa = 1.0M;
        /// <summary>
        /// Flag de suppression d'archives 
        /// </summary>
        public bool DeleteServeur = false;
        /// <summary>
        /// flag d'archivage
        /// </summary>
        public bool Archive = false;
        /// <summary>
        /// Chemin d'achive pour les fichiers en erreur d'importation
        /// </summary>
        public string CheminArchive = "";
        /// <summary>
        /// Type du maovement affecté
        /// </summary>
        public MetierMvt.TypeUniversalMvt TypeUniversalMvt = MetierMvt.TypeUniversalMvt.RF;
        /// <summary>
        /// Type de commande pour l'importation de stock
        /// </summary>
        public TypeCde TypeCde = TypeCde.SF;
        /// <summary>
        /// flag de non modification des mouv de stock
        /// </summary>
        public bool SansModifStock = false;
        /// <summary>
        /// Sous famille de catalogue à donner à l'import des fichiers de stock
        /// </summary>
        public string No_Sous_Famille = "";
        /// <summary>
        /// Vendeur obligatoire pour l'entête d'un mouvement 
        /// </summary>
        public string No_Vendeur = "";
        public string No_Monnaies = "";
        public bool ForcerMonnaies = false;
        /// <summary>
        /// Flag de promotion pour l'import de stock
        /// </summary>
        public bool Promo = false;

        public bool TypeMagasin = true;
        public bool TypeInternet = false;
        public bool NonReTelechargement = true;
        public bool TempListe = false;
        public string No_Site = "";
    }
	#endregion

	/// <summary>
	/// Cron task configured by a CronArgsExportEDI, read here through _Configuration; only Run is
	/// overridden.
	/// </summary>
	public class TacheCronExportEDI : CronTacheWithArgs<CronArgsExportEDI>

	{
		/// <summary>
		/// Execution de la tâche
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="OutArgs"></param>
		protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
		{
			// Starts as success; it is set back to true at the end only when the log holds errors
			// or warnings.
			OutArgs.IsError = false;

			ParamExportEdi ParamExportEdi = new ParamExportEdi();
			ParamExportEdi.CronArgsExportEDI = this._Configuration;
			ParamExportEdi.CronTraitment = ctx.ProgressTraitment;
			ParamExportEdi.RepEnvironment = ctx.RepEnvironment;
			ParamExportEdi.SqlConnection = ctx.SqlConnection;
			// Built from the same progress, connection and environment as the context; the catch
			// below uses it to write exceptions.
			ParamExportEdi.IEReplicateur = new IEReplicateur(ctx.ProgressTraitment, ctx.SqlConnection, ctx.RepEnvironment);

			this.SansBuffer = this._Configuration.SansBuffer;

			// Everything below logs under the "Exportation" scope, and SetLog points the
			// replicator's logging at the same log.
			using (ctx.UseLog("Exportation"))
			{
                ParamExportEdi.IEReplicateur.SetLog(ctx.Logs);
                ctx.Logs.Info(LoadPack.StringFormat("Exportation EDI automatique"));
                // Export fills both lists. Index i of masterFilePath is the full path whose plain
                // file name is filenames[i], as the copy loop below relies on.
                List<string> masterFilePath = new List<string>();
                List<string> filenames = new List<string>();

				try
				{

					// A TypeExportEdit value without a case here leaves this null. The access at
					// the next step then throws, and the catch at the end logs the exception, so
					// each new export type needs its own case.
					ExportateurEDI exportateurEDI = null;

					switch (this._Configuration.TypeExportEdit)

					{
						case TypeExportEdit.Invrpt_35:
							exportateurEDI = new ExportateurInvrpt35(ParamExportEdi, LastExecutionWithoutError);
							break;

						case TypeExportEdit.Invrpt_35_Stock:
							exportateurEDI = new ExportateurInvrpt35_stock(ParamExportEdi, LastExecutionWithoutError);
							break;

						case TypeExportEdit.Invrpt_35VFEurope:
							exportateurEDI = new ExportateurInvrpt35VFEurope(ParamExportEdi, LastExecutionWithoutError);
							break;
						case TypeExportEdit.Invrpt_35Bestseller:
							exportateurEDI = new ExportateurInvrpt35Bestseller(ParamExportEdi, LastExecutionWithoutError);
							break;
						case TypeExportEdit.Invrpt_35Bestseller2010:
							exportateurEDI = new ExportateurInvrpt35Bestseller2010(ParamExportEdi, this.LastExecutionWithoutError);
							break;
						case TypeExportEdit.Slsrpt:
							exportateurEDI = new ExporteurSlsrpt(ParamExportEdi, LastExecutionWithoutError);
							break;
						case TypeExportEdit.Slsrpt_35Bestseller2010:
							exportateurEDI = new ExporteurSlsrptBestseller2010(ParamExportEdi, LastExecutionWithoutError);
							break;
						case TypeExportEdit.Slsrpt_35Steetone:
							exportateurEDI = new ExporteurSlsrptSteetone(ParamExportEdi, LastExecutionWithoutError);
							break;
						case TypeExportEdit.SlsrptVFEurope:
							exportateurEDI = new ExporteurSlsrptVFEurope(ParamExportEdi, LastExecutionWithoutError);
							break;
						case TypeExportEdit.SlsrptETAM:
							exportateurEDI = new ExporteurSlsrpETAM(ParamExportEdi, LastExecutionWithoutError);
							break;
						case TypeExportEdit.RecadvETAM:
							exportateurEDI = new ExporteurRecadvETAM(ParamExportEdi, LastExecutionWithoutError);
							break;
						case TypeExportEdit.SlsrptEsprit:
							exportateurEDI = new ExporteurSlsrptEsprit(ParamExportEdi, LastExecutionWithoutError);
							break;
						case TypeExportEdit.Invrpt_35Esprit:
							exportateurEDI = new ExportateurInvrpt35Esprit(ParamExportEdi, LastExecutionWithoutError);
							break;
					}

					// Copied before Export runs, and reused below to decide whether mailed lines
					// keep their line breaks.
					exportateurEDI.RetourAlaLigne = _Configuration.RetourAlaLigne;

					exportateurEDI.Export(ctx, masterFilePath, filenames);

					foreach (string file in filenames)
					{
						// One audit entry per produced file name, written before any delivery.
						ctx.Logs.NF525.Audit110_ExportationDonnees(String.Format("Exportation : {0} dans le fichier : {1}", _Configuration.TypeExportEdit.ReturnDescription(), file));
					}

					// Per-file mailing is used only when MessageEdi is set and the URL protocol
					// begins with "email"; otherwise the attachment path below is taken.
					if (_Configuration.MessageEdi && _Configuration.URL.Protocol.IndexOf("email") == 0)
					{
						// les fichiers tmp d'export sont supprimé, il faut tout recopier dans le repertoire tmp d'execution
						string repertoirev2Web = ctx.TmpExePath.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar + "update-" + NoTache;
						System.IO.Directory.CreateDirectory(repertoirev2Web);

						for (int i = 0; i < masterFilePath.Count; i++)
						{
							// Empty path entries are skipped, so their file name gets no copy.
							if (masterFilePath[i] != "")
							{
								try
								{
									// Removes any earlier copy first, since File.Copy without
									// overwrite throws if the target exists; a failed delete is
									// ignored.
									System.IO.File.Delete(repertoirev2Web + System.IO.Path.DirectorySeparatorChar + filenames[i]);
								}
								catch
								{
								}

								System.IO.File.Copy(masterFilePath[i], repertoirev2Web + System.IO.Path.DirectorySeparatorChar + filenames[i]);
								// Checking cancellation after each copy lets a cancel request stop
								// the loop between files.
								ctx.ProgressTraitment.CancelCheck();
							}
						}

						// Lists every file in the directory, not only those just copied, so
						// anything left there is mailed too.
						string[] File = System.IO.Directory.GetFiles(repertoirev2Web);
						ctx.ProgressTraitment.CancelCheck();

						foreach (string s in File)
						{
							FileInfo fi = new FileInfo(s);

							// Empty files are audited as empty, then neither mailed nor deleted.
							if (fi.Length <= 0)
							{
								ctx.Logs.NF525.Audit110_ExportationDonnees(String.Format("Exportation : {0} dans le fichier : {1} est vide", _Configuration.TypeExportEdit.ReturnDescription(), s));
								continue;

							}

							UMessage uMessage = new UMessage();
							uMessage.Encoding = Encoding.ASCII;
							uMessage.BigBodyIsHTML = false;
							uMessage.FTP_URL = _Configuration.URL;
							// Subject is the configured subject, a space, then the file name, e.g.
							// "Stock" and "inv.txt" give "Stock inv.txt".
							uMessage.Subject = _Configuration.EmailSubject + " " + fi.Name;
							// Addresses are separated by ';' and each piece is trimmed before
							// being added.
							foreach (string sr in _Configuration.EmailAddress.Split(new char[] { ';' }))
							{
								uMessage.AddRecipient(sr.Trim());
							}

							StringBuilder txt = new StringBuilder();
							StreamReader sr2 = new StreamReader(s);

							try
							{
								// With RetourAlaLigne each line keeps a line break; otherwise
								// lines are joined with no separator, so "A" and "B" become "AB".
								while (!sr2.EndOfStream)
								{
									if (_Configuration.RetourAlaLigne)
									{
										txt.AppendLine(sr2.ReadLine());
									}
									else
									{
										txt.Append(sr2.ReadLine());
									}
								}
							}
							finally
							{
								// Closes the reader even when reading fails.
								sr2.Close();
							}

							uMessage.BigBody = txt.ToString();
							uMessage.Send(ctx);

							try
							{
								// Deleting after sending keeps the next GetFiles on this reused
								// directory from picking the file up again; a failed delete is
								// ignored.
								System.IO.File.Delete(s);
							}
							catch { /*suppression échouée*/ }
						}
					}
					else
					{
						#region EMail
						//Email
						bool SaveFic = false;
						int SizeOK = 0;
						// SizeOK counts non-empty files; each empty one is audited and not
						// counted.
						foreach (string file in masterFilePath)
						{
							if (new FileInfo(file).Length <= 0)
							{
								ctx.Logs.NF525.Audit110_ExportationDonnees(String.Format("Exportation : {0} dans le fichier : {1} est vide", _Configuration.TypeExportEdit.ReturnDescription(), file));
								continue;
							}
							SizeOK++;
						}

						StringBuilder hmtl1 = new StringBuilder();

						hmtl1.AppendLine("<p class=\"hello\">");
						hmtl1.AppendLine(LoadPack.Translate("Bonjour,"));
						hmtl1.AppendLine("</p>");
						hmtl1.AppendLine("<p>");
						hmtl1.AppendLine(LoadPack.StringFormat("Vous recevez ce message car vous êtes marqué comme étant le destinataire d'une tâche automatisée {0} consistant à produire un export de données.", LoadPack.ProductName));
						hmtl1.AppendLine("</p>");
						hmtl1.AppendLine("<p>");

						// The body text depends on whether at least one non-empty file exists.
						if (SizeOK > 0)
							hmtl1.AppendLine(LoadPack.Translate("Cette exportation étant terminée, vous en trouverez, jointe à ce message électronique, une copie au format CSV."));
						else
							hmtl1.AppendLine(LoadPack.Translate("Cette exportation étant terminée, mais n'a produit aucune donnée exportable."));

						hmtl1.AppendLine("</p>");
						hmtl1.AppendLine("<p class=\"sign\">");
						hmtl1.AppendLine(LoadPack.Translate("Le robot de tâches automatisées."));
						hmtl1.AppendLine("</p>");

						#region Log

						string Sujet = this._Configuration.EmailSubject;
						// An empty configured subject is replaced by a translated default.
						if (Sujet == string.Empty)
							Sujet = LoadPack.Translate("Exportation de données EDI terminée");
						#endregion

						#region Send Mail
						// Mail goes out only when SizeOK is positive; the full path and name
						// arrays are passed, empty files included, with SaveFic false.
						if (SizeOK > 0)
							SendFiles(ctx, _Configuration.URL, _Configuration.EmailAddress, NoProfil, "", Sujet, hmtl1.ToString(), masterFilePath.ToArray(), filenames.ToArray(), true, SaveFic);

						#endregion
					}
					#endregion

					// Keyed by store number; each value collects the update instructions to
					// replicate to that store.
					Dictionary<long, Instructions> exportMultiStores = new Dictionary<long, Instructions>();

					switch (this._Configuration.TypeExportEdit)
					{
						case TypeExportEdit.SlsrptETAM:
							// Each sale header returned by the ETAM sales exporter yields an
							// update setting flag to 1 on entvte for its No_Ent. Example: sales 10
							// and 11 at store 3 and 12 at store 5 give two batches, store 3 with
							// two updates and store 5 with one.
							foreach (KeyValuePair<long, ExporteurRecadvETAM.InfoReplique> noentvte_to_magasin in ((ExporteurSlsrpETAM)exportateurEDI).HEntVte)
							{
								if (!exportMultiStores.ContainsKey(noentvte_to_magasin.Value.No_Magasin))
								{
									exportMultiStores.Add(noentvte_to_magasin.Value.No_Magasin, new Instructions());
								}
								exportMultiStores[noentvte_to_magasin.Value.No_Magasin].Add(new InsUpdateMagic("entvte", new RepGestionBase.Replication.Field("flag", 1), noentvte_to_magasin.Value.No_Ent.ToString()));
							}
							break;
						case TypeExportEdit.RecadvETAM:
							// Same grouping for order headers, setting flag2 to 1 on entcde
							// instead.
							foreach (KeyValuePair<long, ExporteurRecadvETAM.InfoReplique> noentvte_to_magasin in ((ExporteurRecadvETAM)exportateurEDI).HEntCde)
							{
								if (!exportMultiStores.ContainsKey(noentvte_to_magasin.Value.No_Magasin))
								{
									exportMultiStores.Add(noentvte_to_magasin.Value.No_Magasin, new Instructions());
								}
								exportMultiStores[noentvte_to_magasin.Value.No_Magasin].Add(new InsUpdateMagic("entcde", new RepGestionBase.Replication.Field("flag2", 1), noentvte_to_magasin.Value.No_Ent.ToString()));
							}
							break;
					}
					if (exportMultiStores.Count > 0)
					{
						foreach (KeyValuePair<long, Instructions> store in exportMultiStores)
						{
							// One replication job per store, with the store number as the single
							// target string.
							ctx.SendToReplicateur(store.Value, RepPriorities.Normal, JobTypes.Templace, new string[] { store.Key.ToString() });
						}
					}
				}
				catch (Exception ex)
				{
					// Any exception from exporter choice through replication lands here; execution
					// still reaches the status check and the closing log lines.
					ParamExportEdi.IEReplicateur.WriteException(ex);
				}
                // A warning alone is enough to report the run as failed.
                if (ctx.Logs.HasErrors || ctx.Logs.HasWarning)
                    OutArgs.IsError = true;
                ctx.Logs.Info(LoadPack.StringFormat("Fin du traitement"));
                // Appends a link to this run's logs to the outgoing message.
                OutArgs.Message += TemplateObjet.API.SUlogInfo.GetLien(ctx.Logs);
              
			}

		}
	}
	}

#pragma warning restore 1591 // réactive l'obligation de documentation en XML

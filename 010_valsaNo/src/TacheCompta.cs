/*
 * Runs a scheduled accounting export. It writes the header chosen by the configured format, then
 * each configured journal, into a temporary file, mails that file, and asks the replicator to set
 * the compta flag for every key of Data.DicEnt. The journal classes share one Data object that
 * carries the configuration, progress tracker, output stream, SQL connection and user parameters.
 * The stream is closed before the mail is built, and the database updates are sent only after the
 * mail call returns. The temporary file is deleted in every case, and any exception is reported
 * through the output arguments instead of being thrown.
 */
using System;
using System.Text;
using System.IO;
using System.ComponentModel;

using RepCommon;
using RepGestionBase;
using NetworkLayer.Comm;
using NetworkLayer.Utilitaires;
using LoadResources;

using ralrifen_Systeme.Utilitaire;

using Replication = RepGestionBase.Replication;

namespace valsaNo
{
	public class TacheCompta : CronTacheWithArgs<CronArgsCompta>
	{
		/// <summary>
		/// Constructeur de la tache
		/// </summary>
		public TacheCompta()
		{
		}

		/// <summary>
		/// Failure is reported only through OutArgs: IsError starts false, and the outer catch sets
		/// it to true with the full exception text.
		/// </summary>
		protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
		{
			OutArgs.IsError = false;

			try
			{
				// This cast and the ContexteMetier casts below throw if the context has another
				// type, and the outer catch turns that into an error result.
				VNWDaemon daemon = (VNWDaemon)ctx.Daemon;

				//récupération d'un nom de fichier de travail unique
				String Filename = daemon.GetNewTmpFilename();
				// This try makes sure the temporary file is deleted even if writing, mailing or
				// the database update fails.
				try
				{
					//StreamWriter de travail
					StreamWriter StreamOut = null;
					// When UTF8 is set the file is written as UTF-8; otherwise the system default
					// encoding is used.
					if(_Configuration.UTF8)
						StreamOut = new StreamWriter(Filename, false, Encoding.UTF8);
					else
						StreamOut = new StreamWriter(Filename, false, Encoding.Default);

					//données de traitement
					Data data = new Data();
					data.CronArgsCompta = _Configuration;
					data.CronTraitment = ((ContexteMetier)ctx).ProgressTraitment;
					data.Flux = StreamOut;
					data.SqlConnection = ctx.SqlConnection;
					data.UserParams = ((ContexteMetier)ctx).UserParams;

					try
					{
						//stockage d'une entête
						if(data.CronArgsCompta.Entete)
						{
							switch(data.CronArgsCompta.Format)
							{
								// QuadraCOMPTA writes no header line even when Entete is set.
								case FormatCompta.QuadraCOMPTA:
									break;
								// PGI uses the same semicolon header as Normal.
								case FormatCompta.PGI:
								case FormatCompta.Normal:
									data.Flux.WriteLine(Data.GetTextASCII(LoadPack.Translate("Journal;Date;Jour;npiece;Libellé;Compte;Crédit;Débit;Info1;Info2;Info3")));
									break;
								case FormatCompta.EBP:
									//Compteur ligne,Date,Journal,Compte,,Libellé,"",Montant,Sens,,Monnaies
									data.Flux.WriteLine(Data.GetTextASCII(LoadPack.Translate("Compteur ligne,Date,Journal,Compte,,Libellé,\"\",Montant,Sens,,Monnaies")));
									break;
							}
						}
						
						//stockage de journaux de traitement
						ExportJournal journal = null;
						// Journals run in the order they are listed in the configuration, and all
						// of them append to the same stream; a journal listed twice runs twice.
						foreach(JournauxCompta journaux in _Configuration.ListJournaux)
						{
							switch(journaux)
							{
								case JournauxCompta.VenteClient :
									journal = new JVenteClient(data);
									break;
								case JournauxCompta.Frais :
									journal = new JFrais(data);
									break;
								case JournauxCompta.ReglementClient :
									journal = new JReglementClient(data);
									break;
								case JournauxCompta.VenteSimple :
									journal = new JVenteSimple(data);
									break;
								case JournauxCompta.Espece :
									journal = new JEspece(data);
									break;
								case JournauxCompta.Remise :
									journal = new JRemise(data);
									break;
								default:
									// Unknown values are skipped, so Traitement is never called on
									// a null journal or on the journal from the previous
									// iteration.
									continue;
							}

							journal.Traitement();
						}
					}
					finally
					{
						//finalisation du fichier
						StreamOut.Close();
					}

					//envoi du fichier
					
					//préparation du message
					StringBuilder Message = new StringBuilder();
					Message.AppendLine("<p class=\"hello\">");
					Message.AppendLine(LoadPack.Translate("Bonjour," ));
					Message.AppendLine("</p>");
					Message.AppendLine("<p>");
					Message.AppendLine(LoadPack.StringFormat("Vous recevez ce message car vous êtes marqué comme étant le destinataire d'une tâche automatisée {0} consistant à produire un export de données de comptabilité."
									, LoadPack.ProductName));
					Message.AppendLine("</p>");
					Message.AppendLine("<p>");
					Message.AppendLine(LoadPack.Translate("Cette exportation étant terminée, vous en trouverez, jointe à ce message électronique, une copie au format CSV.") );
					Message.AppendLine("</p>");
					Message.AppendLine("<p class=\"sign\">");
					Message.AppendLine(LoadPack.Translate("Le robot de tâches automatisées."));
					Message.AppendLine("</p>");

					//définition du sujet
					String subject = _Configuration.EmailSubject;
					if(subject == "")
						subject = LoadPack.Translate("Exportation de données de comptabilité terminée");

					//définition du nom du fichier
					String filename = String.Format("Compta-{0:yyyyMMdd-HHmmss}.{1}", DateTime.Now, data.CronArgsCompta.Extension);
					// A configured FileName is used as a format string, with {0} as the current
					// time and {1} as the extension, so "Export-{0:yyyyMMdd}.{1}" puts the date
					// and the extension in the name.
					if(data.CronArgsCompta.FileName!="")
						filename = String.Format(data.CronArgsCompta.FileName, DateTime.Now, data.CronArgsCompta.Extension);

					// The temporary path and the attachment name are passed as parallel
					// one-element arrays.
					SendFiles(ctx, _Configuration.URL, _Configuration.EmailAddress, NoProfil, "", subject, Message.ToString(), 
								new String[] {Filename}, new String[] {filename}, false, false);
					
					//définition des instructions de modification en base de données
					Replication.Instructions instructions = new Replication.Instructions();
					foreach(String notation in data.DicEnt.Keys)
					{
						// A key such as "v-12" gives table entvte and id 12, while keys starting
						// with "l" map to entmvt.
						String[] ids = notation.Split(new char[] {'-'});
						String TableName = "";
						switch(ids[0])
						{
							case "v":
								TableName = "entvte";
								break;
							case "l":
								TableName = "entmvt";
								break;
						}
					
						// Each key produces one update that sets compta to true on the row with
						// that id.
						instructions.Add(new Replication.InstructionUpdate(TableName, new Replication.Field[] {new Replication.Field("compta", true)}, ids[1]));
					}

					//connexion et envoi des instructions (mode local)
					this.SendToReplicateur(ctx, instructions);
				}
				finally
				{
					//suppression du fichier de travail
					System.IO.File.Delete(Filename);
				}
			}
			catch(Exception E)
			{
				OutArgs.IsError = true;
				OutArgs.Message = E.ToString();
			}
		}

		/// <summary>
		/// Wraps the instructions in a single operation and processes it on this context in the
		/// push-to-server direction; Run ignores the returned value.
		/// </summary>
		public Replication.NoReturns SendToReplicateur(ContexteReplicateur ctx, Replication.Instructions Instructions)
		{
			//préparation de l'opération
			Replication.Operation ope = new Replication.Operation();
			
			//ajout des instructions
			ope.Instructions.Add(Instructions);
			
			//traitement de l'opération sur ce replicateur
			return ope.TraitementOperation(ctx, null, RepGestionBase.Replication.RepJob.OperationWay.PushDatasToServer);
		}
	}

	public enum FormatCompta
	{
		/// <summary>
		/// The Description attributes give the display name of each format.
		/// </summary>
		[Description("Normal")]
		Normal,
		[Description("EBP")]
		EBP,
		[Description("QuadraCOMPTA")]
		QuadraCOMPTA,
		// Semicolon layout of Normal with the date written ddMMyyyy (set by the settings panel).
		[Description("PGI")]
		PGI
	}
}

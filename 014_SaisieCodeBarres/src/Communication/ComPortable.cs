/*
 * Finds a handheld barcode terminal on the serial ports, receives its captured data (or sends it
 * the code table) and turns that data into database instructions. Communication opens each serial
 * port that is not excluded by the user's filter and sets it up for the terminal type. It starts
 * one probe thread per port, which sends READ and waits for ACK, plus a thread that watches for
 * user cancellation, and WaitAny decides which port wins. On the winning port, numbered and
 * checksummed blocks are acknowledged into a temporary file, which is then parsed by line position
 * into replication instructions sent in batches through _Enregistrement. A static lock serialises
 * whole sessions, while the wait handles are instance fields rebuilt on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using DesignProgress;
using LoadResources;
using logger;
using Parametre;
using Port;
using RepCommon;
using static RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;

namespace SaisieCodeBarres.Communication
{
	/// <summary>
	/// Gestion de la communication avec le portable
	/// </summary>
	internal class ComPortable
	{
		/// <summary>
		/// Protocol keywords exchanged with the terminal; the terminator is a carriage return, the
		/// same byte 13 that every ReadTo call here is given as its end marker.
		/// </summary>
		public ComPortable()
		{
			_Read = "READ";
            _Ack = "ACK";
            _Ternimal = '\r'.ToString();
            _Over = "OVER";
            _Nak = "NAK";
        }

		/// <summary>
		/// listErreur collects a running trace of the session. When No_Entete is given, every line
		/// is attached to that existing header instead of creating one. When typeChoisi is given,
		/// the file's header must match it. On success the file type and header number are left in
		/// ProgressTraitment.ContextReturnData.
		/// </summary>
		public void Comunication(ContexteMetier ContexteMetier, TypePortableInv typeportable, long? No_Entete, List<string> listErreur, ListeSaisie.ListeSaisieType? typeChoisi = null)
		{
			listErreur.Add("Démarrage de la communication ...");
			lock (_Mutex)
			{
				// The filter is a semicolon-separated list, lowercased, with blank entries
				// dropped. Port names are lowercased at the comparison below, so "COM3" in the
				// parameter excludes port "com3". Kept entries are not trimmed, so they are
				// compared exactly as written.
				List<string> listFiltre = Enumerable.ToList<string>(Enumerable.Where<string>((IEnumerable<string>)ContexteMetier.UserParams.GetString("ParamsFiltrePort").ToLower().Split(';'), (f) => f.Trim() != ""));
				listErreur.Add("Filtre des ports : " + String.Join(" ; ", listFiltre));
				List<RS232> listport = new List<RS232>();
				try
				{
					var ports = SerialPort.GetPortNames();
                    foreach (string Port in ports)
					{
						if (!listFiltre.Contains(Port.ToLower()))
						{
							RS232 port = new RS232();
							// A 5 second read timeout bounds every ReadTo on this port; a timeout
							// in the transfer loop is answered with NAK.
							port.SerialPort.ReceivedBytesThreshold = 1;
							port.SerialPort.ReadTimeout = 5000;
							listErreur.Add("Init du port : " + Port);
							port.SerialPort.PortName = Port;
							switch (typeportable)
							{
								// An unknown type returns before any probe starts. Ports already
								// opened are still closed by the outer finally. OPN_2001 types
								// throw instead.
								default:
									return;
								case TypePortableInv.OPL_97xx:
								case TypePortableInv.OPH_10xx:
								case TypePortableInv.OPH_1005:
									port.SerialPort.BaudRate = 19200;
									port.SerialPort.DataBits = 8;
									port.SerialPort.Parity = Parity.None;
									port.SerialPort.StopBits = StopBits.One;
									break;
								case TypePortableInv.OPN_2001:
								case TypePortableInv.OPN_2001_WebApp:
									throw new NotSupportedException();
								case TypePortableInv.PHL1700:
								case TypePortableInv.PHL1700IRDA:
									port.SerialPort.BaudRate = 9600;
									port.SerialPort.DataBits = 8;
									port.SerialPort.Parity = Parity.None;
									port.SerialPort.StopBits = StopBits.One;
									break;
								case TypePortableInv.PHL2700:
									port.SerialPort.BaudRate = 19200;
									port.SerialPort.DataBits = 8;
									port.SerialPort.Parity = Parity.None;
									port.SerialPort.StopBits = StopBits.One;
									break;
								case TypePortableInv.CPT711:
								case TypePortableInv.CPT720:
									port.SerialPort.BaudRate = 115200;
									port.SerialPort.DataBits = 8;
									port.SerialPort.Parity = Parity.None;
									port.SerialPort.StopBits = StopBits.One;
									break;
								case TypePortableInv.CPT8000:
									port.SerialPort.BaudRate = 115200;
									port.SerialPort.DataBits = 8;
									port.SerialPort.Parity = Parity.None;
									port.SerialPort.StopBits = StopBits.One;
									break;
							}
							// A port that fails to open is closed, quietly skipped and never
							// added, so listport holds only open ports.
							try
							{
								port.Open();
								listport.Add(port);
							}
							catch
							{
								try
								{
									port.Close();
								}
								catch
								{
								}
							}
						}
					}
					// This is reached when every port was filtered out or failed to open.
					if (listport.Count == 0)
					{
						listErreur.Add("Aucun port série disponible");
						throw new UEG_Exception(16777359);
					}
					// Each event is tied to its port in listport order and the cancel event takes
					// the last slot. A WaitAny index below listport.Count is therefore the index
					// of the answering port, and listport.Count means the user cancelled.
					_DicAutoEvent = new Dictionary<SerialPort, AutoResetEvent>();
					AutoResetEvent[] AARe = new AutoResetEvent[listport.Count + 1];
					int i = 0;
					foreach (RS232 lRs232 in listport)
					{
						AARe[i] = new AutoResetEvent(initialState: false);
						_DicAutoEvent.Add(lRs232.SerialPort, AARe[i]);
						i++;
					}
					AARe[AARe.Length - 1] = (_AutoResetEventCancel = new AutoResetEvent(initialState: false));
					List<Thread> ListOfThread = new List<Thread>();
					foreach (RS232 lRs232 in listport)
					{
						Thread th = new Thread(_ThreadStart);
						ListOfThread.Add(th);
						th.Start(new object[] { lRs232.SerialPort, typeportable });
					}
					Thread threadCancel = new Thread(_ThreadStartCancel);
					threadCancel.Start(ContexteMetier.ProgressTraitment);
					// Waits at most 60 seconds. If several ports answer, the lowest index wins; on
					// timeout WaitAny returns WaitHandle.WaitTimeout.
					var index = WaitHandle.WaitAny(AARe, 60000, true);
					int nbBloque = 0;
					if (index >= 0 && index < listport.Count)
					{
						listErreur.Add("Communication établie sur le port : " + listport[index].SerialPort.PortName);
						// Every probe thread is aborted, the winner's too, since it has already
						// signalled. Only the losing ports are closed; the winner stays open for
						// the transfer.
						for (int j = 0; j < ListOfThread.Count; j++)
						{
							if (index != j)
							{
								try
								{
									listport[j].Close();
								}
								finally
								{
									ListOfThread[j].Abort();
								}
							}
							else
							{
								ListOfThread[j].Abort();
							}
						}
						// NbEnvoieMessage counts consecutive failed attempts and is reset on every
						// accepted block. SequenceNo is the expected first byte of the next block
						// and cycles 0 to 9.
						int NbEnvoieMessage = 0;
						uint SequenceNo = 0u;
						bool isEnd = false;
						string FileTemp = Path.GetTempFileName();
						listErreur.Add("ouverture du fichier temporaire : " + FileTemp);
						try
						{
							int etape = 0;
							using (StreamWriter streamWriter = new StreamWriter(FileTemp, append: true))
							{
								// The loop only ends after three failed attempts in a row.
								// Receiving OVER sets isEnd without breaking, and so does every
								// pass in step 1, so after OVER or an EAN download three more
								// passes still run.
								while (NbEnvoieMessage < 3)
								{
									NbEnvoieMessage++;
									List<byte> listByte = null;
									bool done = false;
									try
									{
										ContexteMetier.ProgressTraitment.CancelCheck();
										switch (etape)
										{
											case 0:
												listErreur.Add("Read " + NbEnvoieMessage);
                                                Thread.Sleep(60);
												listByte = UtilPlus.ReadTo(listport[index].SerialPort, 13);

                                                listErreur.Add("Reçu : " + UtilPlus.ConvertChaineCommande(listByte));

                                                // Checks run in this order: OVER, then empty block,
                                                // then sequence byte, then checksum. Each failure
                                                // sends NAK and costs one attempt. On an accepted
                                                // block ACK is sent and the sequence advances, for
                                                // example 9 wraps to 0.
                                                if (UtilPlus.ConvertChaineCommande(listByte).IndexOf(_Over) == 0)
                                                {
                                                    listErreur.Add("Over");
                                                    isEnd = true;
                                                }
                                                else if (listByte.Count == 0)
                                                {
                                                    listErreur.Add("Vide");
                                                    listport[index].Write(_Nak + _Ternimal);
                                                }
                                                else if (listByte[0] != SequenceNo)
                                                {
                                                    listErreur.Add("Mauvais numéro de séquence " + listByte[0] + " " + SequenceNo);
                                                    listport[index].Write(_Nak + _Ternimal);
                                                }
                                                else if (!UtilPlus.CheckSum(listByte))
                                                {
                                                    listErreur.Add("Mauvais checksum");
                                                    listport[index].Write(_Nak + _Ternimal);
                                                }
                                                else
                                                {
                                                    listport[index].Write(_Ack + _Ternimal);
                                                    listErreur.Add("Ack");
                                                    done = true;
                                                    SequenceNo = (SequenceNo + 1) % 10;
                                                    NbEnvoieMessage = 0;
                                                }
                                                break;
											case 1:
												isEnd = true;
												break;
										}
									}
									catch (TimeoutException)
									{
										listport[index].Write(_Nak + _Ternimal);
									}
									if (!done)
									{
										continue;
									}
									// The first accepted block is the header. INV, TRA and LIV are
									// a three-letter prefix followed by a count, RF is two letters
									// followed by a count. For example "INV125" gives cptmax 125
									// and keeps only "INV" as the line written to the file.
									string Currentlien = UtilPlus.ConvertChaine(listByte);
									listErreur.Add("Bloque : " + Currentlien);
									if (nbBloque == 0)
									{
										int cptmax = 0;
										if (Currentlien.ToUpper().IndexOf("INV") == 0)
										{
											cptmax = Convert.ToInt32(Currentlien.Substring(3, Currentlien.Length - 3));
											Currentlien = Currentlien.Substring(0, 3).ToUpper();
										}
										else if (Currentlien.ToUpper().IndexOf("TRA") == 0)
										{
											cptmax = Convert.ToInt32(Currentlien.Substring(3, Currentlien.Length - 3));
											Currentlien = Currentlien.Substring(0, 3).ToUpper();
										}
										else if (Currentlien.ToUpper().IndexOf("LIV") == 0)
										{
											cptmax = Convert.ToInt32(Currentlien.Substring(3, Currentlien.Length - 3));
											Currentlien = Currentlien.Substring(0, 3).ToUpper();
										}
										else if (Currentlien.ToUpper().IndexOf("RF") == 0)
										{
											cptmax = Convert.ToInt32(Currentlien.Substring(2, Currentlien.Length - 2));
											Currentlien = Currentlien.Substring(0, 2).ToUpper();
										}
										else if (Currentlien.ToUpper().IndexOf("EAN") == 0)
										{
											// For an EAN header the direction reverses and step 1
											// makes the following passes only mark the end. The
											// first query sends the row count plus one as ASCII
											// digits in its own block, for example 4999 rows sends
											// "5000". It then opens a new block holding only the
											// next sequence byte.
											etape = 1;
											Currentlien = Currentlien.Substring(0, 3).ToUpper();
											ContexteMetier.SQLReader("SELECT count(*) FROM code ", delegate(SQLReaderResult data)
											{
												SequenceNo = (SequenceNo + 1) % 10;
												listByte.Clear();
												listByte.Add((byte)SequenceNo);
												cptmax = data.DataReader.GetInt32(0) + 1;
												string text = cptmax.ToString();
												for (int pos = 0; pos < text.Length; pos++)
												{
													char c = text[pos];
													listByte.Add((byte)c);
												}
												PosteSurPortable(listByte, listport[index]);
												SequenceNo = (SequenceNo + 1) % 10;
												listByte.Clear();
												listByte.Add((byte)SequenceNo);
												ContexteMetier.ProgressTraitment.Stats.ChangeToStep(1, cptmax);
												ContexteMetier.ProgressTraitment.Stats[1].Description = LoadPack.StringFormat("Communication sur le port : {0}", listport[index].SerialPort.PortName);
												ContexteMetier.ProgressTraitment.Stats.Invalidate();
											});
											int nbBar = 0;
											// Each row becomes 10 bytes: the code left-padded to
											// 14 digits packs into 7 bytes, and the stock, clamped
											// to 0..999999 and written as 6 digits, packs into 3.
											// After 10 rows the block (sequence byte, 100 data
											// bytes, checksum) is sent and a new one is started.
											ContexteMetier.SQLReader(string.Format("SELECT distinct code::decimal, a.stock FROM code AS c LEFT JOIN critcode AS cc ON(cc.no_code = c.no_code) LEFT JOIN article AS a ON(cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille AND a.no_magasin = {0}) WHERE type = 0 or type = 1 or type = 14 or type = 16 ORDER BY code::decimal", 16384), delegate(SQLReaderResult data)
											{
												ComparteDecimal(listByte, data.DataReader.GetString(0).Trim().PadLeft(14, '0'));
												int stock = data.DataReader.GetInt32(1);
												if (stock > 999999)
												{
													stock = 999999;
												}
												if (stock < 0)
												{
													stock = 0;
												}
												ComparteDecimal(listByte, String.Format("{0:000000}", stock));
												nbBar++;
												if (nbBar >= 10)
												{
													PosteSurPortable(listByte, listport[index]);
													SequenceNo = (SequenceNo + 1) % 10;
													listByte.Clear();
													listByte.Add((byte)SequenceNo);
													nbBar = 0;
												}
												ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
											});
											Thread.Sleep(1);
											// A final partial block is sent only if it holds more
											// than its sequence byte; OVER then tells the terminal
											// the download is complete.
											if (listByte.Count() > 1)
											{
												PosteSurPortable(listByte, listport[index]);
											}
											listport[index].Write(_Over + _Ternimal);
										}
										else
										{
											throw new UEG_Exception(16777340, LoadPack.Translate("Fichier incompatible"));
										}
										// The progress total is set from the header count; the EAN
										// path reaches here with cptmax from its own count query.
										ContexteMetier.ProgressTraitment.Stats.ChangeToStep(1, cptmax + 8);
										ContexteMetier.ProgressTraitment.Stats[1].Description = LoadPack.StringFormat("Communication sur le port : {0}", listport[index].SerialPort.PortName);
										ContexteMetier.ProgressTraitment.Stats.Invalidate();
									}
									streamWriter.WriteLine(Currentlien);
                                    nbBloque++;
									ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
								}
							}
							// The file is parsed only if OVER was received or the EAN path ran.
							// Otherwise it is deleted with nothing imported and no error raised.
							if (isEnd)
							{
								listErreur.Add("Fin de communication");
								ContexteMetier.ProgressTraitment.Stats.ChangeToStep(2, nbBloque);
								using (StreamReader lecture = new StreamReader(FileTemp))
								{
									// "%nil%" is what _LectureMagasin returns for an unknown or
									// non-numeric store code, and it is also the value used before
									// any store line is read.
									int type = -1;
									DateTime DateR = DateTime.MinValue;
									string CodeF = "";
									string NoMagasin = "%nil%";
									string NoMagasin2 = "%nil%";
									string NoMagasin3 = "%nil%";
									string NoIntEnt = "";
									if (No_Entete.HasValue)
									{
										NoIntEnt = No_Entete.ToString();
									}
									Instructions Inst = new Instructions();
									int cpbin = 0;
									int noLigne = 0;
									while (!lecture.EndOfStream)
									{
										ContexteMetier.ProgressTraitment.CancelCheck();
										string ligne = lecture.ReadLine();
										ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
										switch (noLigne)
										{
											case 0:
												switch (ligne)
												{
													case "INV":
														type = 0;
														if (typeChoisi.HasValue && typeChoisi.GetValueOrDefault() != ListeSaisie.ListeSaisieType.Inventaire)
														{
															throw new UEG_Exception(16777340, LoadPack.Translate("Fichier incompatible"));
														}
														break;
													case "TRA":
														type = 1;
														if (typeChoisi.HasValue && typeChoisi.GetValueOrDefault() != ListeSaisie.ListeSaisieType.Transfert)
														{
															throw new UEG_Exception(16777340, LoadPack.Translate("Fichier incompatible"));
														}
														break;
													case "LIV":
														type = 2;
														if (typeChoisi.HasValue && typeChoisi.GetValueOrDefault() != ListeSaisie.ListeSaisieType.Reception)
														{
															throw new UEG_Exception(16777340, LoadPack.Translate("Fichier incompatible"));
														}
														break;
													case "RF":
														type = 3;
														if (typeChoisi.HasValue && typeChoisi.GetValueOrDefault() != ListeSaisie.ListeSaisieType.RetourFournisseur)
														{
															throw new UEG_Exception(16777340, LoadPack.Translate("Fichier incompatible"));
														}
														break;
													case "EAN":
														type = 4;
														// EAN files carry no entry lines for any list type,
														// so any chosen type rejects them.
														if (typeChoisi.HasValue)
														{
															throw new UEG_Exception(16777340, LoadPack.Translate("Fichier incompatible"));
														}
														break;
													default:
														throw new UEG_Exception(16777340, LoadPack.Translate("Fichier incompatible"));
												}
												break;
											case 1:
												try
												{
													DateR = FormatDate.GetDate(ligne);
												}
												catch (Exception e2)
												{
													throw new UEG_Exception(e2, 16777340, LoadPack.StringFormat("Fichier incompatible: {0} {1}", ligne, ligne.Trim().Length));
												}
												break;
											case 2:
												CodeF = ligne.Split('\0')[0];
												break;
											case 3:
												if (type != 1)
												{
													NoMagasin = _LectureMagasin(ContexteMetier, ligne);
												}
												break;
											default:
												if (noLigne == 4 && type != 0)
												{
													break;
												}
												if (!string.IsNullOrEmpty(ligne))
												{
													ligne = ligne.ToLower();
													// A line shaped like "d012c034" sets the source and
													// destination stores ("012" and "034") used by
													// transfer lines that follow it.
													if (ligne.Length >= 8 && ligne[0] == 'd' && ligne[4] == 'c' && FormatString.IsNumeric(ligne.Substring(1, 3)) && FormatString.IsNumeric(ligne.Substring(5, 3)))
													{
														NoMagasin2 = _LectureMagasin(ContexteMetier, ligne.Substring(1, 3));
														NoMagasin3 = _LectureMagasin(ContexteMetier, ligne.Substring(5, 3));
													}
													else
													{
														// Other lines are code and quantity separated by
														// 'q', for example "123456q5" gives code "123456"
														// and quantity 5. A line without 'q' is ignored. A
														// bad quantity logs a warning and the break leaves
														// the line switch, so that line is skipped.
														string[] listLg = ligne.ToLower().Split('q');
														if (listLg.Length > 1)
														{
															string Code = listLg[0];
															int Quantite = 0;
															try
															{
																Quantite = Convert.ToInt32(listLg[1]);
															}
															catch
															{
																ContexteMetier.Logs.Warning("Erreur quantité ! : " + listLg[1]);
																break;
															}
															switch (type)
															{
																// With no header number yet, the first record
																// creates the header instruction and carries the
																// first line. Later records are nested under it
																// until the first send returns a number. From then
																// on, each record is a top-level line instruction
																// tied to that number.
																case 0:
																	if (NoIntEnt == "")
																	{
																		if (Inst.Count == 0)
																		{
																			Inst.Add(GestionBase.Add.EntInvBar(CodeF, "%nil%", NoMagasin, DateR, Code, Quantite));
																		}
																		else
																		{
																			Inst[0].Instructions.Add(GestionBase.Add.InvCode(Code, Quantite, NoIntEnt));
																		}
																	}
																	else
																	{
																		Inst.Add(GestionBase.Add.InvCode(Code, Quantite, NoIntEnt));
																	}
																	break;
																case 1:
																	if (NoIntEnt == "")
																	{
																		if (Inst.Count == 0)
																		{
																			Inst.Add(norteRo.Metier.Mouvement.MetierMvt.EntTraBar(CodeF, Parametre.CurrentUser.Params.LocalComportement.CollectionDefaut, DateR, 1.0m, norteRo.Metier.Mouvement.MetierMvt.TypeUniversalMvt.EmissionTra, Code, Quantite, NoMagasin2, NoMagasin3));
																		}
																		else
																		{
																			Inst[0].Instructions.Add(norteRo.Metier.Mouvement.MetierMvt.TraCode(Code, Quantite, NoMagasin2, NoMagasin3, NoIntEnt));
																		}
																	}
																	else
																	{
																		Inst.Add(norteRo.Metier.Mouvement.MetierMvt.TraCode(Code, Quantite, NoMagasin2, NoMagasin3, NoIntEnt));
																	}
																	break;
																case 2:
																	if (NoIntEnt == "")
																	{
																		if (Inst.Count == 0)
																		{
																			Inst.Add(GestionBase.Add.EntRecBar(CodeF, Parametre.CurrentUser.Params.LocalComportement.CollectionDefaut, NoMagasin, DateR, 1.0m, OpRec.Livraison, Code, Quantite, 0.0m, 0.0m, new List<string>()));
																		}
																		else
																		{
																			Inst[0].Instructions.Add(GestionBase.Add.RecCode(Code, Quantite, 0.0m, 0.0m, NoIntEnt));
																		}
																	}
																	else
																	{
																		Inst.Add(GestionBase.Add.RecCode(Code, Quantite, 0.0m, 0.0m, NoIntEnt));
																	}
																	break;
																case 3:
																	if (NoIntEnt == "")
																	{
																		if (Inst.Count == 0)
																		{
																			Inst.Add(GestionBase.Add.EntMvtBar(CodeF, Parametre.CurrentUser.Params.LocalComportement.CollectionDefaut, NoMagasin, DateR, OpMvt.AjustementPositif, Code, Quantite));
																		}
																		else
																		{
																			Inst[0].Instructions.Add(GestionBase.Add.MvtCode(Code, Quantite, NoIntEnt));
																		}
																	}
																	else
																	{
																		Inst.Add(GestionBase.Add.MvtCode(Code, Quantite, NoIntEnt));
																	}
																	break;
															}
															cpbin++;
															// A batch is sent once more than 20 records have
															// accumulated, so every 21st record; cpbin is reset
															// inside _Enregistrement. EAN lines never add
															// instructions, so they never trigger a send.
															if (cpbin > 20 && Inst.Count > 0)
															{
																_Enregistrement(ContexteMetier, ref NoIntEnt, ref cpbin, Inst, type);
															}
														}
													}
												}
												break;
										}
										noLigne++;
									}
									// Sends whatever is left of the last batch; this is also the
									// send that yields the header number when there were 20
									// records or fewer.
									if (Inst.Count > 0)
									{
										_Enregistrement(ContexteMetier, ref NoIntEnt, ref cpbin, Inst, type);
									}
									// Once a header exists, one last instruction sets maj to 0 on
									// the header table matching the file type.
									if (NoIntEnt != "")
									{
										InstUpdateNoInterne InSt = null;
										switch (type)
										{
											case 0:
												InSt = new InstUpdateNoInterne("entinvbar", new Field[] { new Field("maj", 0) }, NoIntEnt);
												break;
											case 1:
												InSt = new InstUpdateNoInterne("enttrabar", new Field[] { new Field("maj", 0) }, NoIntEnt);
												break;
											case 2:
												InSt = new InstUpdateNoInterne("entrecbar", new Field[] { new Field("maj", 0) }, NoIntEnt);
												break;
											case 3:
												InSt = new InstUpdateNoInterne("entmvtbar", new Field[] { new Field("maj", 0) }, NoIntEnt);
												break;
										}
										Inst.Add(InSt);
										_Enregistrement(ContexteMetier, ref NoIntEnt, ref cpbin, Inst, type);
									}
									ContexteMetier.ProgressTraitment.ContextReturnData = new object[] { type, NoIntEnt };
								}
							}
						}
						finally
						{
							// The temporary file is deleted whether parsing succeeded, threw or
							// was skipped.
							File.Delete(FileTemp);
						}
					}
					else if (index != listport.Count)
					{
						throw new UEG_Exception(150995002);
					}
				}
				finally
				{
					// Ports already closed after the probe are closed again here along with the
					// winning port.
					foreach (RS232 lrs232 in listport)
					{
						lrs232.Close();
					}
				}
			}
		}

		/// <summary>
		/// Packs two decimal digits per byte, first digit in the high nibble, for example "12"
		/// gives 0x12. The string must have even length, which the 14- and 6-digit inputs
		/// guarantee.
		/// </summary>
		private void ComparteDecimal(List<byte> info, string code)
		{
			for (int x = 0; x < code.Length; x += 2)
			{
				char car1 = code[x];
				char car2 = code[x + 1];
				// Each digit's value is taken by subtracting '0' from its character.
				byte b = (byte)(((car1 - '0') << 4) + (car2 - '0'));
				info.Add(b);
			}
		}

        /// <summary>
        /// Appends the checksum to info in place, so callers clear the list before reusing it. The
        /// block is written up to 10 times until the reply starts with ACK; ten rejections raise
        /// TimeoutException, which aborts the transfer loop.
        /// </summary>
        private void PosteSurPortable(List<byte> info, RS232 rs232)
        {
            UtilPlus.AddCheckSum(info);
            int i;
            for (i = 0; i < 10; i++)
            {
                rs232.Write(info.ToArray());
                Thread.Sleep(10);
                List<byte> RespInput = UtilPlus.ReadTo(rs232.SerialPort, 13);
                if (UtilPlus.ConvertChaineCommande(RespInput).IndexOf(_Ack) == 0)
                {
                    break;
                }
            }
            if (i >= 10)
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Inventory files are sent as PDA_IMPORT_SAISIE and all other types as PDA_IMPORT_INVBAR.
        /// The batch counter and instruction list are reset after each send. No_Ent is filled only
        /// on the first send, from the header table of the file type; type 4 leaves it unchanged.
        /// </summary>
        private void _Enregistrement(ContexteMetier ContexteMetier, ref string No_Ent, ref int CptIns, Instructions Ins, int Type_File)
		{
			JobTypes JobTypes = JobTypes.PDA_IMPORT_INVBAR;
			if (Type_File == 0)
			{
				JobTypes = JobTypes.PDA_IMPORT_SAISIE;
			}
			NoReturns NoReturn = ContexteMetier.SendToReplicateur(Ins, RepPriorities.Higher, JobTypes);
			CptIns = 0;
			Ins.Clear();
			if (No_Ent == "")
			{
				switch (Type_File)
				{
					case 0:
						No_Ent = NoReturn.ReturnNo_Interne("entinvbar");
						break;
					case 1:
						No_Ent = NoReturn.ReturnNo_Interne("enttrabar");
						break;
					case 2:
						No_Ent = NoReturn.ReturnNo_Interne("entrecbar");
						break;
					case 3:
						No_Ent = NoReturn.ReturnNo_Interne("entmvtbar");
						break;
				}
			}
		}

		/// <summary>
		/// Probe run on each candidate port: up to 10 tries of writing READ, waiting 500 ms and
		/// reading a reply. A reply starting with ACK signals this port's event and stops the
		/// probe. Every exception, the abort from the main thread included, is swallowed, so a
		/// silent port simply lets the wait time out.
		/// </summary>
		private void _ThreadStart(object Data)
		{
			SerialPort Port = (SerialPort)((object[])Data)[0];
			TypePortableInv type = (TypePortableInv)((object[])Data)[1];
			int i = 0;
			try
			{
				// CPT8000 first renegotiates the link speed. Infrared types reset the adapter
				// before each attempt.
				if (type == TypePortableInv.CPT8000)
				{
					_FillDCB(Port, Port.BaudRate);
				}
				while (i < 10)
				{
                    try
					{
						switch (type)
						{
							case TypePortableInv.OPL_97xx:
							case TypePortableInv.PHL1700IRDA:
							case TypePortableInv.CPT711:
							case TypePortableInv.CPT720:
								_Init_irda_litelink(Port);
								break;
						}
						Port.Write(_Read + _Ternimal);
						Thread.Sleep(500);
						List<byte> RespInput = UtilPlus.ReadTo(Port, 13);
						if (UtilPlus.ConvertChaineCommande(RespInput).IndexOf("ACK") == 0)
						{
							Thread.Sleep(10);
							_DicAutoEvent[Port].Set();
							break;
						}
                    }
                    catch (TimeoutException)
					{
					}
					i++;
				}
			}
			catch (TimeoutException)
			{
			}
			catch (InvalidOperationException)
			{
			}
			catch (ThreadAbortException)
			{
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sleeps in one-second steps until the progress object throws CancelException, then
		/// signals the last event slot so WaitAny reports a cancellation.
		/// </summary>
		private void _ThreadStartCancel(object Data)
		{
			Traitment traitment = (Traitment)Data;
			try
			{
				while (true)
				{
					traitment.CancelableSleep(1000);
				}
			}
			catch (CancelException)
			{
				_AutoResetEventCancel.Set();
			}
			catch
			{
			}
		}

		/// <summary>
		/// After the DTR/RTS reset sequence, DTR is pulsed a number of times set by the baud rate,
		/// for example 19200 gives 3 pulses and 115200 none. A rate outside the table only raises
		/// RTS and DTR.
		/// </summary>
		private void _Init_irda_litelink(SerialPort SerialPort)
		{
			int cpt = 0;
			switch (SerialPort.BaudRate)
			{
				case 115200:
					cpt = 0;
					break;
				case 57600:
					cpt = 1;
					break;
				case 38400:
					cpt = 2;
					break;
				case 19200:
					cpt = 3;
					break;
				case 9600:
					cpt = 4;
					break;
				case 4800:
					cpt = 5;
					break;
				case 2400:
					cpt = 6;
					break;
				default:
					SerialPort.RtsEnable = true;
					SerialPort.DtrEnable = true;
					return;
			}
			SerialPort.DtrEnable = false;
			SerialPort.RtsEnable = false;
			Thread.Sleep(200);
			SerialPort.DtrEnable = true;
			SerialPort.RtsEnable = true;
			Thread.Sleep(500);
			SerialPort.RtsEnable = false;
			Thread.Sleep(1);
			SerialPort.RtsEnable = true;
			Thread.Sleep(1);
			for (int i = 0; i < cpt; i++)
			{
				SerialPort.DtrEnable = false;
				Thread.Sleep(1);
				SerialPort.DtrEnable = true;
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Reopens the port at 115200 with 1 second timeouts, then probes 9600, 38400, 115200,
		/// 57600 and 19200 in that order. If none echoes, it returns leaving the port at 115200.
		/// Otherwise it sends single command bytes at the detected rate to select the rate chosen
		/// from nBaud (9600 when nBaud is not listed) and reopens the port at that rate.
		/// </summary>
		private void _FillDCB(SerialPort SerialPort, int nBaud)
		{
			SerialPort.Close();
			SerialPort.BaudRate = 115200;
			SerialPort.DataBits = 8;
			SerialPort.Parity = Parity.None;
			SerialPort.StopBits = StopBits.One;
			SerialPort.Handshake = Handshake.None;
			SerialPort.ReadTimeout = 1000;
			SerialPort.WriteTimeout = 1000;
			SerialPort.WriteBufferSize = 256;
			SerialPort.ReadBufferSize = 256;
			SerialPort.RtsEnable = true;
			SerialPort.DtrEnable = true;
			SerialPort.Open();
			int nDlyTime = 100;
			Thread.Sleep(nDlyTime);
			int nDetectBauds = 0;
			if (_TestIR(SerialPort, 9600, ref nDlyTime))
			{
				nDetectBauds = 9600;
			}
			else if (_TestIR(SerialPort, 38400, ref nDlyTime))
			{
				nDetectBauds = 38400;
			}
			else if (_TestIR(SerialPort, 115200, ref nDlyTime))
			{
				nDetectBauds = 115200;
			}
			else if (_TestIR(SerialPort, 57600, ref nDlyTime))
			{
				nDetectBauds = 57600;
			}
			else
			{
				if (!_TestIR(SerialPort, 19200, ref nDlyTime))
				{
					return;
				}
				nDetectBauds = 19200;
			}
			SerialPort.Close();
			SerialPort.BaudRate = nDetectBauds;
			SerialPort.RtsEnable = false;
			SerialPort.Open();
			Thread.Sleep(nDlyTime);
			byte bChar = 7;
			SerialPort.Write(new byte[1] { bChar }, 0, 1);
			Thread.Sleep(nDlyTime);
			switch (nBaud)
			{
				case 115200:
					nDetectBauds = 115200;
					bChar = 54;
					break;
				case 57600:
					nDetectBauds = 57600;
					bChar = 53;
					break;
				case 38400:
					nDetectBauds = 38400;
					bChar = 52;
					break;
				case 19200:
					nDetectBauds = 19200;
					bChar = 51;
					break;
				default:
					nDetectBauds = 9600;
					bChar = 50;
					break;
			}
			SerialPort.Write(new byte[1] { bChar }, 0, 1);
			Thread.Sleep(nDlyTime);
			bChar = 81;
			SerialPort.Write(new byte[1] { bChar }, 0, 1);
			Thread.Sleep(nDlyTime);
			SerialPort.Close();
			SerialPort.RtsEnable = true;
			SerialPort.Open();
			Thread.Sleep(nDlyTime);
			SerialPort.Close();
			SerialPort.BaudRate = nDetectBauds;
			SerialPort.DataBits = 8;
			SerialPort.Parity = Parity.None;
			SerialPort.Handshake = Handshake.None;
			SerialPort.Open();
		}

		/// <summary>
		/// RTS is dropped while one byte is sent, and the rate counts as detected only if the same
		/// byte comes back. A read timeout or error counts as no echo. RTS is raised again before
		/// returning and nDlyTime is set back to 100.
		/// </summary>
		private bool _TestIR(SerialPort SerialPort, int BaudRate, ref int nDlyTime)
		{
			byte[] bTmp = new byte[4];
			SerialPort.Close();
			SerialPort.BaudRate = BaudRate;
			SerialPort.RtsEnable = false;
			SerialPort.Open();
			Thread.Sleep(nDlyTime);
			byte bChar = 15;
			SerialPort.Write(new byte[1] { bChar }, 0, 1);
			Thread.Sleep(nDlyTime);
			int nTestBaud = 0;
			bTmp[0] = 0;
			bTmp[1] = 0;
			bTmp[2] = 0;
			bTmp[3] = 0;
			try
			{
				if (SerialPort.Read(bTmp, 0, 1) > 0 && bTmp[0] == 15)
				{
					nTestBaud = 1;
				}
			}
			catch
			{
			}
			SerialPort.Close();
			SerialPort.RtsEnable = true;
			SerialPort.Open();
			Thread.Sleep(nDlyTime);
			nDlyTime = 100;
			return nTestBaud > 0;
		}

        /// <summary>
        /// Only numeric codes are looked up, with single quotes doubled in the query text. The
        /// first matching row's no_magasin is returned, otherwise "%nil%".
        /// </summary>
        private string _LectureMagasin(ContexteMetier ContexteMetier, string CodeMagasin)
        {
            if (FormatString.IsNumeric(CodeMagasin))
            {
                string No_Magasin = "%nil%";
                ContexteMetier.SQLReader(string.Format("SELECT no_magasin FROM magasin WHERE code_magasin = '{0}'", CodeMagasin.Replace("'", "''")), delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    if (SqlDataResult.DataReader.Read())
                    {
                        No_Magasin = SqlDataResult.DataReader.GetString(0);
                    }
                });
                return No_Magasin;
            }
            return "%nil%";
        }

        /// <summary>
        /// Static, so only one session runs at a time across all instances.
        /// </summary>
        private static readonly object _Mutex = new object();

		private readonly string _Read;

		private readonly string _Ack;

		private readonly string _Ternimal;

		private readonly string _Over;

        private readonly string _Nak;

        /// <summary>
        /// Set on each call and signalled by the cancel thread.
        /// </summary>
        private AutoResetEvent _AutoResetEventCancel;

		/// <summary>
		/// Rebuilt on each call; probe threads look up their port's event here.
		/// </summary>
		private Dictionary<SerialPort, AutoResetEvent> _DicAutoEvent;

		private const int CBR_9600 = 9600;

		private const int CBR_38400 = 38400;

		private const int CBR_115200 = 115200;

		private const int CBR_57600 = 57600;

		private const int CBR_19200 = 19200;
	}
}

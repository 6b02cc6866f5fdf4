/*
 * Reads barcodes from a serial-port scanner through a library loaded by reflection, checks the
 * scanner's id against the licence, and writes the scans either as new replication records or as
 * lines on an existing record. Both import methods walk the COM ports in order and stop at the
 * first port whose device holds data. They count repeated codes, validate the device, write the
 * data, and only then clear the device memory. The device check sends an HTTP query and maps its
 * text reply to a number or a string array. Restore runs for each port tried, even after a
 * continue.
 */
using RepCommon;
using LienSGBDM;
using LoadResources;
using System.Data;
using System.Collections.Generic;
using System;
using Port;
using System.Linq;
using TemplateObjet;
using static SaisieCodeBarres.ListeSaisie;
using NetworkLayer.Utilitaires;
using System.Web;
using RepGestionBase.Replication;

namespace SaisieCodeBarres.Communication
{
    /// <summary>
    /// Static helpers only: two device imports and two licence-server queries on the current
    /// replicator licence.
    /// </summary>
    class OPN
    {
        /// <summary>
        /// Returns true once one port's scans have been written, false when no data was found or a
        /// general error was logged, or the string array sent back by the licence server. Type
        /// selects the header and line tables, No_Entete reuses an existing header instead of
        /// creating one, and MagsIfTransfert supplies the two store numbers for transfers.
        /// SerialNumber is set to the device id that was read.
        /// </summary>
        public static object ImportFromOPN2001(ContexteFrontEnd ctx, ListeSaisieType? Type,out string SerialNumber , Tuple<string, string> MagsIfTransfert = null, long? No_Entete=null)
        {
            // The out parameter must be assigned before any return, including the early return
            // when the library type is missing.
            SerialNumber = "";
            try
            {
                // The library is chosen by process bitness: a 4-byte pointer means a 32-bit
                // process and loads the first assembly, and any other size loads the second.
                System.Reflection.Assembly libCsp2 = null;
                if (IntPtr.Size == 4)
                {
                    libCsp2 = System.Reflection.Assembly.LoadFrom("Opticon.csp2.net.dll");
                }
                else
                {
                    libCsp2 = System.Reflection.Assembly.LoadFrom("Opticon.csp2Ex.net.dll");
                }
                // The two false/true arguments ask for a null result instead of an exception, with
                // a case-insensitive name match, so a missing type ends the import with false.
                Type csp = libCsp2.GetType("Opticon.csp2", false, true);
                if (csp == null)
                    return false;
                System.Reflection.MethodInfo Init_Method = csp.GetMethod("Init", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                // The empty Type array picks the parameterless overload of each method, so a call
                // with null arguments matches it.
                System.Reflection.MethodInfo Restore_Method = csp.GetMethod("Restore", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { }, null);
                System.Reflection.MethodInfo ReadData_Method = csp.GetMethod("ReadData", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { }, null);
                Type barCodeDataPacket = csp.GetNestedType("BarCodeDataPacket");
                // GetPacket takes the packet by reference plus an int index; MakeByRefType is
                // needed for the lookup to match that signature.
                System.Reflection.MethodInfo GetPacket_Method = csp.GetMethod("GetPacket", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { barCodeDataPacket.MakeByRefType(), typeof(int) }, null);
                System.Reflection.MethodInfo ClearData_Method = csp.GetMethod("ClearData", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { }, null);
                System.Reflection.MethodInfo Interrogate_Method = csp.GetMethod("Interrogate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { }, null);
                System.Reflection.MethodInfo DataAvailable_Method = csp.GetMethod("DataAvailable", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { }, null);
                System.Reflection.MethodInfo GetDeviceId_Method = csp.GetMethod("GetDeviceId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(string).MakeByRefType() }, null);
                bool hasData = false;
                // Stays "0" unless a device id is read, so a caller can tell that no id was
                // obtained.
                SerialNumber = "0";
                // Ports are tried in the order the system lists them; the first port with data
                // ends the method.
                foreach (string portName in System.IO.Ports.SerialPort.GetPortNames())
                {
                    // Names without COM are skipped, and the rest must parse as a number: "COM3"
                    // gives 3. This parse sits outside the per-port try, so a failure here reaches
                    // the outer catch and ends the whole scan.
                    if (portName.IndexOf("COM") >= 0)
                    {
                        // A new map for each port, keyed by the raw code text and counting how
                        // many times it was scanned.
                        Dictionary<string, int> barreCodeMap = new Dictionary<string, int>();
                        int port = int.Parse(portName.Replace("COM", "").Trim());
                        try
                        {
                            int ret2 = -1;
                            try
                            {
                                // An exception or a negative result from Init moves on to the next
                                // port. The continue still passes through the finally block, so
                                // Restore runs for this port too.
                                ret2 = (int)Init_Method.Invoke(null, new object[] { port });
                            }
                            catch
                            {
                                continue;
                            }
                            if (ret2 < 0) continue;
                            {
                                // With no data available the block is skipped, the port is
                                // restored and the loop goes on with hasData unchanged.
                                int barnb = (int)DataAvailable_Method.Invoke(null, null);
                                int replayCount = 0;
                                if (barnb > 0)
                                {
                                    // The device is queried before ReadData. A negative result
                                    // skips this port without reading it.
                                    ret2 = (int)Interrogate_Method.Invoke(null, null);
                                    if (ret2 < 0) continue;
                                    // The packet count that ReadData returns sets how many
                                    // GetPacket calls follow, with indexes 0 to nbdata - 1.
                                    int nbdata = (int)ReadData_Method.Invoke(null, null);

                                    for (int i = 0; i < nbdata; i++)
                                    {
                                        // Reflection copies the by-ref result back into the
                                        // argument array, so obj[0] holds the packet after the
                                        // call and its strBarData field gives the code.
                                        object[] obj = new object[] { null, i };
                                        GetPacket_Method.Invoke(null, obj);
                                        object dataPack = obj[0];   // get the caller's managed object
                                        string code = (string)barCodeDataPacket.GetField("strBarData").GetValue(dataPack);
                                        replayCount++;
                                        // Duplicates are folded into one entry: packets "A", "B",
                                        // "A" give A=2, B=1 and replayCount 3.
                                        if (barreCodeMap.ContainsKey(code))
                                        {
                                            barreCodeMap[code]++;
                                        }
                                        else
                                        {
                                            barreCodeMap.Add(code, 1);
                                        }
                                    }
                                    // Set as soon as packets were read, before the device id and
                                    // licence checks.
                                    hasData = true;
                                    // check licence
                                    string _tmp = "";
                                    // GetDeviceId fills its by-ref string through the argument
                                    // array, and the id is read back from _serial[0] after the
                                    // call.
                                    object[] _serial = new object[] { _tmp };
                                    ret2 = (int)GetDeviceId_Method.Invoke(null, _serial);
                                    if (ret2 < 0)
                                    {
                                        continue;
                                    }
                                    SerialNumber = (string)_serial[0];
                                    // A zero id skips the port. An id that is not numeric makes
                                    // Convert.ToDecimal throw, and the per-port catch logs that as
                                    // a communication warning.
                                    if (Convert.ToDecimal(SerialNumber) == 0)
                                    {
                                        continue;
                                    }
                                    bool deviceIsApprouved = false;
                                    // An id found in the licence's local list for this device type
                                    // needs no server call.
                                    IOLicence.IOLicenceList devices = SGBDM.Replicateur.CurrentLicence.Lists.GetList("OPN-2001");
                                    if (devices != null && devices.Values.Contains(SerialNumber))
                                    {
                                        deviceIsApprouved = true;
                                    }
                                    if (!deviceIsApprouved)
                                    {
                                        // The server reply decides: 0 goes on, a negative value
                                        // raises the server-error message, and a positive value
                                        // raises the licence-refused message. A string array is
                                        // handed back to the caller without importing. The
                                        // exceptions are UEG_Exception and are rethrown by both
                                        // catch blocks.
                                        object ret = _CheckDevice(ctx.ProgressTraitment, "OPN-2001", SerialNumber);
                                        if (ret is int)
                                        {
                                            int cr = (int)ret;
                                            if (cr < 0)
                                            {
                                                throw new logger.UEG_Exception((int)errors.GeneralError, new object[] { LoadResources.LoadPack.Translate("Impossible d'importer des données depuis cet appareil, le serveur de licence à renvoyé une erreur !") });
                                            }
                                            else if (cr > 0)
                                            {
                                                throw new logger.UEG_Exception((int)errors.GeneralError, new object[] { LoadResources.LoadPack.Translate("Impossible d'importer des données depuis cet appareil, votre licence ne vous le permet pas ! Veuillez contacter votre revendeur.") });
                                            }
                                        }
                                        else if (ret is string[])
                                        {
                                            return (string[])ret;
                                        }
                                    }

                                    // create on regen and add fast lines

                                    string table1 = "";
                                    // table1 is the header table and table2 the line table. Line
                                    // rows reference the header through a column named "no_" plus
                                    // table1.
                                    string table2 = "";
                                    // Returned to the caller through ContextReturnData: 0 for
                                    // inventory or no type, 1 transfer, 2 reception, 3 supplier
                                    // return.
                                    int synctyp = 0;
                                    RepGestionBase.Replication.Fields entFields = new RepGestionBase.Replication.Fields();
                                    entFields.Add(new RepGestionBase.Replication.Field("date", DateTime.Now));
                                    entFields.Add(new RepGestionBase.Replication.Field("libelle", LoadResources.LoadPack.Translate("Importation saisie par codes barres")));
                                    // The header is created with maj set to -1; the same header
                                    // gets maj 0 only after all its lines have been queued.
                                    entFields.Add(new RepGestionBase.Replication.Field("maj", -1));
                                    // ENTETE
                                    if (Type.HasValue)
                                    {
                                        switch (Type.Value)
                                        {
                                            default:
                                                break;
                                            case ListeSaisieType.ChangementDePrix:
                                                table1 = "entprixbar";
                                                table2 = "prixcode";
                                                // The price-change type stops here.
                                                // NotSupportedException is not a UEG_Exception, so
                                                // the per-port catch logs it and the loop moves to
                                                // the next port.
                                                throw new NotSupportedException();
                                            case ListeSaisieType.Inventaire:
                                                table1 = "entinvbar";
                                                table2 = "invcode";
                                                synctyp = 0;
                                                break;
                                            case ListeSaisieType.Transfert:
                                                table1 = "enttrabar";
                                                table2 = "tracode";
                                                synctyp = 1;
                                                break;
                                            case ListeSaisieType.Reception:
                                                table1 = "entrecbar";
                                                table2 = "reccode";
                                                synctyp = 2;
                                                break;
                                            case ListeSaisieType.RetourFournisseur:
                                                table1 = "entmvtbar";
                                                table2 = "mvtcode";
                                                // Only supplier returns put the current token's
                                                // store number on the header.
                                                entFields.Add(new RepGestionBase.Replication.Field("no_magasin", SGBDM.Replicateur.CurrentToken.NoMagasin));
                                                synctyp = 3;
                                                break;
                                        }
                                    }
                                    RepGestionBase.Replication.Instructions insts = new RepGestionBase.Replication.Instructions();
                                    // Without No_Entete a header insert is queued alone in the
                                    // first batch, so its internal number can be read from that
                                    // batch's returns before any line is built.
                                    if (!No_Entete.HasValue)
                                    {
                                        RepGestionBase.Replication.InstructionInsert insert1 = new RepGestionBase.Replication.InstructionInsert(table1, entFields);
                                        insts.Add(insert1);
                                    }
                                    // Inventory imports use their own job type; every other type
                                    // uses the default one for all batches.
                                    Constantes.JobTypes jobType = Constantes.JobTypes.InventaireBarreEnregistre;
                                    if (Type == ListeSaisieType.Inventaire)
                                    {
                                        jobType = Constantes.JobTypes.InventaireCodeEnregistre;
                                    }
                                    // Sent even when No_Entete is given, in which case the batch
                                    // holds no instruction.
                                    RepGestionBase.Replication.NoReturns noReturns = ctx.SendToReplicateur(insts, Constantes.RepPriorities.P2, jobType);
                                    insts.Clear();
                                    string _no_entbar = "";
                                    if (!No_Entete.HasValue)
                                    {
                                        // The internal number of the header inserted into table1,
                                        // taken from the replies to the batch just sent.
                                        _no_entbar = noReturns.ReturnNo_Interne(table1);
                                    }
                                    else
                                    {
                                        _no_entbar = No_Entete.ToString();
                                    }
                                    // One line insert per distinct code, with its count as qte_d.
                                    // The code is lower-cased only here, so keys that differ only
                                    // in case become separate lines with the same code.
                                    foreach (KeyValuePair<string, int> item in barreCodeMap)
                                    {
                                        RepGestionBase.Replication.Fields lgnFields = new RepGestionBase.Replication.Fields();
                                        lgnFields.Add(new RepGestionBase.Replication.Field("code", item.Key.ToLower()));
                                        lgnFields.Add(new RepGestionBase.Replication.Field("qte_d", item.Value));
                                        lgnFields.Add(new RepGestionBase.Replication.Field("no_" + table1, _no_entbar));
                                        if (Type == ListeSaisieType.Transfert)
                                        {
                                            // For transfers, Item2 is written as no_magasin and
                                            // Item1 as no_magasinlien, so MagsIfTransfert is
                                            // required for that type.
                                            lgnFields.Add(new RepGestionBase.Replication.Field("no_magasin", MagsIfTransfert.Item2));
                                            lgnFields.Add(new RepGestionBase.Replication.Field("no_magasinlien", MagsIfTransfert.Item1));
                                        }
                                        RepGestionBase.Replication.InstructionInsert insert2 = new RepGestionBase.Replication.InstructionInsert(table2, lgnFields);
                                        insts.Add(insert2);
                                        // Lines go out in batches of 200: with 450 distinct codes,
                                        // batches are sent after 200 and 400, and the last 50 go
                                        // with the header update in the final flush.
                                        if (insts.Count >= 200)
                                        {
                                            ctx.SendToReplicateur(insts, Constantes.RepPriorities.P2, jobType);
                                            insts.Clear();
                                        }
                                    }
                                    // The maj update is queued after every line insert, so it is
                                    // sent in the last batch, after all lines.
                                    if (_no_entbar != "")
                                    {
                                        RepGestionBase.Replication.InstUpdateNoInterne updateInstr = null;
                                        if (Type.HasValue)
                                        {
                                            switch (Type.Value)
                                            {
                                                default:
                                                    break;
                                                case ListeSaisieType.ChangementDePrix:
                                                    throw new NotSupportedException();
                                                case ListeSaisieType.Inventaire:
                                                    updateInstr = new RepGestionBase.Replication.InstUpdateNoInterne("entinvbar", new RepGestionBase.Replication.Field[] { new RepGestionBase.Replication.Field("maj", 0) }, _no_entbar);
                                                    break;
                                                case ListeSaisieType.Transfert:
                                                    updateInstr = new RepGestionBase.Replication.InstUpdateNoInterne("enttrabar", new RepGestionBase.Replication.Field[] { new RepGestionBase.Replication.Field("maj", 0) }, _no_entbar);
                                                    break;
                                                case ListeSaisieType.Reception:
                                                    updateInstr = new RepGestionBase.Replication.InstUpdateNoInterne("entrecbar", new RepGestionBase.Replication.Field[] { new RepGestionBase.Replication.Field("maj", 0) }, _no_entbar);
                                                    break;
                                                case ListeSaisieType.RetourFournisseur:
                                                    updateInstr = new RepGestionBase.Replication.InstUpdateNoInterne("entmvtbar", new RepGestionBase.Replication.Field[] { new RepGestionBase.Replication.Field("maj", 0) }, _no_entbar);
                                                    break;
                                            }
                                        }
                                        insts.Add(updateInstr);
                                    }
                                    // Flush last data
                                    if (insts.Count > 0)
                                    {
                                        // Sends whatever is left after the last full batch of 200,
                                        // including the header update.
                                        ctx.SendToReplicateur(insts, Constantes.RepPriorities.P2, jobType);
                                        insts.Clear();
                                    }
                                    // Hands the type code and the header number to the progress
                                    // object for the caller.
                                    ctx.ProgressTraitment.ContextReturnData = new object[] { synctyp, _no_entbar };
                                    if (nbdata == replayCount)
                                    {
                                        // The device memory is cleared only at this point, so an
                                        // exception anywhere earlier leaves the scans on the
                                        // device for another attempt.
                                        ClearData_Method.Invoke(null, null);
                                    }
                                    else
                                    {
                                        throw new logger.UEG_Exception((int)errors.GeneralError, new object[] { LoadResources.LoadPack.StringFormat("Le nombre de codes barres lus n'est pas correct {0} pour {1}", replayCount, nbdata) });
                                    }
                                    // Only the first port with data is imported; the remaining
                                    // ports are not tried.
                                    return true;
                                }
                            }
                        }
                        catch (logger.UEG_Exception UPB_ex)
                        {
                            // Throw custom error
                            throw UPB_ex;
                        }
                        catch (Exception ex)
                        {
                            // Any other failure on this port is logged with the port name, and the
                            // loop goes on with the next port.
                            ctx.Logs.Warning(ex, LoadResources.LoadPack.StringFormat("Erreur de communication: {0}", portName));
                        }
                        finally
                        {
                            // Runs for every port that reached this try, whether it succeeded,
                            // continued or threw.
                            Restore_Method.Invoke(null, null);
                        }
                    }
                }
                // False when no port had data. True when a port had data but was skipped at the
                // device id or id check.
                return hasData;
            }
            catch (logger.UEG_Exception UPB_ex)
            {
                // Errors built for the user pass through both catch levels unchanged.
                throw UPB_ex;
            }
            catch (Exception ex_glob)
            {
                // Any other error, such as the library failing to load, is logged without a port
                // name and ends with false.
                ctx.Logs.Warning(ex_glob);
            }
            return false;
        }

        /// <summary>
        /// Same device reading, id and licence checks as ImportFromOPN2001. The counted codes are
        /// added to the existing record numbered No_BarreEnt instead of new replication tables, and
        /// no type, batching or ContextReturnData is involved.
        /// </summary>
        public static object ImportFromOPN2001BarreEnt(ContexteFrontEnd ctx, long No_BarreEnt, out string SerialNumber)
        {
            SerialNumber = "";
            try
            {
                System.Reflection.Assembly libCsp2 = null;
                if (IntPtr.Size == 4)
                {
                    libCsp2 = System.Reflection.Assembly.LoadFrom("Opticon.csp2.net.dll");
                }
                else
                {
                    libCsp2 = System.Reflection.Assembly.LoadFrom("Opticon.csp2Ex.net.dll");
                }
                Type csp = libCsp2.GetType("Opticon.csp2", false, true);
                if (csp == null)
                    return false;
                System.Reflection.MethodInfo Init_Method = csp.GetMethod("Init", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                System.Reflection.MethodInfo Restore_Method = csp.GetMethod("Restore", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { }, null);
                System.Reflection.MethodInfo ReadData_Method = csp.GetMethod("ReadData", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { }, null);
                Type barCodeDataPacket = csp.GetNestedType("BarCodeDataPacket");
                System.Reflection.MethodInfo GetPacket_Method = csp.GetMethod("GetPacket", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { barCodeDataPacket.MakeByRefType(), typeof(int) }, null);
                System.Reflection.MethodInfo ClearData_Method = csp.GetMethod("ClearData", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { }, null);
                System.Reflection.MethodInfo Interrogate_Method = csp.GetMethod("Interrogate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { }, null);
                System.Reflection.MethodInfo DataAvailable_Method = csp.GetMethod("DataAvailable", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { }, null);
                System.Reflection.MethodInfo GetDeviceId_Method = csp.GetMethod("GetDeviceId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(string).MakeByRefType() }, null);
                bool hasData = false;
                SerialNumber = "0";
                foreach (string portName in System.IO.Ports.SerialPort.GetPortNames())
                {
                    if (portName.IndexOf("COM") >= 0)
                    {
                        Dictionary<string, int> barreCodeMap = new Dictionary<string, int>();
                        int port = int.Parse(portName.Replace("COM", "").Trim());
                        try
                        {
                            int ret2 = -1;
                            try
                            {
                                ret2 = (int)Init_Method.Invoke(null, new object[] { port });
                            }
                            catch
                            {
                                continue;
                            }
                            if (ret2 < 0) continue;
                            {
                                int barnb = (int)DataAvailable_Method.Invoke(null, null);
                                int replayCount = 0;
                                if (barnb > 0)
                                {
                                    ret2 = (int)Interrogate_Method.Invoke(null, null);
                                    if (ret2 < 0) continue;
                                    int nbdata = (int)ReadData_Method.Invoke(null, null);

                                    for (int i = 0; i < nbdata; i++)
                                    {
                                        object[] obj = new object[] { null, i };
                                        GetPacket_Method.Invoke(null, obj);
                                        object dataPack = obj[0];   // get the caller's managed object
                                        string code = (string)barCodeDataPacket.GetField("strBarData").GetValue(dataPack);
                                        replayCount++;
                                        if (barreCodeMap.ContainsKey(code))
                                        {
                                            barreCodeMap[code]++;
                                        }
                                        else
                                        {
                                            barreCodeMap.Add(code, 1);
                                        }
                                    }
                                    hasData = true;
                                    // check licence
                                    string _tmp = "";
                                    object[] _serial = new object[] { _tmp };
                                    ret2 = (int)GetDeviceId_Method.Invoke(null, _serial);
                                    if (ret2 < 0)
                                    {
                                        continue;
                                    }
                                    SerialNumber = (string)_serial[0];
                                    if (Convert.ToDecimal(SerialNumber) == 0)
                                    {
                                        continue;
                                    }
                                    bool deviceIsApprouved = false;
                                    IOLicence.IOLicenceList devices = SGBDM.Replicateur.CurrentLicence.Lists.GetList("OPN-2001");
                                    if (devices != null && devices.Values.Contains(SerialNumber))
                                    {
                                        deviceIsApprouved = true;
                                    }
                                    if (!deviceIsApprouved)
                                    {
                                        object ret = _CheckDevice(ctx.ProgressTraitment, "OPN-2001", SerialNumber);
                                        if (ret is int)
                                        {
                                            int cr = (int)ret;
                                            if (cr < 0)
                                            {
                                                throw new logger.UEG_Exception((int)errors.GeneralError, new object[] { LoadResources.LoadPack.Translate("Impossible d'importer des données depuis cet appareil, le serveur de licence à renvoyé une erreur !") });
                                            }
                                            else if (cr > 0)
                                            {
                                                throw new logger.UEG_Exception((int)errors.GeneralError, new object[] { LoadResources.LoadPack.Translate("Impossible d'importer des données depuis cet appareil, votre licence ne vous le permet pas ! Veuillez contacter votre revendeur.") });
                                            }
                                        }
                                        else if (ret is string[])
                                        {
                                            return (string[])ret;
                                        }
                                    }

                                    // The existing record is loaded only after the licence check
                                    // has passed.
                                    norteRo.Metier.Mouvement.Barre.MetierBarre barMvt = norteRo.Metier.Mouvement.Barre.MetierBarre.LoadFromBarreEnt(ctx, No_BarreEnt);
                                    foreach (KeyValuePair<string, int> item in barreCodeMap)
                                    {
                                        norteRo.Metier.Mouvement.Barre.MetierBarre.BarreCode barreCode = new norteRo.Metier.Mouvement.Barre.MetierBarre.BarreCode();
                                        // The code is stored as read, without lower-casing, with
                                        // its scan count as quantity.
                                        barreCode.Code = item.Key;
                                        barreCode.Qte = item.Value;
                                        // Each code goes through AddBarre one at a time; the
                                        // device is cleared only after every code was added.
                                        barMvt.AddBarre(ctx, barreCode);
                                    }
                                    if (nbdata == replayCount)
                                    {
                                        ClearData_Method.Invoke(null, null);
                                    }
                                    else
                                    {
                                        throw new logger.UEG_Exception((int)errors.GeneralError, new object[] { LoadResources.LoadPack.StringFormat("Le nombre de codes barres lus n'est pas correct {0} pour {1}", replayCount, nbdata) });
                                    }
                                    return true;
                                }
                            }
                        }
                        catch (logger.UEG_Exception UPB_ex)
                        {
                            // Throw custom error
                            throw UPB_ex;
                        }
                        catch (Exception ex)
                        {
                            ctx.Logs.Warning(ex, LoadResources.LoadPack.StringFormat("Erreur de communication: {0}", portName));
                        }
                        finally
                        {
                            Restore_Method.Invoke(null, null);
                        }
                    }
                }
                return hasData;
            }
            catch (logger.UEG_Exception UPB_ex)
            {
                throw UPB_ex;
            }
            catch (Exception ex_glob)
            {
                ctx.Logs.Warning(ex_glob);
            }
            return false;
        }

         /// <summary>
         /// Maps the licence server's reply to 0 for accepted, 1 for refused and -1 for error or
         /// any other reply. A reply starting with CHECK: gives the JSON string array that follows
         /// it. Source is not used in the body.
         /// </summary>
         internal static object _CheckDevice(ProgressTraitment Source, string DeviceType, string DeviceSerial)
        {
            HttpClient client = new HttpClient();
            // Sends the licence id, passphrase, device type and URL-encoded serial as query
            // parameters and works on the raw reply text.
            string result = client.DownloadString("https://licences.example/licence-validation/?action=device-check&licence_id=" + SGBDM.Replicateur.CurrentLicence.LicenceID + "&passphrase=" + SGBDM.Replicateur.CurrentLicence.Passphrase + "&type=" + DeviceType + "&serial=" + HttpUtility.UrlEncode(DeviceSerial));
            if (result == "OK")
                return 0;
            if (result == "ERR")
                return -1;
            if (result == "NOK")
                return 1;
            // The six characters of the CHECK: prefix are removed, and the rest must be a JSON
            // array of strings: CHECK:["a","b"] gives { "a", "b" }.
            if (result.StartsWith("CHECK:"))
            {
                System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                string[] json = ser.Deserialize<string[]>(result.Substring(6));
                return json;
            }
            // An unknown reply is treated as a server error, which the import turns into the
            // server-error message.
            return -1;
        }

        /// <summary>
        /// Asks the licence server to replace OldSerial with NewSerial for this device type.
        /// Returns true on OK and false on NOK; ERR and any other reply throw the same
        /// server-unavailable exception.
        /// </summary>
        internal static bool _ChangeDevice(ProgressTraitment Source, string DeviceType, string OldSerial, string NewSerial)
        {
            HttpClient client = new HttpClient();
            string result = client.DownloadString("https://licences.example/licence-validation/?action=device-change&licence_id=" + SGBDM.Replicateur.CurrentLicence.LicenceID + "&passphrase=" + SGBDM.Replicateur.CurrentLicence.Passphrase + "&type=" + DeviceType + "&old=" + HttpUtility.UrlEncode(OldSerial) + "&new=" + HttpUtility.UrlEncode(NewSerial));
            if (result == "OK")
                return true;
            if (result == "ERR")
                throw new Exception(LoadResources.LoadPack.Translate("Impossible d'utiliser cet appareil, le serveur de licences est indisponible !"));
            if (result == "NOK")
                return false;
            // Any reply other than the three known ones is treated like ERR.
            throw new Exception(LoadResources.LoadPack.Translate("Impossible d'utiliser cet appareil, le serveur de licences est indisponible !"));
        }
    }
}

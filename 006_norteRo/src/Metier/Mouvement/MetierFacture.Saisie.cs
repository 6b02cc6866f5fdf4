/*
 * Builds and checks the data of an invoice being entered, held in the `_Facture` record with child
 * tables for linked stock movements, linked sale lines and VAT lines. The receiver is one of four
 * mutually exclusive numbers (company, shop, client family, member), and setting one of them also
 * sets the receiver type and, through it, the invoice type. Stock movements and sale lines are
 * first checked against the database, then added as child rows and tracked in `_DicMvtMagasin` and
 * `_DicLigVte` by their source number. `ListCheckData` returns numeric error codes and also writes
 * the invoice sign and forces address data, so it changes the record as well as checking it. The
 * remaining methods handle normalized address setters, version packing, VAT listing, cancellation
 * saving and note-only replication.
 */
using logger;
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Linq;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierFacture : CMetier
    {
        /// <summary>
        /// Table description for `facture`; its construction handler attaches the child collections
        /// and read settings that the other methods in this class reach through
        /// `_Facture.GetTables`.
        /// </summary>
        private class Ref_Facture : TRefTable
        {
            public Ref_Facture()
                : base("facture")
            {
                this.EvConstruction += (object sender, EventArgsConstruction e) =>
                {
                    // These `TClassTables` collections back `GetTables("mvtmagasinfacture")`,
                    // `GetTables("ligvtefacture")` and `GetTables("tvafacture")`, so removing one
                    // breaks the add, clear and list methods that use that name.
                    new TClassTables(e.Parent, new Ref_MvtMagasinFacture());
                    new TClassTables(e.Parent, new Ref_LigVteFacture());
                    // Single `rev_entite` child, opened read-only under the alias `rev_entite`.
                    new TClassTable(e.Parent, new Ref_Rev_Entite(TypeRW.ReadOnly, "rev_entite"));
                    new TClassTables(e.Parent, new Ref_TvaFacture());
                    // Registers read values through `SetLecture` for the link, ticket, sign and
                    // `fais` columns; `sens` gets 1, which `ListCheckData` may later overwrite
                    // with the sign taken from the linked movements.
                    e.Parent.SetLecture("nolien", 0);
                    e.Parent.SetLecture("t_nolien", 0);
                    // Adds an `AutoCode` auto-calculation over `codefacture`, `codefsoc` and
                    // `annee` to the parent record.
                    e.Parent.AddAutoCalcul(new AutoCode("codefacture", "codefsoc", "annee"));
                    e.Parent.SetLecture("ticket", 0);
                    e.Parent.SetLecture("sens", 1);
                    e.Parent.SetLecture("fais", decimal.Zero);
                    // `ticket` is forced read-only, so the invoice cannot write it.
                    e.Parent.Comportement.Force(TypeRW.ReadOnly, "ticket");
                };
            }
        }

        /// <summary>
        /// Description of the `rev_entite` table; the caller chooses the access mode and alias, and
        /// the construction handler adds nothing.
        /// </summary>
        internal class Ref_Rev_Entite : TRefTable
        {
            public Ref_Rev_Entite(TypeRW TypeRW, string Alias)
                : base("rev_entite", Alias)
            {
                this.TypeRW = TypeRW;

                this.EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                };
            }
        }

        /// <summary>
        /// Description of the `tvafacture` lines; every amount column is registered with
        /// `SetLecture` at zero.
        /// </summary>
        internal class Ref_TvaFacture : TRefTable
        {
            public Ref_TvaFacture()
                : base("tvafacture")
            {
                this.EvConstruction += (object sender, EventArgsConstruction e) =>
                {
                    e.Parent.SetLecture("remisettc", decimal.Zero);
                    e.Parent.SetLecture("remiseht", decimal.Zero);
                    e.Parent.SetLecture("tva", decimal.Zero);
                    e.Parent.SetLecture("taxe1", decimal.Zero);
                    e.Parent.SetLecture("pvtttc", decimal.Zero);
                    e.Parent.SetLecture("pvtht", decimal.Zero);
                    e.Parent.SetLecture("remiseartttc", decimal.Zero);
                    e.Parent.SetLecture("remiseartht", decimal.Zero);
                    e.Parent.SetLecture("ecotaxeht", decimal.Zero);
                    e.Parent.SetLecture("ecotaxettc", decimal.Zero);
                };
            }
        }

        /// <summary>
        /// Records who receives the invoice and derives the invoice type from it. A new receiver
        /// type is accepted only while the invoice is being created and is not a cancellation. The
        /// type mapping runs even when the receiver type is unchanged, so calling this again
        /// re-applies the invoice type.
        /// </summary>
        public void SetTypeRecepteurFacture(TypeRecepteurFacture Type)
        {
            if (Type != _Type)
            {
                if (!IsCreation())
                {
                    throw new NotSupportedException(LoadPack.Translate("Impossible de choisir le type de facture en modification !"));
                }
                if (_Annulation)
                {
                    throw new NotSupportedException(LoadPack.Translate("Impossible de choisir le type de facture en annulation !"));
                }
                _Type = Type;
            }
            switch (Type)
            {
                // Client or family receivers give a retail invoice, unless the invoice is already
                // wholesale (`VteEnGros`), which is kept.
                case TypeRecepteurFacture.Client:
                case TypeRecepteurFacture.Famille:
                    {
                        if (GetFactureType() != TypeFacture.VteEnGros)
                        {
                            _SetTypeFacture(TypeFacture.VteDetail);
                        }
                        break;
                    }
                // Company or shop receivers always give an internal invoice (`VteInterne`).
                case TypeRecepteurFacture.Societe:
                case TypeRecepteurFacture.Magasin:
                    {
                        _SetTypeFacture(TypeFacture.VteInterne);
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes the invoice type as an int into `type`. It applies the same creation-only and
        /// non-cancellation guards, but only when the stored value is missing or differs, so
        /// setting the current value again never throws.
        /// </summary>
        public void _SetTypeFacture(TypeFacture Type)
        {
            if (_Facture["type"] == null || (_Facture["type"] != null && (int) _Facture["type"] != (int) Type))
            {
                if (!IsCreation())
                {
                    throw new NotSupportedException(LoadPack.Translate("Impossible de choisir le type de facture en modification !"));
                }
                if (_Annulation)
                {
                    throw new NotSupportedException(LoadPack.Translate("Impossible de choisir le type de facture en annulation !"));
                }
                _Facture["type"] = (int) Type;
            }
        }

        /// <summary>
        /// Sets a company as receiver. Null does nothing. A number first blanks the other three
        /// receiver fields, because only one receiver may be set. If the number differs from the
        /// stored one, the change is accepted only in creation. Replacing an earlier company number
        /// also deletes the linked sale lines and movements.
        /// </summary>
        public void SetFactureNoSociete(long? No_Societe)
        {
            if (No_Societe.HasValue)
            {
                if (No_Societe is long)
                {
                    _Facture["no_magasin"] = null;
                    _Facture["no_familleclient"] = null;
                    _Facture["no_membre"] = null;
                    if (_Facture["no_societe"] == null || (long) _Facture["no_societe"] != No_Societe.Value)
                    {
                        if (IsCreation())
                        {
                            // Links are cleared only when this same field already held a number.
                            // Setting the first value of this kind leaves existing links in place.
                            if (_Facture["no_societe"] != null)
                            {
                                ClearLigVte();
                                ClearMvtMagasin();
                            }
                            _Facture["no_societe"] = No_Societe;
                            // Sets the receiver type after storing the number. This drives
                            // `_SetTypeFacture` to `VteInterne`.
                            SetTypeRecepteurFacture(TypeRecepteurFacture.Societe);
                        }
                        else
                        {
                            throw new UEG_Exception(33554455, LoadPack.Translate("Impossible de modifier une facture ! Erreur de développement !"));
                        }
                    }
                }
                else
                {
                    throw new UEG_Exception(16777378, LoadPack.Translate("Le numéro de société doit être un long ou null"));
                }
            }
        }

        /// <summary>
        /// Sets the company receiver, then copies its address data through `SetAcFromSociete`,
        /// which receives the number as a string. Null clears the address fields through `ClearAc`
        /// instead.
        /// </summary>
        public void SetFactureNoSociete(ContexteMetier ContextMetier, long? No_Societe)
        {
            SetFactureNoSociete(No_Societe);
            if (No_Societe.HasValue)
            {
                SetAcFromSociete(ContextMetier, No_Societe.HasValue ? No_Societe.Value.ToString() : null);
            }
            else
            {
                ClearAc();
            }
        }

        /// <summary>
        /// Same rules as the company setter, applied to the shop field. The parameter is typed
        /// `object`, so a value that is not null and not a boxed long, such as an int, reaches the
        /// exception below.
        /// </summary>
        public void SetFactureNoMagasin(object No_Magasin)
        {
            if (No_Magasin != null)
            {
                if (No_Magasin is long)
                {
                    _Facture["no_societe"] = null;
                    _Facture["no_familleclient"] = null;
                    _Facture["no_membre"] = null;
                    // The stored and incoming values are both unboxed as long for the comparison,
                    // so an equal shop number causes no change and no link clearing.
                    if (_Facture["no_magasin"] == null || (long) _Facture["no_magasin"] != (long) No_Magasin)
                    {
                        if (IsCreation())
                        {
                            if (_Facture["no_magasin"] != null)
                            {
                                ClearLigVte();
                                ClearMvtMagasin();
                            }
                            _Facture["no_magasin"] = No_Magasin;
                            SetTypeRecepteurFacture(TypeRecepteurFacture.Magasin);
                        }
                        else
                        {
                            throw new UEG_Exception(33554455, LoadPack.Translate("Impossible de modifier une facture ! Erreur de développement !"));
                        }
                    }
                }
                else
                {
                    throw new UEG_Exception(16777378, LoadPack.Translate("Le numéro de magasin doit être un long ou null"));
                }
            }
        }

        /// <summary>
        /// The cast to object selects the one-argument overload, and a null `long?` arrives there
        /// as null. Address data then comes from `SetAcFromMagasin`, or is cleared with `ClearAc`
        /// when the value is null.
        /// </summary>
        public void SetFactureNoMagasin(ContexteMetier ContextMetier, long? No_Magasin)
        {
            SetFactureNoMagasin((object) No_Magasin);
            if (No_Magasin.HasValue)
            {
                SetAcFromMagasin(ContextMetier, No_Magasin.HasValue ? No_Magasin.Value.ToString() : null);
            }
            else
            {
                ClearAc();
            }
        }

        /// <summary>
        /// Same rules as the company setter, applied to a client family. A family receiver leads to
        /// a retail invoice unless the invoice is already wholesale.
        /// </summary>
        public void SetFactureNoFamilleClient(long? No_FamilleClient)
        {
            if (No_FamilleClient.HasValue)
            {
                if (No_FamilleClient is long)
                {
                    _Facture["no_societe"] = null;
                    _Facture["no_magasin"] = null;
                    _Facture["no_membre"] = null;
                    if (_Facture["no_familleclient"] == null || (long) _Facture["no_familleclient"] != No_FamilleClient.Value)
                    {
                        if (IsCreation())
                        {
                            if (_Facture["no_familleclient"] != null)
                            {
                                ClearLigVte();
                                ClearMvtMagasin();
                            }
                            _Facture["no_familleclient"] = No_FamilleClient;
                            SetTypeRecepteurFacture(TypeRecepteurFacture.Famille);
                        }
                        else
                        {
                            throw new UEG_Exception(33554455, LoadPack.Translate("Impossible de modifier une facture ! Erreur de développement !"));
                        }
                    }
                }
                else
                {
                    throw new UEG_Exception(16777378, LoadPack.Translate("Le numéro de familleclient doit être un long ou null"));
                }
            }
        }

        /// <summary>
        /// Sets the family receiver and fills the address from `SetAcFromFamilleClient`, or clears
        /// it through `ClearAc` when the value is null.
        /// </summary>
        public void SetFactureNoFamilleClient(ContexteMetier ContextMetier, long? No_FamilleClient)
        {
            SetFactureNoFamilleClient(No_FamilleClient);
            if (No_FamilleClient.HasValue)
            {
                SetAcFromFamilleClient(ContextMetier, No_FamilleClient.HasValue ? No_FamilleClient.Value.ToString() : null);
            }
            else
            {
                ClearAc();
            }
        }

        /// <summary>
        /// Same rules as the company setter, applied to a member. The receiver type becomes
        /// `Client`.
        /// </summary>
        public void SetFactureNoMembre(long? No_Membre)
        {
            if (No_Membre.HasValue)
            {
                if (No_Membre is long)
                {
                    _Facture["no_societe"] = null;
                    _Facture["no_magasin"] = null;
                    _Facture["no_familleclient"] = null;
                    if (_Facture["no_membre"] == null || (long) _Facture["no_membre"] != No_Membre.Value)
                    {
                        if (IsCreation())
                        {
                            if (_Facture["no_membre"] != null)
                            {
                                ClearLigVte();
                                ClearMvtMagasin();
                            }
                            _Facture["no_membre"] = No_Membre;
                            SetTypeRecepteurFacture(TypeRecepteurFacture.Client);
                        }
                        else
                        {
                            throw new UEG_Exception(33554455, LoadPack.Translate("Impossible de modifier une facture ! Erreur de développement !"));
                        }
                    }
                }
                else
                {
                    throw new UEG_Exception(16777378, LoadPack.Translate("Le numéro de membre doit être un long ou null"));
                }
            }
        }

        /// <summary>
        /// Sets the member receiver and fills the address from `SetAcFromMembre`, or clears it
        /// through `ClearAc` when the value is null.
        /// </summary>
        public void SetFactureNoMembre(ContexteMetier ContextMetier, long? No_Membre)
        {
            SetFactureNoMembre(No_Membre);
            if (No_Membre.HasValue)
            {
                SetAcFromMembre(ContextMetier, No_Membre.HasValue ? No_Membre.Value.ToString() : null);
            }
            else
            {
                ClearAc();
            }
        }

        /// <summary>
        /// Marks this invoice as the cancellation of an earlier invoice. A number sets
        /// `_Annulation`, which blocks later type changes and skips the link requirement and sign
        /// computation in `ListCheckData`. Null resets `_Annulation` to false.
        /// </summary>
        private void SetFactureNoLastFacture(ContexteMetier ContexteMetier, long? No_LastFacture)
        {
            if (No_LastFacture.HasValue)
            {
                // The stored `modeecole` flag must equal the context's `ModeEcoleCaisse` before a
                // cancellation link is accepted; the comparison unboxes the field as bool.
                if ((bool) _Facture["modeecole"] != ContexteMetier.ModeEcoleCaisse)
                {
                    throw new UEG_Exception(150995097);
                }
                if (No_LastFacture is long)
                {
                    _Facture["no_last_facture"] = No_LastFacture;
                    _Annulation = true;
                }
                else
                {
                    throw new UEG_Exception(16777378, LoadPack.Translate("Le numéro de dernière facture doit être un long ou null"));
                }
            }
            else
            {
                _Annulation = false;
            }
        }

        /// <summary>
        /// Only the date part is kept, so 14:30 on a given day is stored as midnight of that day.
        /// </summary>
        public void SetFactureDateExigibilite(DateTime Date)
        {
            _Facture["dateexigibilite"] = Date.Date;
        }

        public void SetFactureDateImpression(DateTime Date)
        {
            _Facture["dateimpression"] = Date.Date;
        }

        /// <summary>
        /// Trims the note before storing it. A note-only change is the one modification that
        /// `ListCheckData` accepts and that `SauvegardeNote` sends.
        /// </summary>
        public void SetFactureNote(string Note)
        {
            _Facture["note"] = Note.Trim();
        }

        /// <summary>
        /// The address setters store null as it is and normalize other values. Name, postcode,
        /// company name and town are lowercased and trimmed, NAF, SIRET and intra-EU VAT are
        /// uppercased and trimmed, and the address lines and country are only trimmed.
        /// </summary>
        public void SetFactureAcNom(string Nom)
        {
            if (Nom != null)
            {
                Nom = Nom.ToLower().Trim();
            }
            _Facture["ac_nom"] = Nom;
        }

        public void SetFactureAcAddr1(string Addr1)
        {
            if (Addr1 != null)
            {
                Addr1 = Addr1.Trim();
            }
            _Facture["ac_adresse1"] = Addr1;
        }

        public void SetFactureAcAddr2(string Addr2)
        {
            if (Addr2 != null)
            {
                Addr2 = Addr2.Trim();
            }
            _Facture["ac_adresse2"] = Addr2;
        }

        public void SetFactureAcAddr3(string Addr3)
        {
            if (Addr3 != null)
            {
                Addr3 = Addr3.Trim();
            }
            _Facture["ac_adresse3"] = Addr3;
        }

        public void SetFactureAcCodePoste(string CodePoste)
        {
            if (CodePoste != null)
            {
                CodePoste = CodePoste.ToLower().Trim();
            }
            _Facture["ac_code_poste"] = CodePoste;
        }

        public void SetFactureAcRaisonSociale(string AcRaisonSociale)
        {
            if (AcRaisonSociale != null)
            {
                AcRaisonSociale = AcRaisonSociale.ToLower().Trim();
            }
            _Facture["ac_raisonsociale"] = AcRaisonSociale;
        }

        public void SetFactureAcCodeNaf(string CodeNaf)
        {
            if (CodeNaf != null)
            {
                CodeNaf = CodeNaf.ToUpper().Trim();
            }
            _Facture["ac_code_naf"] = CodeNaf;
        }

        public void SetFactureAcSiret(string Siret)
        {
            if (Siret != null)
            {
                Siret = Siret.ToUpper().Trim();
            }
            _Facture["ac_siret"] = Siret;
        }

        public void SetFactureAcTvaintra(string Tva_intra)
        {
            if (Tva_intra != null)
            {
                Tva_intra = Tva_intra.ToUpper().Trim();
            }
            _Facture["ac_tva_intra"] = Tva_intra;
        }

        public void SetFactureAcVille(string Ville)
        {
            if (Ville != null)
            {
                Ville = Ville.ToLower().Trim();
            }
            _Facture["ac_ville"] = Ville;
        }

        public void SetFactureAcPays(string Pays)
        {
            if (Pays != null)
            {
                Pays = Pays.Trim();
            }
            _Facture["ac_pays"] = Pays;
        }

        /// <summary>
        /// Links a stock movement to the invoice and returns the row's `MagicNumber`, or null when
        /// the movement is refused. The checks run in order: already on a live invoice, already
        /// tracked here, wrong kind of movement, not an insert.
        /// </summary>
        public MagicNumber AddMvtMagasin(ContexteMetier ContexteMetier, long No_MvtMagasin)
        {
            long cpt = 0;
            string WhereAnnulation = "";
            // When this invoice cancels another one, the links held by the cancelled invoice are
            // left out of the count, so the same movements can be attached again.
            if (GetFactureNoLastFacture() != null)
            {
                WhereAnnulation += "AND facture.no_facture != " + GetFactureNoLastFacture();
            }

            // Counts links to invoices that are not cancelled and are not cancellations
            // themselves. Any count above zero means the movement is already invoiced, and null is
            // returned.
            SQLDirectReader reader = new SQLDirectReader(ContexteMetier.Pool, string.Format(@"SELECT count(*) FROM mvtmagasinfacture LEFT JOIN facture ON (mvtmagasinfacture.no_facture = facture.no_facture) WHERE no_mvtmagasin = {0} AND facture.t_annulation = false and facture.no_last_facture is null {1}", No_MvtMagasin, WhereAnnulation));
            reader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                if (SqlDataResult.DataReader.Read())
                {
                    cpt = SqlDataResult.DataReader.GetInt64(0);
                }
            };
            reader.Execute(ContexteMetier.ProgressTraitment);
            if (cpt > 0)
            {
                return null;
            }
            TClassTables Tables = _Facture.GetTables("mvtmagasinfacture");
            // A movement that is already tracked gets its existing row restored and the same
            // `MagicNumber` returned, so adding it twice never creates a second row.
            if (_DicMvtMagasin.ContainsKey(No_MvtMagasin))
            {
                Tables[_DicMvtMagasin[No_MvtMagasin]].Restore();
                return _DicMvtMagasin[No_MvtMagasin];
            }
            MetierMvt.TypeRealMvt typerealmvt = MetierMvt.TypeRealMvt.Aucune;
            MetierMvt.TypeUniversalMvt typeuniversalmvt = MetierMvt.TypeUniversalMvt.Aucun;
            OpMaj opmaj = 0;
            long nomagasin = 0;
            SQLDirectReader reader2 = new SQLDirectReader(ContexteMetier.Pool, string.Format("SELECT no_magasin, typeent, maj, soustype FROM mvtmagasin WHERE no_mvtmagasin = {0}", No_MvtMagasin));
            reader2.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                if (SqlDataResult.DataReader.Read())
                {
                    nomagasin = SqlDataResult.DataReader.GetInt64(0);
                    typerealmvt = (MetierMvt.TypeRealMvt) SqlDataResult.DataReader.GetInt32(1);
                    opmaj = (OpMaj) SqlDataResult.DataReader.GetInt32(2);
                    typeuniversalmvt = (MetierMvt.TypeUniversalMvt) SqlDataResult.DataReader.GetInt32(3);
                }
                else
                {
                    // The exception is thrown inside the read callback, so it comes out of
                    // `reader2.Execute` when the movement number has no row.
                    throw new UEG_Exception(16777378, LoadPack.Translate("La ligne MvtMagasin n'existe pas ou n'est pas compatible"));
                }
            };
            reader2.Execute(ContexteMetier.ProgressTraitment);
            // Only stock issues, client sales and movements whose subtype is `ReceptionRet` can be
            // invoiced; other movements return null.
            switch (typerealmvt)
            {
                case MetierMvt.TypeRealMvt.EmissionStock:
                case MetierMvt.TypeRealMvt.VenteClient:
                    break;
                default:
                    if (typeuniversalmvt != MetierMvt.TypeUniversalMvt.ReceptionRet)
                    {
                        return null;
                    }
                    break;
            }
            // Only movements recorded as inserts (`OpMaj.Insert`) are accepted.
            if (opmaj != OpMaj.Insert)
            {
                return null;
            }
            TClassTable MvtMagasinFacture = Tables.AddNewClassTable();
            MvtMagasinFacture["no_mvtmagasin"] = No_MvtMagasin;
            MvtMagasinFacture["no_magasin"] = nomagasin;
            // The dictionary maps the movement number to its row, so `DeleteMvtMagasin` and later
            // adds can find it.
            _DicMvtMagasin.Add(No_MvtMagasin, MvtMagasinFacture.MagicNumber);
            return MvtMagasinFacture.MagicNumber;
        }

        /// <summary>
        /// Marks the tracked row for deletion and forgets the mapping. An unknown number is
        /// ignored. A later add of the same movement goes through all the checks again and creates
        /// a new row.
        /// </summary>
        public void DeleteMvtMagasin(long No_MvtMagasin)
        {
            if (_DicMvtMagasin.ContainsKey(No_MvtMagasin))
            {
                _Facture.GetTables("mvtmagasinfacture")[_DicMvtMagasin[No_MvtMagasin]].Delete();
                _DicMvtMagasin.Remove(No_MvtMagasin);
            }
        }

        /// <summary>
        /// Marks every movement link row for deletion and empties the tracking dictionary. The
        /// receiver setters call this when the receiver changes.
        /// </summary>
        public void ClearMvtMagasin()
        {
            foreach (TClassTable Table in (TClassTables)_Facture.GetTables("mvtmagasinfacture"))
            {
                Table.Delete();
            }
            _DicMvtMagasin.Clear();
        }

        /// <summary>
        /// Links a sale line and returns its row's `MagicNumber`. It returns null when the line is
        /// already on a live invoice or is cancelled. It throws when the line has no usable rows or
        /// has a flagged row.
        /// </summary>
        public MagicNumber AddLigVte(ContexteMetier ContexteMetier, long No_LigVte)
        {
            string WhereAnnulation = "";
            if (GetFactureNoLastFacture() != null)
            {
                WhereAnnulation += "AND facture.no_facture != " + GetFactureNoLastFacture();
            }

            // Adds two counts: links of this line to live invoices, excluding the invoice being
            // cancelled, plus 1 when the line is cancelled or has a cancelling line. For example,
            // an uninvoiced line with `no_ligvteann` set gives 0 + 1 = 1, and null is returned.
            if (((long) ContexteMetier.SQLReader(string.Format(@"SELECT count(*) FROM ligvtefacture LEFT JOIN facture ON (ligvtefacture.no_facture = facture.no_facture) WHERE no_ligvte = {0} AND facture.t_annulation = false  and facture.no_last_facture is null {1}", No_LigVte, WhereAnnulation)) + (long) ContexteMetier.SQLReader(string.Format(@"SELECT count(*) FROM ligvte WHERE no_ligvte = {0} AND (annulation or no_ligvteann IS NOT null)", No_LigVte))) > 0)
            {
                return null;
            }
            TClassTables Tables = _Facture.GetTables("ligvtefacture");
            if (_DicLigVte.ContainsKey(No_LigVte))
            {
                Tables[_DicLigVte[No_LigVte]].Restore();
                return _DicLigVte[No_LigVte];
            }
            {
                // The row is added only after the checks below pass.
                long nomagasin = 0;

                string msg = "";
                // Groups the line's detail rows that are not quarantined by the sale header's
                // shop. `bool_or(l.flag & 1 = 1)` is true when any row has bit 1 of `flag` set. No
                // row at all means every detail is quarantined or the line is missing.
                SQLDirectReader reader = new SQLDirectReader(ContexteMetier.Pool, string.Format(@"SELECT e.no_magasin, bool_or(l.flag & 1 = 1) FROM ligvte AS l LEFT JOIN detvte AS d ON (l.no_ligvte = d.no_ligvte) LEFT JOIN entvte AS e ON(l.no_entvte = e.no_entvte) WHERE l.no_ligvte = {0} AND COALESCE(d.quarantaine, 0) = 0 GROUP BY e.no_magasin", No_LigVte));
                reader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    if (SqlDataResult.DataReader.Read())
                    {
                        nomagasin = SqlDataResult.DataReader.GetInt64(0);
                        if (SqlDataResult.DataReader.GetBoolean(1))
                        {
                            msg = LoadPack.Translate("La ligne LigVte n'existe pas ou n'est pas compatible");
                            return;
                        }
                    }
                    else
                    {
                        msg = LoadPack.Translate("Le débit sélectionné ne peut pas être facturé !");
                    }
                };
                reader.Execute(ContexteMetier.ProgressTraitment);
                // Errors are collected in `msg` inside the callback and thrown only after
                // `Execute` has returned. An empty `msg` means the line passed.
                if (msg != "")
                {
                    throw new UEG_Exception(16777378, msg);
                }

                TClassTable ligvteFacture = Tables.AddNewClassTable();
                ligvteFacture["no_ligvte"] = No_LigVte;
                // The shop read from the sale header is stored on the link row, just as the
                // movement's shop is for movement links.
                ligvteFacture["no_magasin"] = nomagasin;
                _DicLigVte.Add(No_LigVte, ligvteFacture.MagicNumber);
                return ligvteFacture.MagicNumber;
            }
        }

        /// <summary>
        /// Marks the tracked sale line link for deletion and removes it from `_DicLigVte`. An
        /// unknown number is ignored.
        /// </summary>
        public void DeleteLigVte(long No_LigVte)
        {
            if (_DicLigVte.ContainsKey(No_LigVte))
            {
                _Facture.GetTables("ligvtefacture")[_DicLigVte[No_LigVte]].Delete();
                _DicLigVte.Remove(No_LigVte);
            }
        }

        /// <summary>
        /// Marks every sale line link for deletion and resets the tracking dictionary.
        /// </summary>
        public void ClearLigVte()
        {
            foreach (TClassTable Table in (TClassTables)_Facture.GetTables("ligvtefacture"))
            {
                Table.Delete();
            }
            _DicLigVte.Clear();
        }

        /// <summary>
        /// Sets the address fields to empty strings. `ListCheckData` treats an empty string like
        /// null when it checks the address, so a cleared address with no receiver produces code 4.
        /// </summary>
        public void ClearAc()
        {
            SetFactureAcAddr1("");
            SetFactureAcAddr2("");
            SetFactureAcAddr3("");
            SetFactureAcCodePoste("");
            SetFactureAcNom("");
            SetFactureAcPays("");
            SetFactureAcVille("");
            SetFactureNoMembre(null);
            SetFactureNoSociete(null);
            SetFactureNoMagasin(null);
            SetFactureNoFamilleClient(null);
        }

        /// <summary>
        /// Returns wrappers only for movement link rows that are not marked for deletion
        /// (`A_Supprimer`), so rows removed through `DeleteMvtMagasin` or `ClearMvtMagasin` are
        /// left out.
        /// </summary>
        public List<MvtMagasinFacture> GetMvtMagasinFactures()
        {
            List<MvtMagasinFacture> ListMvtMagasinFacture = new List<MvtMagasinFacture>();
            foreach (TClassTable TableMvtMagasinFacture in (TClassTables)_Facture.GetTables("mvtmagasinfacture"))
            {
                if (!TableMvtMagasinFacture.A_Supprimer)
                {
                    ListMvtMagasinFacture.Add(new MvtMagasinFacture(TableMvtMagasinFacture));
                }
            }
            return ListMvtMagasinFacture;
        }

        /// <summary>
        /// Returns wrappers for sale line link rows that are not marked for deletion.
        /// </summary>
        public List<LigVteFacture> GetLigVteFactures()
        {
            List<LigVteFacture> ListLigVteFacture = new List<LigVteFacture>();
            foreach (TClassTable TableLigVteFacture in (TClassTables)_Facture.GetTables("ligvtefacture"))
            {
                if (!TableLigVteFacture.A_Supprimer)
                {
                    ListLigVteFacture.Add(new LigVteFacture(TableLigVteFacture));
                }
            }
            return ListLigVteFacture;
        }

        [ErreurAttribut(@"1 : Il n'est pas possible de modifier une facture
                         2 : Vous devez définir une Date Exigibilité
                         3 : La facture doit être lier à une vente ou à un mouvement
                         4 : Il n'y pas de destinataire
                         5 : Il a trop de destinataire
                         6 : Il n'y pas d'emetteur
                         7 : Il a trop d'emetteur
                         8 : La facture ne peut comporter les avoirs
                         17 : Le code NAF est obligatoire pour les personnes morales
                         18 : Le SIRET est obligatoire pour les personnes morales
                         19 : (obsolète)Le Numéro TVA Intracommunautaire est obligatoire pour les personnes morales
                         20 : La raison sociale n'est pas saisie
                         21 : l'adresse est obligatoire pour les personnes morales ")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Collects every failing code instead of stopping at the first one, so several codes
            // can be returned together. It also calls `_ForceAC` and may rewrite `sens`, so
            // running it changes the invoice.
            List<int> Liste = new List<int>();
            // For an existing invoice, exactly one modified field named `note` is allowed. Zero or
            // several modified fields, or one other field, give code 1.
            if (!IsCreation() && IsModification())
            {
                HashSet<string> FieldList = _Facture.GetModifiedFields();
                if (FieldList.Count == 1)
                {
                    if (FieldList.First() != "note")
                    {
                        Liste.Add(1);
                    }
                }
                else
                {
                    Liste.Add(1);
                }
            }
            if (_Facture["dateexigibilite"] == null)
            {
                Liste.Add(2);
            }
            // An invoice that is not a cancellation needs a positive link number from
            // `GetFactureNoLien()`, otherwise code 3.
            if (!_Annulation && GetFactureNoLien() <= 0)
            {
                Liste.Add(3);
            }
            int Cpt = 0;
            if (_Facture["no_societe"] != null)
            {
                Cpt++;
            }
            if (_Facture["no_magasin"] != null)
            {
                Cpt++;
            }
            if (_Facture["no_familleclient"] != null)
            {
                Cpt++;
            }
            if (_Facture["no_membre"] != null)
            {
                Cpt++;
            }
            // With no receiver number, the free address must be complete. Missing both name and
            // company name counts once, and missing postcode, town or country count once each. For
            // example, a name with an empty postcode gives a count of 1 and code 4.
            if (Cpt == 0)
            {
                int Cpt2 = 0;
                if (_Facture["ac_nom"] == null || (string) _Facture["ac_nom"] == "")
                {
                    if (_Facture["ac_raisonsociale"] == null || (string) _Facture["ac_raisonsociale"] == "")
                    {
                        Cpt2++;
                    }
                }
                if (_Facture["ac_code_poste"] == null || (string) _Facture["ac_code_poste"] == "")
                {
                    Cpt2++;
                }
                if (_Facture["ac_ville"] == null || (string) _Facture["ac_ville"] == "")
                {
                    Cpt2++;
                }
                if (_Facture["ac_pays"] == null || (string) _Facture["ac_pays"] == "")
                {
                    Cpt2++;
                }
                if (Cpt2 > 0)
                {
                    Liste.Add(4);
                }
            }
            else if (Cpt > 1)
            {
                Liste.Add(5);
            }
            // Because `&&` binds tighter than `||`, this runs when links exist and a company name
            // is set, or whenever the invoice is wholesale or internal. `_ForceAC` runs first,
            // then company name and first address line are required (codes 20 and 21).
            if ((_DicMvtMagasin.Count > 0 || _DicLigVte.Count > 0) && (_Facture["ac_raisonsociale"] != null && (string) _Facture["ac_raisonsociale"] != "") || GetFactureType() == TypeFacture.VteEnGros || GetFactureType() == TypeFacture.VteInterne)
            {
                _ForceAC(ContexteMetier);
                if (_Facture["ac_raisonsociale"] == null || (string) _Facture["ac_raisonsociale"] == "")
                {
                    Liste.Add(20);
                }
                if (_Facture["ac_adresse1"] == null || (string) _Facture["ac_adresse1"] == "")
                {
                    Liste.Add(21);
                }
            }
            Cpt = 0;
            if (_Facture["no_societee"] != null)
            {
                Cpt++;
            }
            if (_Facture["no_magasine"] != null)
            {
                Cpt++;
            }
            if (Cpt == 0)
            {
                Liste.Add(6);
            }
            else if (Cpt > 1)
            {
                Liste.Add(7);
            }
            // For invoices that are not cancellations, the invoice sign is the negation of the
            // movement signs. For example, movements with sign 1 and 1 give `sens` -1, while a mix
            // of 1 and -1 adds code 8 once.
            if (GetFactureNoLastFacture() == null)
            {
                List<long> ListMvtMagasin = new List<long>();
                foreach (TClassTable MvtMagasinFacture in (TClassTables)_Facture.GetTables("mvtmagasinfacture"))
                {
                    if (!MvtMagasinFacture.A_Supprimer)
                    {
                        ListMvtMagasin.Add((long) MvtMagasinFacture["no_mvtmagasin"]);
                    }
                }
                int? sens = null;
                // The callback runs once per returned row; `sens` keeps the negated sign of the
                // previous row to compare with the current one.
                ContexteMetier.SQLReader(string.Format(@"SELECT sens FROM mvtmagasin WHERE no_mvtmagasin IN({0})", StringSQL.GenerationIN(ListMvtMagasin)), delegate (SQLReaderResult data)
                {
                    if (sens != null)
                    {
                        if (sens != -data.DataReader.GetInt32(0))
                        {
                            if (!Liste.Contains(8))
                            {
                                Liste.Add(8);
                            }
                        }
                    }
                    sens = -data.DataReader.GetInt32(0);
                });
                // When the query returns no rows, `sens` stays null and the stored sign is left as
                // it was.
                if (sens != null)
                {
                    _Facture["sens"] = sens;
                }
            }
            return Liste;
        }

        /// <summary>
        /// Packs the product version into one long: Major shifted 56 bits, MajorRevision 48 bits
        /// and Minor 40 bits, plus Revision. For example, Major 2, MajorRevision 0, Minor 3 and
        /// Revision 5 give (2&lt;&lt;56)+(3&lt;&lt;40)+5.
        /// </summary>
        public void SetVersionProgramme()
        {
            _Facture["version"] =
                ((long) LoadPack.ProductVersion.Major << (7*8))
                + ((long) LoadPack.ProductVersion.MajorRevision << (6*8))
                + ((long) LoadPack.ProductVersion.Minor << (5*8))
                + (LoadPack.ProductVersion.Revision);
        }

        /// <summary>
        /// Stamps the current version when none is stored, then unpacks bytes 7, 6 and 5 and the
        /// low 31 bits. The example value (2&lt;&lt;56)+(3&lt;&lt;40)+5 reads back as Version(2, 0,
        /// 3, 5).
        /// </summary>
        public Version GetVersionProgramme()
        {
            if (_Facture["version"] == null)
            {
                SetVersionProgramme();
            }
            long Version = (long) _Facture["version"];
            return new Version((int) (Version >> 7*8) & 0xff, (int) (Version >> 6*8) & 0xff, (int) (Version >> 5*8) & 0xff, (int) (Version & 0x7fffffff));
        }

        /// <summary>
        /// Wraps the VAT rows that are to be shown (`A_Afficher`) and sorts them by ascending
        /// `Taxe`.
        /// </summary>
        public List<TVAFacture> GetTVAFactures()
        {
            List<TVAFacture> Listtva = new List<TVAFacture>();
            foreach (TClassTable table in ((TClassTables) _Facture.GetTables("tvafacture")).A_Afficher)
            {
                TVAFacture tva = new TVAFacture(this, table);
                Listtva.Add(tva);
            }
            Listtva.Sort(delegate (TVAFacture x, TVAFacture y)
            {
                return x.Taxe.CompareTo(y.Taxe);
            });
            return Listtva;
        }

        /// <summary>
        /// Saves a new cancellation invoice when its school mode matches the till context and
        /// returns true. With `reload`, it reloads that invoice by number. Otherwise it throws on a
        /// school mode mismatch or returns false.
        /// </summary>
        public bool AnnulationFacture(ContexteMetier ContexteMetier, bool reload = false)
        {
            if (IsCreation())
            {
                if (GetModeEcole() == ContexteMetier.ModeEcoleCaisse)
                {
                    Sauvegarde(ContexteMetier, true);
                    if (reload)
                    {
                        // The invoice number is read before `NewMetier` is called so the `Load`
                        // filter can use it afterwards.
                        long? FactureOriginal = GetFactureNoFacture();
                        NewMetier();
                        Load(ContexteMetier, new ChampWhere("facture", string.Format("facture.no_facture = {0}", FactureOriginal)));
                    }
                    return true;
                }
            }
            // This check uses the stored `modeecole` field, while the creation path uses
            // `GetModeEcole()`. A mismatch throws; a match outside creation returns false.
            if ((bool) _Facture["modeecole"] != ContexteMetier.ModeEcoleCaisse)
            {
                throw new UEG_Exception(150995097);
            }
            return false;
        }

        /// <summary>
        /// Sends only the note column of this invoice, keyed by its number, to the replicator. This
        /// matches the note-only change that `ListCheckData` accepts for an existing invoice.
        /// </summary>
        public void SauvegardeNote(ContexteMetier ContexteMetier)
        {
            InsUpdateMagic ins = new InsUpdateMagic("facture", new Field("note", (string)_Facture["note"]), GetFactureNoFacture());
            ContexteMetier.SendToReplicateur(ins, GetRepPriorities());
        }
    }
}

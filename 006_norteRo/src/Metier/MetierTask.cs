using System;
using System.Collections.Generic;
using System.ComponentModel;
using RepCommon;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier
{
    public class MetierTask : CMetier
    {
        /// <summary>
        /// Classe TReftable de la TASK
        /// </summary>
        private class Ref_Task : TRefTable
        {
            public Ref_Task() : base("task")
            {
                this.TypeInsWrite = TypeInsWrite.READWRITE;
                // New tasks start with quarantine state 0, task type 0 (the first value of
                // TypeTask) and not yet processed.
                this.EvConstruction += (sender, e) => {
                    e.Parent.SetLecture("quarantaine", 0);
                    e.Parent.SetLecture("typeent", 0);
                    // Traite2 gets no default here, so its getter relies on the column already
                    // holding a value.
                    e.Parent["traite"] = false;
                };
            }
        }

        TClassTable _Task;

        /// <summary>
        /// Constructeur de MetierTask sans paramètre
        /// </summary>
        public MetierTask()
        {
            // Tasks are saved without a client transaction and in blocks of 100 instructions.
            this.TransactionClient = false;
            this.RepPriorities = Constantes.RepPriorities.MAX_PRIORITY;
            this.TailleBlockInstructions = 100;
        }

        /// <summary>
        /// Numéro du magasin
        /// </summary>
        public long? NoMagasin
        {
            get
            {
                return ((long?)this._Task["no_magasin"]);
            }
            set
            {
                this._Task["no_magasin"] = value;
            }
        }

        /// <summary>
        /// Pas utile a priori
        /// </summary>
        public long? NoProfil
        {
            get
            {
                return ((long?)this._Task["no_profil"]);
            }
            set
            {
                this._Task["no_profil"] = value;
            }
        }
        /// <summary>
        /// Pas utile a priori
        /// </summary>
        public long? NoMvtMagasin
        {
            get
            {
                return ((long?)this._Task["no_mvtmagasin"]);
            }
            set
            {
                this._Task["no_mvtmagasin"] = value;
            }
        }
        /// <summary>
        /// Pas utile a priori
        /// </summary>
        public long? NoLigVte
        {
            get
            {
                return ((long?)this._Task["no_ligvte"]);
            }
            set
            {
                this._Task["no_ligvte"] = value;
            }
        }
        /// <summary>
        /// Pas utile a priori
        /// </summary>
        public long? NoSiEntcdecli
        {
            get
            {
                return ((long?)this._Task["no_si_entcdecli"]);
            }
            set
            {
                this._Task["no_si_entcdecli"] = value;
            }
        }
        /// <summary>
        /// Pas utile a priori
        /// </summary>
        public long? NoBarreEnt
        {
            get
            {
                return ((long?)this._Task["no_barreent"]);
            }
            set
            {
                this._Task["no_barreent"] = value;
            }
        }
        /// <summary>
        /// enum avec la liste des types de task
        /// </summary>
        public TypeTask Typeent
        {
            get
            {
                // The stored integer follows the position of the TypeTask members, so reordering
                // the enum changes the meaning of existing rows.
                return ((TypeTask)this._Task["typeent"]);
            }
            set
            {
                this._Task["typeent"] = (int)value;
            }
        }
        /// <summary>
        /// date modif
        /// </summary>
        public DateTime? DateModif
        {
            get
            {
                
                return ((DateTime?)this._Task["date_modif"]);
            }
            set
            {
                this._Task["date_modif"] = value;
            }
        }
        /// <summary>
        /// libelle
        /// </summary>
        public string Libelle
        {
            get
            {
                return ((string)this._Task["libelle"]);
            }
            set
            {
                this._Task["libelle"] = value;
            }
        }
        /// <summary>
        /// Log en cas d'erreur
        /// </summary>
        public string UrlLog
        {
            get
            {
                return ((string)this._Task["urllog"]);
            }
            set
            {
                this._Task["urllog"] = value;
            }
        }
        /// <summary>
        /// temoin pour indiquer si le traitement est terminé
        /// </summary>
        public bool Traite
        {
            get
            {
                return ((bool)this._Task["traite"]);
            }
            set
            {
                this._Task["traite"] = value;
            }
        }
        /// <summary>
        /// deuxieme témoin de traitement pour les demandes de transfert
        /// </summary>
        public bool Traite2
        {
            get
            {
                return ((bool)this._Task["traite2"]);
            }
            set
            {
                this._Task["traite2"] = value;
            }
        }

        #region SQLMetier
        /// <summary>
        /// Méthode permettant le chargement depuis le numéro de task
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="No_Task"></param>
        /// <returns></returns>
        static public MetierTask LoadFromTask(ContexteMetier Contexte, string No_Task)
        {
            var MetierTask = new MetierTask();
            // A task number that does not parse as a long gives the filter "no_task = NULL", which
            // matches no row, so an empty MetierTask is returned instead of an error.
            MetierTask.Load(Contexte, new ChampWhere("task", "task.no_task = " + (long.TryParse(No_Task, out var noTask) ? noTask.ToString() : "NULL"), "", ""));
            // The instance is returned even when nothing was loaded, unlike the counter loader,
            // which returns null in that case.
            return (MetierTask);
        }
        #endregion

        /// <summary>
        /// Génère le TClassTable associé au métier
        /// </summary>
        /// <param name="Parent"></param>
        /// <param name="ContexteCMetier"></param>
        /// <returns></returns>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            this._Task = new TClassTable(Parent, new Ref_Task(), ContexteCMetier);


            return (new TClassTable[] { this._Task });
        }

        /// <summary>
        /// Recherche les erreurs de la task
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <returns></returns>
        [Erreur(@"1 : ")]
        override public List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Tasks have no data checks, so an empty list is always returned and saving is never
            // blocked here.
            List<int> Liste = new List<int>();

            return Liste;
        }
        /// <summary>
        /// enum des types de Task
        /// </summary>
        public enum TypeTask
        {
            [Description("Poster à un client")]
            cdeinternet,
            [Description("Mettre de côté")]
            clickcollect,
            [Description("Transférer à un magasin")]
            demandetrans,
            [Description("Commande Interne")]
            commandeint

        }
    }
}

using System;
using System.Collections.Generic;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instructions of the barcode entries (a terminal's download): headers of an inventory
    /// (entinvbar), a receipt (entrecbar) or a stock movement such as a supplier return
    /// (entmvtbar), and their lines of code and quantity (invcode, reccode, mvtcode). A header is
    /// written with maj = -1 (download in progress) and its first line attached (it gets the
    /// header's key); "%nil%" stands for an empty value.
    /// </summary>
    public static partial class GestionBase
    {
        static Field Cle(string Colonne, string No)
        {
            return string.IsNullOrEmpty(No) ? null : new Field(Colonne, No);
        }

        static Field Texte(string Colonne, string Valeur)
        {
            return new Field(Colonne, string.IsNullOrEmpty(Valeur) ? Field.Nil : Valeur);
        }

        public static partial class Add
        {
            /// <summary>Header of an inventory entry of the store, with its first line.</summary>
            public static Instruction EntInvBar(string Libelle, string No_Invent, string No_Magasin, DateTime Date, string Code, int Qte)
            {
                var ent = new InstructionInsert("entinvbar", new Field("libelle", Libelle ?? ""), Texte("no_invent", No_Invent), Texte("no_magasin", No_Magasin),
                    new Field("date", Date), new Field("maj", -1));
                ent.Instructions.Add(InvCode(Code, Qte, ""));
                return ent;
            }

            /// <summary>A counted code of an inventory entry (no header number: the header sent with it).</summary>
            public static Instruction InvCode(string Code, int Qte, string No_EntInvBar)
            {
                return new InstructionInsert("invcode", new Field("code", Code ?? ""), new Field("qte_d", Qte), Cle("no_entinvbar", No_EntInvBar));
            }

            /// <summary>
            /// Header of a receipt entry (delivery...) of the store, with its first line: collection,
            /// purchase-price coefficient, kind, and the orders it delivers (memo).
            /// </summary>
            public static Instruction EntRecBar(string Libelle, string Collection, string No_Magasin, DateTime Date, decimal CoefPa, OpRec Op, string Code, int Qte, decimal Pa, decimal Pv, List<string> Commandes)
            {
                var ent = new InstructionInsert("entrecbar", new Field("libelle", Libelle ?? ""), Texte("no_collection", Collection), Texte("no_magasin", No_Magasin),
                    new Field("date", Date), new Field("coef_pa", CoefPa), new Field("op", (int)Op), new Field("maj", -1),
                    new Field("memo", Commandes == null ? "" : string.Join(",", Commandes)));
                ent.Instructions.Add(RecCode(Code, Qte, Pa, Pv, ""));
                return ent;
            }

            /// <summary>A received code with its purchase and sale prices.</summary>
            public static Instruction RecCode(string Code, int Qte, decimal Pa, decimal Pv, string No_EntRecBar)
            {
                return new InstructionInsert("reccode", new Field("code", Code ?? ""), new Field("qte_d", Qte), new Field("pa", Pa), new Field("pv", Pv), Cle("no_entrecbar", No_EntRecBar));
            }

            /// <summary>Header of a stock movement entry (supplier return...) of the store, with its first line.</summary>
            public static Instruction EntMvtBar(string Libelle, string Collection, string No_Magasin, DateTime Date, OpMvt Op, string Code, int Qte)
            {
                var ent = new InstructionInsert("entmvtbar", new Field("libelle", Libelle ?? ""), Texte("no_collection", Collection), Texte("no_magasin", No_Magasin),
                    new Field("date", Date), new Field("op", (int)Op), new Field("maj", -1));
                ent.Instructions.Add(MvtCode(Code, Qte, ""));
                return ent;
            }

            /// <summary>A moved code of a stock movement entry.</summary>
            public static Instruction MvtCode(string Code, int Qte, string No_EntMvtBar)
            {
                return new InstructionInsert("mvtcode", new Field("code", Code ?? ""), new Field("qte_d", Qte), Cle("no_entmvtbar", No_EntMvtBar));
            }
        }

        public static partial class Update
        {
            /// <summary>New label, inventory, store and date of the inventory entry Reference.</summary>
            public static Instruction EntInvBar(string Libelle, string No_Invent, string No_Magasin, DateTime Date, string Reference)
            {
                return new InstUpdateNoInterne("entinvbar", new Field[] { new Field("libelle", Libelle ?? ""), Texte("no_invent", No_Invent), Texte("no_magasin", No_Magasin), new Field("date", Date) }, Reference);
            }
        }
    }
}

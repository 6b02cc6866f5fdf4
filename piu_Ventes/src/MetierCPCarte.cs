using System;
using RepGestionBase;

namespace piu_Ventes
{
    /// <summary>A prepaid card (cp_carte): its code and the balance left on it.</summary>
    public partial class MetierCPCarte
    {
        public long No_CP_Carte { get; private set; }
        string _Code = "";
        decimal _Valeur;

        /// <summary>Reads the prepaid card; its code is the card's own or that of its barcode, and its kind.</summary>
        public static MetierCPCarte LoadFromCPCarte(ContexteMetier ContexteMetier, long No_CP_Carte)
        {
            var c = new MetierCPCarte { No_CP_Carte = No_CP_Carte };
            bool lu = false;
            ContexteMetier.SQLReader("SELECT COALESCE(NULLIF(cp.code, ''), co.code, ''), COALESCE(cp.valeur, 0) FROM cp_carte AS cp LEFT JOIN code AS co ON(co.no_code = cp.no_code) WHERE cp.no_cp_carte = {0}", data =>
            {
                if (!data.DataReader.Read()) return;
                lu = true;
                c._Code = data.DataReader.GetString(0) ?? "";
                c._Valeur = data.DataReader.GetDecimal(1);
            }, No_CP_Carte);
            if (!lu)
                throw new logger.UEG_Exception(150994989, LoadResources.LoadPack.Translate("Carte pré-payée introuvable : ") + No_CP_Carte);
            long? param = ContexteMetier.SqlList<long?>("SELECT no_cp_param FROM cp_carte WHERE no_cp_carte = {0}", No_CP_Carte)[0];
            c.MetierCPParam = param.HasValue ? MetierCPParam.LoadFromCPParam(ContexteMetier, param.Value) : new MetierCPParam();
            return c;
        }

        public string GetCodeCode() => _Code;
        public decimal GetCPCarteValeur() => _Valeur;
    }
}

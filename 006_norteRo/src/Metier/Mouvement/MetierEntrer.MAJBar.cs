using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// A code of a barcode batch read by MetierEntrer.MAJBar, held until the line of its model is
    /// made (MetierEntrer.CreateLigne): the code, its model, size and article, their labels.
    /// </summary>
    public class CreateLigne
    {
        public long? NoCode, NoCritmod, NoLibTaille, NoArticle, NomCode, No_Marque;
        public string CodeBarre, CodeMagasin, CodeModele, LibNiv1, LibNiv2, LibNiv3, LibNiv4, LibTaille, NomSociete, NomMag, VilleMag;
        public int? NbCode;
        public float? PvChp;
    }

    public partial class MetierEntrer
    {
        /// <summary>The context the document was made in: MAJBar makes its lines on it.</summary>
        private ContexteMetier _ContexteMetier;

        /// <summary>What AddQte gathered for an article until CreateLigne gives it its detail.</summary>
        private class QteBar
        {
            public long? No_Magasin;
            public float Qte;
            public float? PA, PV, PCF;
        }

        private readonly Dictionary<long, QteBar> _QtesBar = new Dictionary<long, QteBar>();

        /// <summary>
        /// Gathers for an article of a barcode batch (MAJBar) its quantity and prices in the store
        /// No_Magasin: "Dispo" adds the quantity read, "Mouv" takes off the quantity already
        /// moved, "Prix" gives the prices Flag names (PAHT purchase, PV sale, PAHC catalogue; 0
        /// keeps the article's). No article (a code unknown in the store): nothing.
        /// </summary>
        public void AddQte(string Type, long? No_Article, float? Valeur, OpFlag Flag, long? No_Magasin)
        {
            if (No_Article == null || Valeur == null)
                return;
            QteBar qte;
            if (!_QtesBar.TryGetValue(No_Article.Value, out qte))
                _QtesBar.Add(No_Article.Value, qte = new QteBar());
            qte.No_Magasin = No_Magasin;
            switch (Type)
            {
                case "Dispo":
                    qte.Qte += Valeur.Value;
                    break;
                case "Mouv":
                    qte.Qte -= Valeur.Value;
                    break;
                case "Prix":
                    if (Valeur == 0)
                        break;
                    if (Flag.HasFlag(OpFlag.PAHT)) qte.PA = Valeur;
                    if (Flag.HasFlag(OpFlag.PV)) qte.PV = Valeur;
                    if (Flag.HasFlag(OpFlag.PAHC)) qte.PCF = Valeur;
                    break;
            }
        }

        /// <summary>
        /// Makes the line of the code's model in its store with the detail of its article, which
        /// takes what AddQte gathered (out of the stock for a return to the supplier or a
        /// correction down). The document holds one model at a time: the lines of the previous
        /// model are saved first. A code with no model or no article makes nothing.
        /// </summary>
        public void CreateLigne(long? NoCode, long? NoCritmod, long? NoLibTaille, long? NoArticle, string CodeBarre, string CodeMagasin, string CodeModele,
            string LibNiv1, string LibNiv2, string LibNiv3, string LibNiv4, string LibTaille, int? NbCode, OpMaj Maj, bool Quarantaine, long? NomCode,
            float? PvChp, string NomMag, string VilleMag, long? No_Marque, string NomSociete)
        {
            QteBar qte;
            if (NoCritmod == null || NoArticle == null || !_QtesBar.TryGetValue(NoArticle.Value, out qte))
                return;
            _QtesBar.Remove(NoArticle.Value);
            if (GetLignes(null, NoCritmod).Count == 0 && GetLignes().Count > 0)
                Sauvegarde(_ContexteMetier, true);
            TypeMvt type = GetAllMvtFlagType();
            int sens = type == TypeMvt.RetourFourOK || type == TypeMvt.RetourFourErr || type == TypeMvt.CorrectionMoins ? -1 : 1;
            foreach (Ligne ligne in GetAddLignes(_ContexteMetier, NoCritmod, qte.No_Magasin))
                ligne.AddDetail(_ContexteMetier, NoArticle, null, null, (decimal?)qte.PCF, (decimal?)qte.PA, (decimal?)qte.PV).Qte += sens * (int)qte.Qte;
        }

        /// <summary>The line of a code held by MAJBar (the codes of the last model, no other model following).</summary>
        public void CreateLigne(CreateLigne Ligne)
        {
            CreateLigne(Ligne.NoCode, Ligne.NoCritmod, Ligne.NoLibTaille, Ligne.NoArticle, Ligne.CodeBarre, Ligne.CodeMagasin, Ligne.CodeModele, Ligne.LibNiv1, Ligne.LibNiv2,
                Ligne.LibNiv3, Ligne.LibNiv4, Ligne.LibTaille, Ligne.NbCode, OpMaj.ToInsert, false, Ligne.NomCode, Ligne.PvChp, Ligne.NomMag, Ligne.VilleMag, Ligne.No_Marque, Ligne.NomSociete);
        }

        /// <summary>
        /// The number of the document's (first) header, allocated when it is written: the barcode
        /// price update gives it to the prices and articles it changes (no_prelevement).
        /// </summary>
        public MagicNumber NoPrelevementReception => _Entete.Cast<TClassTable>().Select(t => t.MagicNumber).FirstOrDefault();
    }
}

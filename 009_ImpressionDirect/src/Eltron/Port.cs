using System;
using TemplateObjet;

namespace ImpressionDirect.Eltron
{
    /// <summary>
    /// Le port du travail d'impression en cours sur ce fil (ouvert par CodePos.Open) : les octets
    /// du pilote lui sont envoyés par blocs (FlushBlock, une étiquette RFID à la fois). Une erreur
    /// d'envoi est gardée (IsErreur) : le pilote arrête alors le travail et plus rien n'est envoyé.
    /// </summary>
    public static partial class Port
    {
        [ThreadStatic] static CodePos _Pilote;
        [ThreadStatic] static Exception _Erreur;

        /// <summary>Début d'un travail du pilote : plus d'erreur.</summary>
        public static void Debut(CodePos Pilote)
        {
            _Pilote = Pilote;
            _Erreur = null;
        }

        /// <summary>Le dernier envoi du travail en cours a échoué.</summary>
        public static bool IsErreur => _Erreur != null;

        /// <summary>L'erreur du dernier envoi.</summary>
        public static Exception Erreur => _Erreur;

        /// <summary>Le travail de ce pilote a eu une erreur d'envoi.</summary>
        public static bool IsErreurDe(CodePos Pilote) => Pilote == _Pilote && _Erreur != null;

        /// <summary>
        /// Envoie au port le bloc écrit depuis le dernier envoi. Fin : dernier bloc du travail.
        /// Une erreur est gardée et écrite dans le journal, sans exception.
        /// </summary>
        public static void FlushBlock(ProgressTraitment Traitment, bool Fin)
        {
            if (_Pilote == null || _Erreur != null) return;
            Traitment?.CancelCheck();
            try
            {
                _Pilote.EnvoyerSortie();
            }
            catch (Exception e)
            {
                _Erreur = e;
                logger.ULog.AppLog.Error("Erreur d'envoi au port {0} : {1}", _Pilote.NomPort, e.Message);
            }
        }
    }
}

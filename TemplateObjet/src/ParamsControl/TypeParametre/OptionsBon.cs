using System;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    /// <summary>
    /// Printing options of one kind of voucher (gift cheque, credit note, deposit...): texts at
    /// the top and bottom of the ticket, days of validity, printing support and title.
    /// </summary>
    [Serializable]
    public partial class OptionsBon
    {
        public enum TSupport
        {
            TICKET,
            A4,
        }

        public string TextDebutTicket = "";
        public string TextFinTicket = "";
        public int NombreJours = 30;
        public TSupport Support = TSupport.TICKET;
        public string Titre = "";
    }
}

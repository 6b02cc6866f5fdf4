using System;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using RepGestionBase;

namespace norteRo.Metier
{
    /// <summary>The mailings (mailing) seen from a window.</summary>
    public static class IMailer
    {
        /// <summary>
        /// Once the window shows, a balloon tells how many mailings are closed but not sent yet
        /// (date_clo given, date_exp empty).
        /// </summary>
        public static class IMailerPlugin
        {
            public static void InsertMessageBubble(Form Fenetre)
            {
                Fenetre.Shown += delegate
                {
                    int n = 0;
                    SGBDM.Action(Fenetre, c => n = NombreAEnvoyer(c));
                    if (n > 0)
                        new ToolTip { IsBalloon = true, ToolTipTitle = LoadPack.Translate("Mailing") }
                            .Show(LoadPack.StringFormat("{0} mailing(s) à envoyer", n), Fenetre, 20, 60, 8000);
                };
            }

            public static int NombreAEnvoyer(ContexteMetier Contexte)
            {
                return (int)Contexte.SqlList<long>("SELECT count(*) FROM mailing WHERE date_clo IS NOT NULL AND date_exp IS NULL AND quarantaine = 0").Single();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using RepCommon;
using TemplateObjet;
using TemplateObjet.API;

namespace Ventes.HtmlFormat
{
    /// <summary>
    /// Html de la bannière du code débit (affichée en haut du html)
    /// </summary>
    class HTMLCodeDebit
    {
        /// <summary>
        /// les index du code débit 
        /// </summary>
        private enum eCodeDebit
        {
            [Description("Débit actuellement affiché")]
            CodeDebit,
            [Description("Débit en attente")]
            EnAttente
        }

        /// <summary>
        /// Builds the one-row banner; the header text says whether the debit is the current one or
        /// on hold, while the cell id stays CodeDebit in both cases so styling does not change.
        /// </summary>
        public List<String> Generation(long CodeDebit, Boolean EnAttente)
        {
            var miniHtmlBodyWriter = new MiniHtmlWriter();
            miniHtmlBodyWriter.Table();
            miniHtmlBodyWriter.Tr();
            //Ligne Code débit
            miniHtmlBodyWriter.Th("th_" + eCodeDebit.CodeDebit);
            if (EnAttente)
                miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCodeDebit.EnAttente));
            else
                miniHtmlBodyWriter.AddBody(EnumDescription.ReturnDescription(eCodeDebit.CodeDebit));
            miniHtmlBodyWriter.ThFin();
            miniHtmlBodyWriter.Td(eCodeDebit.CodeDebit.ToString());
            // The code is formatted with the current user's parameters, so that user must be set
            // before this is called.
            miniHtmlBodyWriter.AddBody(ProcedureFormatage.PCode(Parametre.CurrentUser.Params, null, CodeDebit));
            miniHtmlBodyWriter.TdFin();
            miniHtmlBodyWriter.TrFin();
            miniHtmlBodyWriter.TableFin();
            return miniHtmlBodyWriter.GenerationBody();
        }
       
    }
}

/*
 * VAT regimes with their French descriptions. `Sans` (0) carries an empty description, and 1 to 4
 * run from the basic exemption to the specific regimes, named `Agricole`.
 */
using System.ComponentModel;

namespace norteRo.Metier.BaseSetup
{
    public enum RegimeDeTva
    {
        [Description("")]
        Sans = 0,
        [Description(@"La franchise en base")]
        Base = 1,
        [Description(@"Le régime simplifié d’imposition (RSI)")]
        Simple = 2,
        [Description(@"Le régime réel normal (RN)")]
        Normal = 3,
        [Description(@"Les régimes spécifiques de TVA")]
        Agricole = 4
    }
}

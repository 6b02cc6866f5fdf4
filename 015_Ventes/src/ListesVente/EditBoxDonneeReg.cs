using System;
using System.Globalization;
using Listes;
using RepCommon;

namespace Ventes
{
    /// <summary>
    /// Editor of the data of a payment, read after the payment's behaviour: the cell holds
    /// { value, behaviour }; the value typed is a date for a deferred payment (Echeance), an
    /// amount for a foreign currency or a discount, a text otherwise (free text, card code).
    /// Donnee is { the value typed (the text for the abandon code), the behaviour }.
    /// </summary>
    public partial class EditBoxDonneeReg : BControlSaisieUnite
    {
        ComportementReglement _Comportement;

        bool EstDate => (_Comportement & ComportementReglement.Echeance) == ComportementReglement.Echeance;

        bool EstMontant => (_Comportement & (ComportementReglement.Devise | ComportementReglement.DevisePleinBillet)) != 0
            || (_Comportement & Remises) != 0;

        const ComportementReglement Remises = ComportementReglement.Remise | ComportementReglement.RemiseAuto | ComportementReglement.RemiseCarte;

        public override object Donnee
        {
            get
            {
                object v = Texte;
                if (!EstAbandon)
                {
                    if (EstDate && DateTime.TryParse(Texte, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime d)) v = d;
                    else if (EstMontant && LireDecimal(Texte, out decimal m)) v = m;
                }
                return new object[] { v, _Comportement };
            }
            set
            {
                object v = value;
                if (value is object[] a)
                {
                    v = a.Length > 0 ? a[0] : null;
                    if (a.Length > 1 && a[1] is ComportementReglement c) _Comportement = c;
                }
                if (v is DateTime d) Texte = d.ToString("d", CultureInfo.CurrentCulture);
                else if (v is decimal m) Texte = m.ToString("0.####", CultureInfo.CurrentCulture);
                else Texte = v == null || v is DBNull ? "" : Convert.ToString(v, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>A date for a deferred payment, an amount for a currency or a discount (the
        /// abandon code always).</summary>
        public override bool OnValidating()
        {
            if (EstAbandon) return true;
            if (EstDate) return DateTime.TryParse(Texte, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime d);
            if (EstMontant) return LireDecimal(Texte, out decimal m);
            return true;
        }
    }
}

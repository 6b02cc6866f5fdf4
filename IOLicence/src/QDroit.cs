namespace IOLicence
{
    /// <summary>
    /// A right an action asks (VBVerrouNext.Autorisation of a list): Droit must be held, or
    /// unlocked by a supervisor; DroitSansDeverrouillage, when the connected user holds it,
    /// forbids the unlock.
    /// </summary>
    public class QDroit
    {
        public readonly CSTRights Droit;

        public readonly CSTRights DroitSansDeverrouillage;

        public QDroit(CSTRights Droit, CSTRights DroitSansDeverrouillage = CSTRights.r_Default)
        {
            this.Droit = Droit;
            this.DroitSansDeverrouillage = DroitSansDeverrouillage;
        }
    }
}

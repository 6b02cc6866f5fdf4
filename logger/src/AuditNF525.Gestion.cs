namespace logger
{
    public partial class AuditNF525
    {
        /// <summary>Event 400: change of the fiscal year of a company.</summary>
        public void Audit400_ChangementExercice(string Descriptif)
        {
            Enregistrer(400, "Changement d'exercice", Descriptif);
        }

        /// <summary>Event 270: a parameter changed (name, old value, new value).</summary>
        public void Audit270_ModificationParametre(string Parametre, string Ancien, string Nouveau)
        {
            Enregistrer(270, "Modification de paramètre", string.Format("{0} : {1} -> {2}", Parametre, Ancien, Nouveau));
        }

        /// <summary>Event 128: change of the taxable entity (SIREN/SIRET).</summary>
        public void Audit128_Changementassujett(string Descriptif)
        {
            Enregistrer(128, "Changement d'assujetti", Descriptif);
        }
    }
}

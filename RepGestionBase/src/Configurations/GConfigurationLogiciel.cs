using System;

namespace RepGestionBase.Configurations
{
    /// <summary>
    /// Which software of the suite runs: the till (ViaCaisse) or the back-office (Polaris). Set by
    /// env POLARIS_LOGICIEL ("ViaCaisse"/"Polaris"), else the back-office.
    /// </summary>
    public class GConfigurationLogiciel
    {
        public enum ETypeLogiciel
        {
            Polaris = 0,
            ViaCaisse = 1,
        }

        ETypeLogiciel? _LogicielCourant;

        public ETypeLogiciel LogicielCourant
        {
            get
            {
                if (_LogicielCourant == null)
                {
                    ETypeLogiciel l;
                    _LogicielCourant = Enum.TryParse(Environment.GetEnvironmentVariable("POLARIS_LOGICIEL") ?? "", true, out l) ? l : ETypeLogiciel.Polaris;
                }
                return _LogicielCourant.Value;
            }
            set { _LogicielCourant = value; }
        }
    }
}

// PROBE ONLY (never committed): placeholder types so the compiler binds the method bodies.
using System; using System.Windows.Forms;
namespace Ventes {
public enum PhaseDeVente { Debut } //T:PhaseDeVente
public partial class OVentesNF525 { public class cu {} } //T:cu
}

/*
 * Contract for models that carry a readable and writable `Condition` string.
 */
namespace norteRo.Metier.BaseSetup.CommonApi.Models
{
    public interface iCondition
    {
        string Condition { get; set; }
    }
}

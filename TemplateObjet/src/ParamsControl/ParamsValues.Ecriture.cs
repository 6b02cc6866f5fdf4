/*
 * Stores one value as invariant text; a null value removes it, so the default applies again.
 */
namespace TemplateObjet.ParamsControl
{
    public partial class ParamsValues
    {
        public void SetValue(string Name, object Value)
        {
            if (Value == null) Stored.Remove(Name ?? "");
            else Stored[Name ?? ""] = Param.ToStored(Value);
            _LocalComportement = null;
        }
    }
}

/*
 * Same as GetInt, under the name that LocalComportement calls.
 */
namespace TemplateObjet.ParamsControl
{
    public partial class ParamsValues
    {
        public int GetInt32(string Name)
        {
            return GetInt(Name);
        }
    }
}

namespace TemplateObjet.ParamsControl
{
    // The set of parameter categories/params that each plug-in fills in SetParamsList
    // (the members are in ParamsSet.cs).
    public partial class ParamsSet
    {
    }
}

/*
 * A node of the parameter tree, linked to its parent by name; ParamsSet.GetChildren finds a node's
 * children by Parent and sorts them by Ordre.
 */
namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Une page (noeud) de l'arbre des paramètres, rangée sous sa catégorie parente ("" : racine).
    /// </summary>
    public partial class ParamCategory
    {
        public readonly string Parent;
        public readonly string Name;
        public readonly int Ordre;
        public readonly string Label;
        public readonly string Image;

        public ParamCategory(string Parent, string Name, string Label, string Image)
        {
            // A null parent or image becomes "", so a null parent lists the page among the roots;
            // Ordre stays 0 unless it is set.
            this.Parent = Parent ?? "";
            this.Name = Name;
            this.Label = Label;
            this.Image = Image ?? "";
        }

        public ParamCategory(string Parent, string Name, int Ordre, string Label) : this(Parent, Name, Label, "")
        {
            this.Ordre = Ordre;
        }

        public override string ToString() => Label;
    }
}

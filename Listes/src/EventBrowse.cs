namespace Listes
{
    /// <summary>Handler of a list (re)built (ListeAvecBouton.ApresConstructionListe).</summary>
    public delegate void EventBrowse(object sender, EventBrowseArgs e);
}

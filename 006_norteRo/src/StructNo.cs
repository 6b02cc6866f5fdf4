using System;

namespace norteRo
{
    /// <summary>
    /// Structure correspondant à un élément d'une liste numérique pour un fichier.
    /// </summary>
    /// <example>
    /// var elements = new List<StructNo>();
    /// elements.Add(new StructNo("A4", null, "A"));
    /// elements.Add(new StructNo("A2", 2, "B"));
    /// </example>
    public class StructNo
    {
        /// <summary>
        /// Nom du fichier
        /// </summary>
        public string RefFile { get; internal set; }
        /// <summary>
        /// Numéro de l'élément sur le fichier
        /// </summary>
        public Int64? No { set; get; }
        /// <summary>
        /// Code de contrôle :
        /// A : Création du document si l'élément n'existe pas.
        /// L : Chargement du document si l'élément existe.
        /// </summary>
        public string Control { get; internal set; }

        /// <summary>
        /// Constructeur de base
        /// </summary>
        public StructNo() { }
        
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="refFile">Nom du fichier</param>
        /// <param name="no">Numéro sur le fichier</param>
        /// <param name="control">Code de contrôle</param>
        public StructNo(string refFile, Int64? no, string control)
        {
            // Stores all three values exactly as given. A null number is allowed, as in the class
            // example.
            RefFile = refFile;
            No = no;
            Control = control;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="refFile">Nom du fichier</param>
        /// <param name="no">Numéro sur le fichier</param>
        public StructNo(string refFile, Int64? no)
        {
            RefFile = refFile;
            No = no;
            Control = "";
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="no">Numéro du document</param>
        public StructNo(Int64? no)
        {
            // Sets empty strings rather than null, so callers reading RefFile or Control get an
            // empty value instead of null.
            RefFile = "";
            No = no;
            Control = "";
        }
    }
}

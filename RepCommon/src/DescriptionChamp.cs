namespace RepCommon
{
    /// <summary>Description d'un champ de table : nom, type SQL, taille, précision</summary>
    public partial class DescriptionChamp
    {
        public readonly string Name;
        /// <summary>SQL type name ("character varying", "bigint", "numeric"...)</summary>
        public readonly string TypeSQL;
        /// <summary>
        /// Size: the maximum length of a text field, else the numeric precision (0 when none).
        /// </summary>
        public readonly int Taille;
        public readonly int Precision;
        public readonly int Echelle;
        public readonly bool Nullable;

        public DescriptionChamp(string Name, string TypeSQL, int? MaxLength, int? Precision, int? Scale, bool Nullable)
        {
            this.Name = Name;
            this.TypeSQL = TypeSQL;
            this.Precision = Precision ?? 0;
            this.Echelle = Scale ?? 0;
            this.Taille = MaxLength ?? (TypeSQL == "text" ? int.MaxValue : this.Precision);
            this.Nullable = Nullable;
        }

        public override string ToString() => Name;
    }
}

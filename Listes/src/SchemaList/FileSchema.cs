using System.ComponentModel;

namespace Listes.SchemaList
{
    /// <summary>
    /// A screen's description of one table of the database (Table): the boxes bound to the
    /// table's columns name it as their schema. A box holds the schema by its table name, so a
    /// FileSchema converts to that name.
    /// </summary>
    public partial class FileSchema : Component
    {
        public FileSchema()
        {
        }

        public FileSchema(IContainer container)
        {
            container?.Add(this);
        }

        /// <summary>Name of the table.</summary>
        public string Table { get; set; } = "";

        public static implicit operator string(FileSchema Schema)
        {
            return Schema?.Table ?? "";
        }

        public override string ToString()
        {
            return Table;
        }
    }
}

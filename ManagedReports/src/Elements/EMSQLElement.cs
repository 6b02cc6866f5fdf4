using System;

namespace ManagedReports.Elements
{
    /// <summary>Brick holding a SQL query (root tag <c>&lt;EMSQLElement </c>).</summary>
    [Serializable]
    public class EMSQLElement : EMElement
    {
        public string Sql = "";

        public static EMSQLElement FromXml(string xml) => ReadXml<EMSQLElement>(xml);

        public override string ExportToXml() => WriteXml();
    }
}

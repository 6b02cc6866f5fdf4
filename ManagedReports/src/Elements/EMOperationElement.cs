using System;
using System.Collections.Generic;

namespace ManagedReports.Elements
{
    /// <summary>
    /// Calculation brick (root tag <c>&lt;EMOperationElement </c>): an expression over the
    /// columns of other bricks, named by their UIDs.
    /// </summary>
    [Serializable]
    public class EMOperationElement : EMElement
    {
        public string Operation = "";
        public List<string> Operandes = new List<string>();

        public static EMOperationElement FromXml(string xml) => ReadXml<EMOperationElement>(xml);

        public override string ExportToXml() => WriteXml();

        public override List<string> CollectDependencyUID()
        {
            var l = base.CollectDependencyUID();
            l.AddRange(Operandes);
            return l;
        }
    }
}

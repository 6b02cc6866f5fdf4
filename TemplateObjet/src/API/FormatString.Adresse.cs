using System;

namespace TemplateObjet.API
{
    public static partial class FormatString
    {
        /// <summary>
        /// The address of one kind of page under a base address (the ticket's link): the kind is
        /// added as the last level of the path, before the query; "" when there is no base.
        /// </summary>
        public static string GetAdresse(string Adresse, string Type)
        {
            string a = (Adresse ?? "").Trim();
            if (a == "")
                return "";
            string t = (Type ?? "").Trim().Trim('/');
            if (t == "")
                return a;
            if (Uri.TryCreate(a, UriKind.Absolute, out Uri u) && !u.IsFile)
            {
                var b = new UriBuilder(u);
                b.Path = b.Path.TrimEnd('/') + "/" + Uri.EscapeDataString(t);
                return b.Uri.ToString();
            }
            return a.TrimEnd('/') + "/" + t;
        }
    }
}

using System;
using System.Data.Common;

namespace LienSGBDM
{
    /// <summary>
    /// The update of the program the administrator planned (table param_maj_polaris, row 16384):
    /// the version wanted and when. No date with a version: that version is ignored;
    /// DateTime.MinValue: the update is running.
    /// </summary>
    public partial class ParamMajPolaris
    {
        public const long NoParam = 16384;

        public string VersionWanted { get; set; } = "";

        public DateTime? DateWanted { get; set; }

        /// <summary>The stored plan (an empty plan when none is stored).</summary>
        public static ParamMajPolaris Load(DbConnection cnx)
        {
            ParamMajPolaris p = new ParamMajPolaris();
            using (DbCommand cmd = cnx.CreateCommand())
            {
                cmd.CommandText = "SELECT version_wanted, date_wanted FROM param_maj_polaris WHERE no_param_maj = @no";
                SGBDM.AddParam(cmd, "no", NoParam);
                using (DbDataReader r = cmd.ExecuteReader())
                {
                    if (r.Read())
                    {
                        p.VersionWanted = r.IsDBNull(0) ? "" : r.GetString(0);
                        p.DateWanted = r.IsDBNull(1) ? (DateTime?)null : r.GetDateTime(1);
                    }
                }
            }
            return p;
        }

        public void Save(DbConnection cnx)
        {
            using (DbCommand cmd = cnx.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO param_maj_polaris (no_param_maj, version_wanted, date_wanted) VALUES (@no, @v, @d) "
                    + "ON CONFLICT (no_param_maj) DO UPDATE SET version_wanted = EXCLUDED.version_wanted, date_wanted = EXCLUDED.date_wanted";
                SGBDM.AddParam(cmd, "no", NoParam);
                SGBDM.AddParam(cmd, "v", VersionWanted ?? "");
                SGBDM.AddParam(cmd, "d", DateWanted.HasValue ? (object)DateWanted.Value : null);
                cmd.ExecuteNonQuery();
            }
        }
    }
}

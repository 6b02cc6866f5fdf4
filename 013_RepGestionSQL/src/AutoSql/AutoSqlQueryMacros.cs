/*
 * Looks up named SQL subquery templates, each holding a {0} placeholder, in a fixed static
 * dictionary.
 */
using System.Collections.Concurrent;
using System;

namespace RepGestionSQL.AutoSql
{
    internal class AutoSqlQueryMacros
    {
        static private ConcurrentDictionary<string, string> _Macros = new ConcurrentDictionary<string, string>
        {
            ["photos"] = @"(SELECT ARRAY_ACCUM(no_photo) FROM (SELECT no_photo FROM listesequencephoto WHERE no_sequencephoto = {0} ORDER BY index) as photo_tri)",
            ["photo"] = @"(SELECT no_photo FROM (SELECT no_photo FROM listesequencephoto WHERE no_sequencephoto = {0} ORDER BY index LIMIT 1) as photo_tri)"
        };



        /// <summary>
        /// Get throws on an unknown name so a missing macro fails at once; TryGet below returns
        /// null instead for callers that can fall back.
        /// </summary>
        public static string Get(string macroName)
        {
            if (_Macros.TryGetValue(macroName, out var val))
                return val;

            throw new Exception(string.Format("Macro SQL '{0}' inconnu", macroName));
        }

        public static string TryGet(string macroName)
        {
            if (_Macros.TryGetValue(macroName, out var val))
                return val;
            return null;
        }
    }
}

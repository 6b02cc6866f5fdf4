using System;
using System.Linq;

namespace logger
{
    public partial class UEG_Error
    {
        /// <summary>Title of the error: its id (the maker's text for it is not in the repository).</summary>
        public string Titre => "[" + IdErr.ToString() + "]";

        /// <summary>Cause of the error: the arguments given with it.</summary>
        public string Cause => string.Join(" ", Args.Where(a => a != null && Convert.ToString(a) != "").Select(a => Convert.ToString(a)));

        /// <summary>Solution: the maker's text is not in the repository, nothing is shown.</summary>
        public string Solution => "";
    }
}

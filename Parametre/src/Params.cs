using System.ComponentModel;
using System.Diagnostics;

namespace Parametre
{
    /// <summary>
    /// Process-wide facts the controls check before touching data.
    /// </summary>
    public static partial class Params
    {
        private static bool? _DesignMode;

        /// <summary>
        /// True when the code runs inside a forms designer (no database, no user): controls and
        /// components then skip their loading.
        /// </summary>
        public static bool DesignMode
        {
            get
            {
                if (_DesignMode == null)
                {
                    bool Design = LicenseManager.UsageMode == LicenseUsageMode.Designtime;
                    if (!Design)
                    {
                        try
                        {
                            string Name = Process.GetCurrentProcess().ProcessName.ToLowerInvariant();
                            Design = Name == "devenv" || Name == "xdesproc";
                        }
                        catch
                        {
                        }
                    }
                    _DesignMode = Design;
                }
                return _DesignMode.Value;
            }
            set { _DesignMode = value; }
        }
    }
}

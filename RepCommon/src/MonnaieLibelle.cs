using System;

namespace RepCommon
{
    /// <summary>
    /// Currency bits of reglement.flag: a mode issued in a local currency (LocalEuro) is left out
    /// of the accounting export; Euro is an ordinary mode, with no kind bit (see ReglementFlag).
    /// </summary>
    [Flags]
    public enum MonnaieLibelle
    {
        Euro = 0,
        LocalEuro = 0x4000,
    }
}

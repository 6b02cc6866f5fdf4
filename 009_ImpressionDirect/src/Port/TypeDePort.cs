namespace Port
{
    /// <summary>Kind of port a device of the till (customer display...) is wired to.</summary>
    public enum TypeDePort
    {
        /// <summary>No port: the device is not used.</summary>
        DP_PasDeProt,
        /// <summary>A serial device (/dev/tty..., COMn).</summary>
        DP_Serie,
        /// <summary>A file or other device path.</summary>
        DP_Fichier,
        /// <summary>A network device (tcp://host:port).</summary>
        DP_Reseau,
    }
}

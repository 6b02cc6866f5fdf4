using System.IO;

namespace RepGestionBase
{
    /// <summary>Receives the extracted NF525 audit trail; the stream is valid during the call only.</summary>
    public delegate void AuditNF525ExtractEventHandler(Stream stream);
}

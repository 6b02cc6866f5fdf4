namespace RepCommon
{
    /// <summary>
    /// Settings of an RFID partner access (one per API token). Apart from WebConnectConfig so that
    /// the objects of the API tell the two partners apart (overloads of their Post methods).
    /// </summary>
    public class ApiRFIDConfig
    {
    }
}

/*
 * Holds a stream to upload with an optional file name and content type. The two shorter
 * constructors chain to the full one, passing null for whatever they leave out, and the properties
 * are set only there.
 */
using System.IO;

namespace Vega.PolarisMailing
{
    /// <summary>
    /// A file sent to the SMS provider's API (multipart upload).
    /// </summary>
    public class FileParameter
    {
        public FileParameter(Stream data) : this(data, null, null) { }

        public FileParameter(Stream data, string fileName) : this(data, fileName, null) { }

        public FileParameter(Stream data, string fileName, string contentType)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public Stream Data { get; private set; }

        public string FileName { get; private set; }

        public string ContentType { get; private set; }
    }
}

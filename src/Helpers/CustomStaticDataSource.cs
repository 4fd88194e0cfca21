using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace DRAVIRIO.Tickets.API.Helpers
{
    /// <summary>
    /// Hands SharpZipLib the stream of a file to add to an existing zip, read from its start.
    /// </summary>
    public class CustomStaticDataSource : IStaticDataSource
    {
        private Stream _stream;

        public Stream GetSource()
        {
            return _stream;
        }

        public void SetStream(Stream inputStream)
        {
            _stream = inputStream;
            _stream.Position = 0;
        }
    }
}

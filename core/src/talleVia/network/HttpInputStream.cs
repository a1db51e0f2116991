/*
 * Adapts an HTTP response to the shared input stream type. Reads and skips go through a
 * BinaryReader over the response body, and properties are looked up in the response headers. The
 * constructor blocks until the body stream is available.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using core.talleVia.@file;
using core.talleVia.types;
using JetBrains.Annotations;

namespace core.talleVia.network
{
    internal class HttpInputStream : otInputStream
    {
        private readonly BinaryReader _reader;
        private readonly HttpResponseHeaders _responseHeaders;

        public HttpInputStream([NotNull] HttpResponseMessage response)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));
            _reader = new BinaryReader(response.Content.ReadAsStreamAsync().Result);
            _responseHeaders = response.Headers;
        }

        /// <summary>
        /// Returns the number of bytes read, which may be fewer than requested, and 0 at the end of
        /// the stream.
        /// </summary>
        public override int read(byte[] pData, int dataOffset, int length) => _reader.Read(pData, dataOffset, length);

        public override void skip(int length)
        {
            for (var i = 0; i < length; i++)
            {
                // Reading past the end throws EndOfStreamException, so skipping beyond the body
                // fails.
                _reader.ReadByte();
            }
        }

        public override otMutableString GetProperty(string propertyName)
        {
            // Only response headers are searched, not content headers such as Content-Type. The
            // first value of the header is used, and blank values come back as null.
            string retVal = _responseHeaders != null && _responseHeaders.TryGetValues(propertyName, out var values)
                ? values.FirstOrDefault()
                : null;
            return string.IsNullOrWhiteSpace(retVal) ? null : (otMutableString)retVal;
        }
    }
}

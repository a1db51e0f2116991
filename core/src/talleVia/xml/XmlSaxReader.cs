/*
 * Drives a SAX-style callback parser from a pull-based XmlReader. Parse wraps the IReadStream as a
 * forward-only Stream and turns DTD processing on. It resolves well-known DTDs from memory and the
 * XHTML 1.1 DTD from a local file, and leaves namespaces unresolved. It forwards elements, end
 * tags, text, CDATA and comments to the parser between StartDocumentEvent and EndDocumentEvent.
 * CancelParsing can be called from another thread and works through the token source that Parse
 * keeps in _cts while reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Resolvers;
using core.pelmeTia;
using core.talleVia.file;
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.talleVia.xml.sax2;
using JetBrains.Annotations;
using static core.deprecated.dortaRia.common.otEnum;

namespace core.talleVia.xml {
  internal class XmlSaxReader : otObject, ISaxReader {
    /// <summary>
    /// Set only while Parse is running and null otherwise, so CancelParsing has no effect outside a
    /// parse.
    /// </summary>
    private CancellationTokenSource _cts;

    /// <summary>
    /// XmlReader only needs Read, so every other Stream member throws.
    /// </summary>
    private class ReadStreamAdapter : Stream {
      private readonly IReadStream _backingStream;

      public ReadStreamAdapter([NotNull] IReadStream backingStream) {
        if (backingStream == null) {
          throw new ArgumentNullException(nameof(backingStream));
        }
        _backingStream = backingStream;
      }

      public override bool CanRead => true;

      public override int Read(byte[] buffer, int offset, int count) {
        return _backingStream.Read(buffer, offset, count);
      }

      public override bool CanWrite => false;

      public override void Write(byte[] buffer, int offset, int count) {
        throw new NotSupportedException();
      }

      public override void SetLength(long value) {
        throw new NotSupportedException();
      }

      public override void Flush() {
        throw new NotSupportedException();
      }

      public override bool CanSeek => false;

      public override long Seek(long offset, SeekOrigin origin) {
        throw new NotSupportedException();
      }

      public override long Length {
        get { throw new NotSupportedException(); }
      }

      public override long Position {
        get { throw new NotSupportedException(); }
        set { throw new NotSupportedException(); }
      }
    }

    /// <summary>
    /// LookupNamespace returns an empty string instead of null for every prefix, so prefixed names
    /// resolve to the empty namespace. Declarations and scopes are ignored.
    /// </summary>
    private class NoNamespaceManager : XmlNamespaceManager {
      public NoNamespaceManager(NameTable nameTable) : base(nameTable) {}

      public override string DefaultNamespace => string.Empty;

      public override void PushScope() {}

      public override bool PopScope() {
        return false;
      }

      public override void AddNamespace(string prefix, string uri) {}

      public override void RemoveNamespace(string prefix, string uri) {}

      public override System.Collections.IEnumerator GetEnumerator() {
        return null;
      }

      public override IDictionary<string, string> GetNamespacesInScope(XmlNamespaceScope scope) {
        return null;
      }

      public override string LookupNamespace(string prefix) {
        return string.Empty;
      }

      public override string LookupPrefix(string uri) {
        return null;
      }

      public override bool HasNamespace(string prefix) {
        return false;
      }
    }

    /// <summary>
    /// Only an http request for the XHTML 1.1 DTD is answered, from a flattened copy at a path
    /// relative to the current directory. Any other external resource throws XmlException, so
    /// nothing is fetched from the network.
    /// </summary>
    private class CachingResolver : XmlUrlResolver {
      public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn) {
        if (absoluteUri == null) {
          throw new ArgumentNullException(nameof(absoluteUri));
        }

        if (absoluteUri.Scheme == "http" &&
            (ofObjectToReturn == null || ofObjectToReturn == typeof(Stream)) &&
            absoluteUri.AbsolutePath.Equals("/TR/xhtml11/DTD/xhtml11.dtd",
                                            StringComparison.OrdinalIgnoreCase)) {
          return File.OpenRead(@"Resources/DTD/xhtml11-flat.dtd");
        }

        throw new XmlException("Cannot resolve external resource '" + absoluteUri + "'.");
      }
    }

    public void Parse(IReadStream stream,
                      otCoreSaxReader parser,
                      TextEncodingType encoding) {
      var nameTable = new NameTable();
      // Parsing the name "Parse" yields DtdProcessing.Parse, so DTDs in the document are
      // processed.
      Enum.TryParse("Parse", out DtdProcessing dtdProcessing);
      var readerSettings = new XmlReaderSettings {
          DtdProcessing = dtdProcessing,
          CheckCharacters = false,
          XmlResolver =
              new XmlPreloadedResolver(new CachingResolver(), XmlKnownDtds.All)
      };
      var parserContext = new XmlParserContext(nameTable,
                                               new NoNamespaceManager(nameTable),
                                               null,
                                               XmlSpace.None);
      // For any other encoding the context encoding stays unset, and the reader works out the
      // encoding from the stream.
      switch (encoding) {
        case TextEncodingType.Encoding_UTF_8:
          parserContext.Encoding = Encoding.UTF8;
          break;
        case TextEncodingType.Encoding_UTF_16:
        case TextEncodingType.Encoding_UTF_16LE:
          parserContext.Encoding = Encoding.Unicode;
          break;
        case TextEncodingType.Encoding_UTF_16BE:
          parserContext.Encoding = Encoding.BigEndianUnicode;
          break;
      }
      // _cts is stored so CancelParsing can reach it. Cancellation is checked before each Read, so
      // it takes effect between nodes.
      using (var cts = _cts = new CancellationTokenSource()) {
        using (var readStreamAdapter = new ReadStreamAdapter(stream))
        using (var xmlReader = XmlReader.Create(readStreamAdapter,
                                                readerSettings,
                                                parserContext)) {
          parser.StartDocumentEvent();
          try {
            while (!_cts.IsCancellationRequested && xmlReader.Read()) {
              switch (xmlReader.NodeType) {
                case XmlNodeType.Element:
                  var name = xmlReader.Name;
                  // IsEmptyElement is read before walking the attributes, because
                  // MoveToNextAttribute moves the reader onto attribute nodes. For a self-closing
                  // element such as <br/>, "br" gets a start event followed at once by an end
                  // event.
                  var isEmpty = xmlReader.IsEmptyElement;
                  var attributes = new otDictionary();
                  while (xmlReader.MoveToNextAttribute()) {
                    attributes.SetValueForKey(xmlReader.Name, xmlReader.Value);
                  }
                  parser.StartTagEvent(name, attributes);
                  if (isEmpty) {
                    parser.EndTagEvent(name);
                  }
                  break;
                case XmlNodeType.EndElement:
                  parser.EndTagEvent(xmlReader.Name);
                  break;
                case XmlNodeType.Text:
                // Whitespace is reported as text as well. Node types not listed, such as
                // processing instructions and the doctype, are skipped.
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                  parser.TextEvent(xmlReader.Value);
                  break;
                case XmlNodeType.CDATA:
                  parser.CDataEvent(xmlReader.Value);
                  break;
                case XmlNodeType.Comment:
                  parser.CommentEvent(xmlReader.Value);
                  break;
              }
            }
          }
          catch (Exception e) {
            e.LogException();
          }
          finally {
            // Cleared here so a later CancelParsing finds nothing to cancel.
            _cts = null;
          }
          parser.EndDocumentEvent();
        }
      }
    }

    public void CancelParsing() {
      // A local copy lets the null check and Cancel use the same reference even if Parse clears
      // the field meanwhile.
      var cts = _cts;
      if (cts != null) {
        cts.Cancel();
      }
    }
  }
}

using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;

namespace BiblePlus.Views.Controls
{
    /// <summary>
    /// Read-only, non-interactive rich text built from an HTML fragment through an XSLT to XAML.
    /// </summary>
    public class HtmlFragmentDisplay : RichTextBox
    {
        public static readonly DependencyProperty HtmlFragmentProperty =
            DependencyProperty.Register("HtmlFragment", typeof (string), typeof (HtmlFragmentDisplay),
                new PropertyMetadata(null,
                    (o, args) => ((HtmlFragmentDisplay) o).GenerateFlowDocument()));

        public static readonly DependencyProperty MaximumVisibleLinesProperty =
            DependencyProperty.Register("MaximumVisibleLines", typeof (int), typeof (HtmlFragmentDisplay),
                new PropertyMetadata(0));

        /// <summary>
        /// Loaded once for all instances; null in the designer or when the resource is absent, and
        /// then every fragment renders as an empty document.
        /// </summary>
        static readonly Lazy<XslCompiledTransform> Transform = new Lazy<XslCompiledTransform>(() =>
        {
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue) return null;

            var resources = Application.GetResourceStream(new Uri("Views/Controls/HtmlToXAMLTransform.xslt", UriKind.Relative));
            if (resources == null) return null;

            var transform = new XslCompiledTransform();
            using (var xslReader = XmlReader.Create(resources.Stream)) { transform.Load(xslReader); }
            return transform;
        });

        CancellationTokenSource _cts;

        public string HtmlFragment
        {
            get { return (string) GetValue(HtmlFragmentProperty); }
            set { SetValue(HtmlFragmentProperty, value); }
        }

        public int MaximumVisibleLines
        {
            get { return (int) GetValue(MaximumVisibleLinesProperty); }
            set { SetValue(MaximumVisibleLinesProperty, value); }
        }

        public HtmlFragmentDisplay()
        {
            IsDocumentEnabled = false;
            IsReadOnly = true;
            IsHitTestVisible = false;
            BorderThickness = new Thickness(0);
            Background = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Each call replaces and cancels the previous render, so only the latest fragment's result
        /// is assigned to Document.
        /// </summary>
        async void GenerateFlowDocument()
        {
            var cts = new CancellationTokenSource();
            try
            {
                // Cancel any existing task:
                try { Interlocked.Exchange(ref _cts, cts)?.Cancel(); } catch { /* ignored */ }

                // Render the WPF element:
                var document = await CreateFlowDocument(HtmlFragment, cts.Token);
                // A newer call may have cancelled this one while awaiting; this stops a stale
                // document from overwriting the newer one.
                cts.Token.ThrowIfCancellationRequested();

                // An empty or failed fragment still replaces the old content with an empty
                // document.
                Document = document ?? new FlowDocument();

                // Limit the output to the given number of lines:
                if (document != null && MaximumVisibleLines > 0)
                {
                    // Counts lines from the start; GetLineStartPosition returns in i how many
                    // lines it actually moved, 0 at the end.
                    var position = document.ContentStart.GetLineStartPosition(0);

                    int totalLines = 0;
                    for (int i = 1; position != null && i != 0; position = position.GetLineStartPosition(1, out i))
                    {
                        totalLines += i;
                        if (totalLines > MaximumVisibleLines)
                        {
                            // Remember the pixel height for this position
                            Rect characterRect = position.GetCharacterRect(LogicalDirection.Forward);
                            // Height is set to the top of the first line past the limit, e.g.
                            // limit 2 cuts at the top of the third line. When the text fits,
                            // Height is left unchanged.
                            Height = characterRect.Top; // Assuming the height we want is the height of the visible lines

                            // Abandon the loop
                            break;
                        }
                    }

                    // Clear the global cancellation source:
                    Interlocked.Exchange(ref _cts, null);
                }
            }
            catch (OperationCanceledException)
            {
                // No action needed here but debugger should be configured to ignore exceptions of this type.
            }
            catch (XmlException)
            {
                // Malformed markup renders as an empty document unless a newer render has taken over.
                if (!cts.Token.IsCancellationRequested) Document = new FlowDocument();
            }
            finally
            {
                // The cancellation source is per method invocation:
                cts.Dispose();
            }
        }

        /// <summary>
        /// Returns null for blank input, a missing transform, or cancellation; the XSLT work runs
        /// off the UI thread.
        /// </summary>
        internal static async Task<FlowDocument> CreateFlowDocument(string htmlFragment, CancellationToken token)
        {
            var transform = Transform.Value;
            if (transform == null || String.IsNullOrWhiteSpace(htmlFragment)) return null;

            var xamlReader = await Task.Run(() =>
            {
                // Cancel fast if the token has been cancelled:
                if (token.IsCancellationRequested) return null;

                var xDoc = new XDocument();
                // The fragment is wrapped in one root element because XML needs a single root;
                // malformed markup throws from Parse.
                var htmlDoc = XDocument.Parse(String.Format("<div>{0}</div>", htmlFragment), LoadOptions.PreserveWhitespace);

                // Cancel fast if the token has been cancelled:
                if (token.IsCancellationRequested) return null;

                using (var writer = xDoc.CreateWriter())
                using (var reader = htmlDoc.CreateReader())
                {
                    var arguments = new XsltArgumentList();  // There are no input arguments for this transform.
                    transform.Transform(reader, arguments, writer);
                }

                // Cancel fast if the token has been cancelled:
                if (token.IsCancellationRequested) return null;

                // The output is parsed again so the reader handed back is independent of the
                // writer just closed.
                var doc = XDocument.Parse(xDoc.ToString(), LoadOptions.PreserveWhitespace);

                // Cancel fast if the token has been cancelled:
                if (token.IsCancellationRequested) return null;

                return doc.CreateReader();

            }, token);

            // Cancel fast if the token has been cancelled:
            if (token.IsCancellationRequested) return null;
            // XamlReader.Load runs on the calling thread after the await, because FlowDocument
            // objects belong to the thread that creates them.
            var flowDocument = XamlReader.Load(xamlReader) as FlowDocument;

            if (flowDocument != null)
            {
                // Remove the trailing line break:
                var lastBlock = flowDocument.Blocks.LastBlock as Paragraph;

                // ReSharper disable once PossibleNullReferenceException
                if (lastBlock?.Inlines.LastInline is LineBreak) lastBlock.Inlines.Remove(lastBlock.Inlines.LastInline);

                // Remove the default background:
                flowDocument.Background = new SolidColorBrush(Colors.Transparent);
            }

            // Cancellation during Load still discards the result.
            return token.IsCancellationRequested ? null : flowDocument;
        }
    }
}

using System;
using System.Net;
using System.Runtime.Serialization;
using core.sybeTor.library;
using core.pelmeTia;

namespace BiblePlus.ViewModels.Library
{
    [DataContract(Name = "B2C6F6F1-C63B-4433-BDB4-5FDEFE6FA114")]
    public class CopyrightViewModel : ViewModelBase
    {
        private readonly IDocument _doc;

        public CopyrightViewModel([JetBrains.Annotations.NotNull] IDocument doc)
        {
            if (doc == null) { throw new ArgumentNullException(nameof(doc)); }
            _doc = doc;
        }

        public string Content => BuildCopyrightContent();

        private string BuildCopyrightContent()
        {
            var content = "";

            var title = _doc.Title;
            if (_doc != null && title.NotNullOrWhiteSpace())
            {
                // Title, publisher and author are HTML-encoded, so characters such as < or & show
                // as text.
                var part0 = $@"<h1>Title</h1><p class=""italic"">{WebUtility.HtmlEncode(title)}</p>";
                var part1 = "";
                var publisher = _doc.GetPublisherName();
                if (publisher.NotNullOrWhiteSpace())
                {
                    part1 = $@"<h1>Publisher</h1><p class=""italic"">{WebUtility.HtmlEncode(publisher)}</p>";
                }

                var part2 = "";
                var author = _doc.GetAuthorString(true);
                if (author.NotNullOrWhiteSpace())
                {
                    part2 = $@"<h1>Author</h1><p class=""italic"">{WebUtility.HtmlEncode(author)}</p>";
                }

                var part3 = "";
                var copyright = _doc.GetCopyright();
                if (copyright.NotNullOrWhiteSpace())
                {
                    part3 = $@"<h1>Copyright</h1><p>{copyright}</p>";
                }

                content = $"<html><head>{part0}</head><body>{part1}{part2}{part3}</body></html>";
            }

            return content;
        }
    }
}

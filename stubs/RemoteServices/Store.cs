// Stand-in for the store (www.<host>/store/...: product_info, download_products, register_products,
// update_products, library_sync.php, product_manifest), as otStoreInfoDownloadTask,
// otFetchDocumentDefinitionTask/otStoreDownloader, otStoreRegisterTask, otStoreUpdateTask and
// LibraryPurchaseScanTask call it. Billing is not rebuilt: a product is paid only when a test calls
// MarkPaid, and free only when its DATA/store/<productId>/product.xml (the store's <document>
// element) says <price>0</price>. It serves the other files of that folder as the product's
// download, to free or paid products only. The licence (DRM manifest) server always refuses: it
// breaks off its answer, so the core's manifest download fails and no manifest file is saved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace stubs.RemoteServices
{
    internal class Store
    {
        private readonly Accounts mAccounts;
        private readonly string mFolder;
        private readonly HashSet<string> mPaid = new HashSet<string>();

        public Store(Accounts accounts, string folder)
        {
            mAccounts = accounts;
            mFolder = Path.Combine(folder, "store");
        }

        public void MarkPaid(string email, long productId)
        {
            Accounts.Account account = mAccounts.FindByEmail(email);
            if (account == null)
                throw new ArgumentException("no account " + email);
            lock (mPaid)
                mPaid.Add(account.Id + "/" + productId);
        }

        public Response Handle(Request r)
        {
            string action = r.Path.Substring(r.Path.LastIndexOf('/') + 1);
            if (r.Path.StartsWith("/store/files/"))
                return file(r);
            if (r.Path == "/store/br5/misc/library_sync.php")
                return Response.Json("{\"success\":\"0 carts registered\"}");
            if (!r.Path.StartsWith("/store/br5/app/in-app/xml/"))
                return null;
            var ids = (r.Param("productIds") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
            switch (action)
            {
                case "product_info":
                    return Response.Xml("<documents>\n" + string.Concat(ids.Select(id => product(id)?.OuterXml ?? "")) + "</documents>");
                case "download_products":
                    return Response.Xml("<documents>\n" + string.Concat(ids.Where(id => mayDownload(r, id)).Select(id => download(r, id))) + "</documents>");
                case "register_products":
                    return Response.Xml("<response><attempts>" + string.Concat(ids.Select(id => "<attempt><productId>" + id + "</productId><status>"
                        + (isFree(id) ? "registered" : product(id) != null ? "not_purchased" : "product_not_found") + "</status></attempt>")) + "</attempts></response>");
                case "update_products":
                    return Response.Xml("<response><totalItems>0</totalItems><products/><files/></response>");
                case "product_manifest":
                    return Response.Refused();
            }
            return null;
        }

        private XmlElement product(long id)
        {
            string path = Path.Combine(mFolder, id.ToString(), "product.xml");
            if (!File.Exists(path))
                return null;
            var doc = new XmlDocument();
            doc.Load(path);
            return doc.DocumentElement;
        }

        private bool isFree(long id)
        {
            return product(id)?["price"]?.InnerText.Trim() == "0";
        }

        private bool mayDownload(Request r, long id)
        {
            if (isFree(id))
                return true;
            Accounts.Account account = mAccounts.FromRequest(r);
            lock (mPaid)
                return account != null && mPaid.Contains(account.Id + "/" + id);
        }

        // The product's <document> with its files listed, each fetched from /store/files/<id>/<name>.
        private string download(Request r, long id)
        {
            XmlElement document = product(id);
            if (document == null)
                return "";
            if (document["price"] != null)
                document.RemoveChild(document["price"]);
            if (document["primaryProductId"] == null)
                document.AppendChild(document.OwnerDocument.CreateElement("primaryProductId")).InnerText = id.ToString();
            var files = new StringBuilder();
            int fileId = 1;
            foreach (string path in Directory.GetFiles(Path.Combine(mFolder, id.ToString())).Where(p => Path.GetFileName(p) != "product.xml").OrderBy(p => p))
            {
                string name = Path.GetFileName(path);
                string ext = Path.GetExtension(name).TrimStart('.').ToLowerInvariant();
                files.Append("<file><type>").Append(ext == "jpg" || ext == "png" ? "coverImage" : ext).Append("</type>")
                     .Append("<fileId>").Append(fileId++).Append("</fileId>")
                     .Append("<filename>").Append(SecurityElement.Escape(name)).Append("</filename>")
                     .Append("<href>").Append(r.BaseUrl).Append("/store/files/").Append(id).Append('/').Append(Uri.EscapeDataString(name)).Append("</href>")
                     .Append("<modified>").Append(modified(path)).Append("</modified>")
                     .Append("<size>").Append(new FileInfo(path).Length).Append("</size>")
                     .Append("<primaryProductId>").Append(id).Append("</primaryProductId></file>");
            }
            XmlElement filesElement = document.OwnerDocument.CreateElement("files");
            filesElement.InnerXml = files.ToString();
            document.AppendChild(filesElement);
            return document.OuterXml + "\n";
        }

        internal static long modified(string path)
        {
            return (long)(File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        private Response file(Request r)
        {
            string[] parts = r.Path.Substring("/store/files/".Length).Split('/');
            if (parts.Length != 2 || !long.TryParse(parts[0], out long id) || parts[1].Contains("..") || parts[1] == "product.xml")
                return null;
            if (!mayDownload(r, id))
                return Response.Status(403);
            string path = Path.Combine(mFolder, id.ToString(), parts[1]);
            return File.Exists(path) ? Response.File(path) : null;
        }
    }
}

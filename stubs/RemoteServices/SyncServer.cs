// Stand-in for the sync server (sync.<host>: /syncables/status.xml, /syncables/syncitem.xml,
// /syncables.xml?above=, /syncables/release_lock, /syncables/get_table_schema), as
// otGenericSyncServer and otSyncServerStatusService call it: a small working replacement that keeps
// each account's syncables per managed data set, numbers every change with the set's next sequence
// number, and serves the changes above a client's number back, so two devices' data meet. It keeps
// no device lock. The server's table versions (1 unless table_versions.txt beside the exe, or
// DATA/sync/table_versions.txt, has a "<table> <version>" line) and schemas
// (DATA/sync/schemas/<set>/<table>/<version>.sql) come from files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace stubs.RemoteServices
{
    internal class SyncServer
    {
        private class Item
        {
            public long Suid, Seq, Deleted;
            public string Table, ClientId;
            public List<KeyValuePair<string, string>> Datum;
        }

        private class DataSet
        {
            public long Seq;
            public readonly Dictionary<long, Item> Items = new Dictionary<long, Item>();
        }

        private readonly Accounts mAccounts;
        private readonly string mFolder;
        private readonly Dictionary<string, DataSet> mSets = new Dictionary<string, DataSet>();
        private readonly Dictionary<string, int> mTableVersions = new Dictionary<string, int>();
        // Row 1 of the client's syncable items table holds its sequence number, so item ids start well above it.
        private long mNextSuid = 1001;

        public SyncServer(Accounts accounts, string folder)
        {
            mAccounts = accounts;
            mFolder = Path.Combine(folder, "sync");
            foreach (string versions in new[] { Path.Combine(Path.GetDirectoryName(typeof(SyncServer).Assembly.Location), "table_versions.txt"), Path.Combine(mFolder, "table_versions.txt") })
            {
                if (!File.Exists(versions))
                    continue;
                foreach (string line in File.ReadAllLines(versions))
                {
                    string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2 && !parts[0].StartsWith("#"))
                        mTableVersions[parts[0]] = int.Parse(parts[1]);
                }
            }
        }

        private int tableVersion(string table)
        {
            return mTableVersions.TryGetValue(table, out int v) ? v : 1;
        }

        // Data sets are kept under their plain name: the sync client says "managed_notes", the status service may say "notes".
        private DataSet set(long customer, string name)
        {
            if (name.StartsWith("managed_"))
                name = name.Substring(8);
            string key = customer + "/" + name;
            if (!mSets.TryGetValue(key, out DataSet s))
                mSets[key] = s = new DataSet();
            return s;
        }

        public Response Handle(Request r)
        {
            if (r.Path == "/accounts/sign_out" || r.Path == "/syncables/release_lock")
                return Response.Text("ok");
            Accounts.Account account = mAccounts.FromRequest(r);
            if (account == null)
                return Response.Status(401);
            lock (mSets)
            {
                if (r.Path == "/syncables/status.xml")
                    return status(r, account.Id);
                if (r.Path == "/syncables/syncitem.xml")
                    return post(r, account.Id);
                if (r.Path == "/syncables.xml")
                    return updates(r, account.Id);
                if (r.Path.StartsWith("/syncables/get_table_schema/"))
                    return schema(r);
            }
            return null;
        }

        private Response status(Request r, long customer)
        {
            var xml = new StringBuilder("<customer>\n");
            xml.Append("  <user-id>").Append(customer).Append("</user-id>\n");
            xml.Append("  <system-status>online</system-status>\n");
            xml.Append("  <min-sync-version>4</min-sync-version>\n");
            var cutoffs = new List<KeyValuePair<string, long>>();
            string updateCount = r.Query["update_count"];
            if (updateCount != null)
            {
                foreach (string entry in updateCount.Split(','))
                {
                    int colon = entry.LastIndexOf(':');
                    if (colon > 0)
                        cutoffs.Add(new KeyValuePair<string, long>(entry.Substring(0, colon), long.Parse(entry.Substring(colon + 1))));
                }
            }
            var names = cutoffs.Select(c => c.Key).ToList();
            if (r.Query["managed_data_set"] != null && !names.Contains(r.Query["managed_data_set"]))
                names.Add(r.Query["managed_data_set"]);
            foreach (string name in names)
            {
                DataSet s = set(customer, name);
                string tag = name.Replace('_', '-');
                xml.Append("  <").Append(tag).Append("-sequence-number>").Append(s.Seq).Append("</").Append(tag).Append("-sequence-number>\n");
                foreach (var c in cutoffs.Where(c => c.Key == name))
                {
                    long count = s.Items.Values.Count(i => i.Seq > c.Value);
                    xml.Append("  <").Append(tag).Append("-update-count>").Append(count).Append("</").Append(tag).Append("-update-count>\n");
                }
            }
            return Response.Xml(xml.Append("</customer>").ToString());
        }

        private Response post(Request r, long customer)
        {
            var doc = new XmlDocument();
            doc.LoadXml(r.Body);
            XmlElement root = doc.DocumentElement;
            string text(string name) => root[name]?.InnerText.Trim();
            DataSet s = set(customer, text("managed-data-set"));
            string table = text("table-name");
            long suid = long.Parse(text("id") ?? "-1");
            var datum = new List<KeyValuePair<string, string>>();
            string clientId = null;
            foreach (XmlNode node in (System.Collections.IEnumerable)root["datum"]?.ChildNodes ?? new XmlNode[0])
            {
                if (node is XmlElement e)
                {
                    datum.Add(new KeyValuePair<string, string>(e.Name, e.InnerText.Trim()));
                    if (e.Name == "client-id")
                        clientId = e.InnerText.Trim();
                }
            }
            if (!s.Items.TryGetValue(suid, out Item item))
                item = s.Items.Values.FirstOrDefault(i => i.Table == table && clientId != null && i.ClientId == clientId);
            if (item == null)
            {
                item = new Item { Suid = mNextSuid++, Table = table, ClientId = clientId };
                s.Items[item.Suid] = item;
            }
            item.Deleted = long.Parse(text("deleted") ?? "0");
            item.Datum = datum;
            item.Seq = ++s.Seq;
            return Response.Xml(write(item));
        }

        private Response updates(Request r, long customer)
        {
            DataSet s = set(customer, r.Query["managed_data_set"]);
            long above = long.Parse(r.Query["above"] ?? "-1");
            var items = s.Items.Values.Where(i => i.Seq > above).OrderBy(i => i.Seq).ToList();
            // With nothing above the client's number the reply is no update bundle, and the client takes the set's number.
            if (items.Count == 0)
                return Response.Xml("<nil-classes type=\"array\"/>");
            var xml = new StringBuilder("<syncables type=\"array\">\n");
            foreach (Item item in items)
                xml.Append(write(item));
            return Response.Xml(xml.Append("</syncables>").ToString());
        }

        private string write(Item item)
        {
            var xml = new StringBuilder("<syncable>\n");
            xml.Append("  <id>").Append(item.Suid).Append("</id>\n");
            xml.Append("  <table-name>").Append(SecurityElement.Escape(item.Table)).Append("</table-name>\n");
            xml.Append("  <table-version>").Append(tableVersion(item.Table)).Append("</table-version>\n");
            xml.Append("  <sequence-number>").Append(item.Seq).Append("</sequence-number>\n");
            xml.Append("  <deleted>").Append(item.Deleted).Append("</deleted>\n");
            xml.Append("  <datum>\n");
            foreach (var column in item.Datum)
                xml.Append("    <").Append(column.Key).Append(">").Append(SecurityElement.Escape(column.Value)).Append("</").Append(column.Key).Append(">\n");
            return xml.Append("  </datum>\n</syncable>\n").ToString();
        }

        // .../get_table_schema/<set>/<table>/<fromVersion>.xml: the schemas and migrations above fromVersion the folder holds.
        private Response schema(Request r)
        {
            string[] parts = r.Path.Substring("/syncables/get_table_schema/".Length).Split('/');
            var xml = new StringBuilder("<managed-data-schemas type=\"array\">\n");
            if (parts.Length == 3)
            {
                string folder = Path.Combine(mFolder, "schemas", parts[0], parts[1]);
                int from = int.Parse(Path.GetFileNameWithoutExtension(parts[2]));
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder, "*.sql"))
                    {
                        int version = int.Parse(Path.GetFileNameWithoutExtension(file));
                        if (version > from)
                            xml.Append("  <managed-data-schema>\n    <table-version>").Append(version).Append("</table-version>\n    <sqlite3-schema>")
                               .Append(SecurityElement.Escape(File.ReadAllText(file))).Append("</sqlite3-schema>\n  </managed-data-schema>\n");
                    }
                }
            }
            return Response.Xml(xml.Append("</managed-data-schemas>").ToString());
        }
    }
}

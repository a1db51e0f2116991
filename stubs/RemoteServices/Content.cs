// Stand-in for the reading-plan template store (download_reading_templates, as
// otDailyReadingDownloadManager calls it, and /store/br5/app/daily_reading/json, as
// DailyReadingWebService reads it) and for the message center (www.<host>/app/*.json, as
// melreTor/messages/* call it): small working replacements serving what their folders hold.
//   DATA/templates/readingtemplate_<id>.sqlite  a template file; readingtemplate_<id>.json its details
//                                               ({"template_id":"<id>","title":..,"source_name":..,"description":..})
//   DATA/messages/message_channels.json, messages.json, <id>.html  the message center's answers
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace stubs.RemoteServices
{
    internal class Content
    {
        private const string JsonBase = "/store/br5/app/daily_reading/json";
        private readonly string mTemplates, mMessages;

        public Content(string folder)
        {
            mTemplates = Path.Combine(folder, "templates");
            mMessages = Path.Combine(folder, "messages");
        }

        public Response Handle(Request r)
        {
            string p = r.Path;
            if (p.StartsWith("/app/"))
                return messages(r, p.Substring(5));
            if (p.StartsWith("/templates/files/"))
            {
                string path = Path.Combine(mTemplates, Path.GetFileName(p));
                return File.Exists(path) ? Response.File(path) : null;
            }
            if (p == JsonBase)
                return Response.Json("{\"all_templates\":\"" + r.BaseUrl + JsonBase + "/all\",\"template_details\":\"" + r.BaseUrl + JsonBase
                    + "/details/{{id}}\",\"search_templates\":\"" + r.BaseUrl + JsonBase + "/search?q={{query}}\"}");
            if (p == JsonBase + "/all")
                return Response.Json("[" + string.Join(",", details().Select(d => d.Value)) + "]");
            if (p == JsonBase + "/search")
            {
                string query = r.Query["q"] ?? "";
                return Response.Json("[" + string.Join(",", details().Where(d => text(d.Value, "title").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0
                    || text(d.Value, "description").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).Select(d => d.Value)) + "]");
            }
            if (p.StartsWith(JsonBase + "/details/"))
            {
                string path = Path.Combine(mTemplates, "readingtemplate_" + long.Parse(p.Substring(p.LastIndexOf('/') + 1)) + ".json");
                return File.Exists(path) ? Response.Json(File.ReadAllText(path)) : null;
            }
            if (p == "/store/br5/app/in-app/xml/download_reading_templates")
                return Response.Xml("<documents>\n" + string.Concat((r.Param("templateIds") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(long.Parse).Select(id => template(r, id))) + "</documents>");
            return null;
        }

        private IEnumerable<KeyValuePair<long, string>> details()
        {
            if (!Directory.Exists(mTemplates))
                return new KeyValuePair<long, string>[0];
            return Directory.GetFiles(mTemplates, "readingtemplate_*.json").OrderBy(f => f)
                .Select(f => new KeyValuePair<long, string>(long.Parse(Regex.Match(Path.GetFileName(f), @"\d+").Value), File.ReadAllText(f)));
        }

        private static string text(string json, string key)
        {
            var o = new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>;
            return o != null && o.TryGetValue(key, out object v) && v != null ? v.ToString() : "";
        }

        // The template's definition: one readingPlanTemplate file, fetched from /templates/files/<name>.
        private string template(Request r, long id)
        {
            string name = "readingtemplate_" + id + ".sqlite";
            string path = Path.Combine(mTemplates, name);
            if (!File.Exists(path))
                return "";
            string detailsPath = Path.ChangeExtension(path, ".json");
            string title = File.Exists(detailsPath) ? text(File.ReadAllText(detailsPath), "title") : name;
            return "<document><identifier>template_id:" + id + "</identifier><name>" + SecurityElement.Escape(title) + "</name><files><file>"
                + "<type>readingPlanTemplate</type><fileId>1</fileId><filename>" + name + "</filename>"
                + "<href>" + r.BaseUrl + "/templates/files/" + name + "</href><modified>" + Store.modified(path) + "</modified>"
                + "<size>" + new FileInfo(path).Length + "</size><planTemplateId>" + id + "</planTemplateId></file></files></document>\n";
        }

        private Response messages(Request r, string action)
        {
            switch (action)
            {
                case "message_channels.json":
                    return served("message_channels.json", "{\"message_channels\":[]}");
                case "messages.json":
                    return served("messages.json", "{\"messages\":[],\"featured\":[],\"push\":[]}");
                case "message_subscriptions.json":
                    return Response.Text(r.Param("message_channel_id") ?? "");
                case "message_interactions.json":
                    return Response.Text("true");
                case "installs.json":
                case "installs/sync.json":
                    return Response.Json("{}");
            }
            // messages/<id> and messages/<id>/featured: the message's page.
            Match m = Regex.Match(action, @"^messages/(\d+)(/featured)?$");
            string page = Path.Combine(mMessages, m.Groups[1].Value + ".html");
            return m.Success && File.Exists(page) ? Response.File(page, "text/html; charset=utf-8") : null;
        }

        private Response served(string name, string empty)
        {
            string path = Path.Combine(mMessages, name);
            return Response.Json(File.Exists(path) ? File.ReadAllText(path) : empty);
        }
    }
}

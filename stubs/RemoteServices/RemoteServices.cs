// Stand-in for the maker's remote hosts (sync.<host> and www.<host>): one local HTTP service on a
// loopback port that answers the paths the core's clients call. Start it with
//   mono RemoteServices.exe 127.0.0.1:PORT DATA_FOLDER
// or in-process with RemoteServices.Start(...), and point the core at it with UrlOverrides()
// (IRalvoLiaUrlManager.OverrideValues, the app's UrlManagerOverrides setting).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace stubs.RemoteServices
{
    public class RemoteServices
    {
        private readonly HttpListener mListener = new HttpListener();
        private readonly Accounts mAccounts = new Accounts();
        private readonly SyncServer mSync;
        private readonly Store mStore;
        private readonly Content mContent;

        public string HostAndPort { get; }
        public string Folder { get; }

        private RemoteServices(string hostAndPort, string folder)
        {
            HostAndPort = hostAndPort;
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            mSync = new SyncServer(mAccounts, Folder);
            mStore = new Store(mAccounts, Folder);
            mContent = new Content(Folder);
        }

        /// <summary>Starts listening on "host:port" (port 0 picks a free one) and serves the folder.</summary>
        public static RemoteServices Start(string hostAndPort, string folder)
        {
            string[] parts = hostAndPort.Split(':');
            if (parts.Length == 2 && parts[1] == "0")
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                hostAndPort = parts[0] + ":" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var services = new RemoteServices(hostAndPort, folder);
            services.mListener.Prefixes.Add("http://" + hostAndPort + "/");
            services.mListener.Start();
            new Thread(services.listen) { IsBackground = true, Name = "RemoteServices" }.Start();
            return services;
        }

        public void Stop()
        {
            mListener.Close();
        }

        /// <summary>Billing is not rebuilt: only this call (made by a test) marks a product paid.</summary>
        public void MarkPaid(string email, long productId)
        {
            mStore.MarkPaid(email, productId);
        }

        /// <summary>The URL manager overrides (key, value) that point the core at this service.</summary>
        public IEnumerable<Tuple<string, string>> UrlOverrides()
        {
            return new[]
            {
                Tuple.Create("HTTP_URL_PREFIX_WCHAR", "http://"),
                Tuple.Create("HTTPS_URL_PREFIX_WCHAR", "http://"),
                Tuple.Create("SYNC_SUBDOMAIN_WCHAR", ""),
                Tuple.Create("WEB_SUBDOMAIN_WCHAR", ""),
                Tuple.Create("RALVOLIA_DOT_COM_WCHAR", HostAndPort),
                Tuple.Create("STORE_SERVER_WCHAR", HostAndPort),
            };
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: RemoteServices.exe 127.0.0.1:PORT DATA_FOLDER");
                return 2;
            }
            RemoteServices services = Start(args[0], args[1]);
            Console.WriteLine("Listening on http://" + services.HostAndPort + "/ serving " + services.Folder);
            Console.WriteLine("UrlManagerOverrides:");
            foreach (var o in services.UrlOverrides())
                Console.WriteLine("  " + o.Item1 + " = " + o.Item2);
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            services.Stop();
            return 0;
        }

        private void listen()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = mListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => handle(context));
            }
        }

        private void handle(HttpListenerContext context)
        {
            Response response;
            try
            {
                var request = new Request(context.Request);
                response = route(request) ?? Response.Status(404);
            }
            catch (Exception e)
            {
                response = Response.Text(e.ToString());
                response.Code = 500;
            }
            if (response.Refuse)
            {
                context.Response.ContentLength64 = 1;
                context.Response.Abort();
                return;
            }
            try
            {
                context.Response.StatusCode = response.Code;
                context.Response.ContentType = response.ContentType;
                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        private Response route(Request r)
        {
            string p = r.Path;
            if (p.StartsWith("/syncables") || p == "/accounts/sign_out")
                return mSync.Handle(r);
            if (p.StartsWith("/store/br5/app/in-app/xml/login") || p.StartsWith("/store/br5/app/in-app/xml/create_account") || p == "/store/do_forgot.php")
                return mAccounts.Handle(r);
            if (p.StartsWith("/store/br5/app/in-app/xml/download_reading_templates") || p.StartsWith("/store/br5/app/daily_reading/json") || p.StartsWith("/templates/") || p.StartsWith("/app/"))
                return mContent.Handle(r);
            if (p.StartsWith("/store/"))
                return mStore.Handle(r);
            return null;
        }
    }

    /// <summary>One request as the handlers read it: path, query, form body and credentials.</summary>
    internal class Request
    {
        public string Method, Path, Body, BaseUrl, AuthUser, AuthPassword;
        public NameValueCollection Query, Form;

        public Request(HttpListenerRequest request)
        {
            Method = request.HttpMethod;
            BaseUrl = "http://" + request.Url.Authority;
            // Some clients append "&name=value" to a URL that has no "?" yet; read the first "&" as "?".
            string raw = request.RawUrl;
            int q = raw.IndexOfAny(new[] { '?', '&' });
            Path = HttpUtility.UrlDecode(q < 0 ? raw : raw.Substring(0, q)).TrimEnd('/');
            Query = HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1));
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                Body = reader.ReadToEnd();
            Form = (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded")
                ? HttpUtility.ParseQueryString(Body) : new NameValueCollection();
            string auth = request.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Basic "))
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
                int colon = pair.IndexOf(':');
                if (colon > 0)
                {
                    AuthUser = pair.Substring(0, colon);
                    AuthPassword = pair.Substring(colon + 1);
                }
            }
        }

        /// <summary>A value from the form body, else from the query string.</summary>
        public string Param(string name)
        {
            return Form[name] ?? Query[name];
        }
    }

    internal class Response
    {
        public int Code = 200;
        public string ContentType = "text/plain; charset=utf-8";
        public byte[] Body = new byte[0];
        public bool Refuse;

        public static Response Text(string text, string contentType = "text/plain; charset=utf-8")
        {
            return new Response { ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static Response Xml(string xml)
        {
            return Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + xml, "text/xml; charset=utf-8");
        }

        public static Response Json(string json)
        {
            return Text(json, "application/json; charset=utf-8");
        }

        public static Response File(string path, string contentType = "application/octet-stream")
        {
            return new Response { ContentType = contentType, Body = System.IO.File.ReadAllBytes(path) };
        }

        public static Response Status(int code)
        {
            return new Response { Code = code };
        }

        /// <summary>
        /// Breaks off the answer: the headers promise a body that never comes, so the client's
        /// download fails and it keeps nothing.
        /// </summary>
        public static Response Refused()
        {
            return new Response { Refuse = true };
        }
    }
}

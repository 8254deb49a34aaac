/*
 * Builds a new site directory from the project's src output, fills its App_Data with SQLite
 * databases made from SQL scripts, and starts ESignServer on a free loopback port. That port is
 * written into the copied Web.config. It then hosts the site in its own ASP.NET AppDomain. Tests
 * call Send, or the Get/Post/Put/Delete helpers. These pass the method, URL, header lines and JSON
 * body to SiteHost.Process in that domain, which returns status and body text. All setup runs
 * once, in the static constructor, before any helper is first used. Test parallelization is turned
 * off for the assembly, so tests share the one host and database one at a time.
 */
using Newtonsoft.Json.Linq;
using QUADARIO.Security;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The service as it is deployed: src/ (Web.config, Global.asax, bin/) copied to a fresh
    /// site with a fresh App_Data made from the shipped schemas, hosted in-process by Mono's
    /// ASP.NET runtime, with the e-signature stand-in on the port the site's Web.config names.
    /// Requests carry tokens from the sign-in stand-in.
    /// </summary>
    public static class TestHost
    {
        /// <summary>
        /// The nearest directory above the test output that holds src/Security.csproj.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// A new temp directory for each run, made unique with a GUID.
        /// </summary>
        public static readonly string Site = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("n"));
        public const string Admin = "admin@security.local";
        public const string ESignKey = "esign-local-key";
        /// <summary>
        /// A proxy into the site's AppDomain, and every request goes through it.
        /// </summary>
        private static readonly SiteHost host;
        private static readonly ESignServer.ESignServer esign;

        static TestHost()
        {
            string src = Path.Combine(Root, "src");
            Directory.CreateDirectory(Path.Combine(Site, "bin"));
            // The site's bin gets every file from src/bin and also this test assembly, because
            // ApplicationHost loads SiteHost from the site's own bin.
            foreach (var file in Directory.GetFiles(Path.Combine(src, "bin")))
                File.Copy(file, Path.Combine(Site, "bin", Path.GetFileName(file)));
            File.Copy(typeof(TestHost).Assembly.Location, Path.Combine(Site, "bin", "Security.Tests.dll"));
            File.Copy(Path.Combine(src, "Global.asax"), Path.Combine(Site, "Global.asax"));
            // Port 0 lets the system pick a free port. The listener is stopped at once so
            // ESignServer can bind that port.
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Every occurrence of that address in Web.config is rewritten to the free port, so the
            // site calls the ESignServer started below.
            File.WriteAllText(Path.Combine(Site, "Web.config"), File.ReadAllText(Path.Combine(src, "Web.config")).Replace("127.0.0.1:58382", "127.0.0.1:" + port));
            string data = Path.Combine(Site, "App_Data");
            Directory.CreateDirectory(data);
            // sqlite3 creates each database file and runs its script into it.
            Sqlite(Path.Combine(data, "Security.db"), Path.Combine(src, "App_Data", "Security.sql"));
            Sqlite(Path.Combine(data, "HRM.db"), Path.Combine(Root, "stubs", "HRM.Domain", "HRM.sql"));
            // Sets this AppDomain's DataDirectory, the value ADO.NET puts in place of
            // |DataDirectory|, to the new App_Data.
            AppDomain.CurrentDomain.SetData("DataDirectory", data);
            // As stubs/start.sh: the Windows zone id that FileHelper.DateTimeNow asks for.
            string zones = Path.Combine(Site, "zoneinfo");
            Directory.CreateDirectory(zones);
            // Copies the host's Bangkok zone file under the Windows id name, and TZDIR points zone
            // lookups at that folder. The copy needs /usr/share/zoneinfo on the machine.
            File.Copy("/usr/share/zoneinfo/Asia/Bangkok", Path.Combine(zones, "SE Asia Standard Time"));
            Environment.SetEnvironmentVariable("TZDIR", zones);
            esign = new ESignServer.ESignServer("http://127.0.0.1:" + port + "/", ESignKey);
            esign.Start();
            // ESignServer is already listening by now. CreateApplicationHost makes the site's
            // AppDomain, rooted at Site, and returns a proxy to a SiteHost in it.
            host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", Site);
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // If no directory above holds the project file, dir becomes null at the filesystem
            // root and the loop throws.
            while (!File.Exists(Path.Combine(dir.FullName, "src", "Security.csproj")))
                dir = dir.Parent;
            return dir.FullName;
        }

        private static void Sqlite(string db, string sql)
        {
            // The script is fed to sqlite3 on standard input, and the database path is quoted in
            // case it has spaces.
            var p = Process.Start(new ProcessStartInfo("sqlite3", "\"" + db + "\"") { RedirectStandardInput = true, UseShellExecute = false });
            p.StandardInput.Write(File.ReadAllText(sql));
            p.StandardInput.Close();
            p.WaitForExit();
            // A failed script fails the static constructor, and then every test that touches
            // TestHost fails too.
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>A bearer token from the sign-in stand-in for the user with that e-mail.</summary>
        public static string Token(string email = Admin)
        {
            // Signs a token with the JwtSigningKey from this test process's config, for the user
            // found by e-mail.
            return SignIn.Program.TaoToken(ConfigurationManager.AppSettings["JwtSigningKey"], NDContext.NguoiDungs.Single("Email = @0", email));
        }

        /// <summary>
        /// Sends a request to the site. token "admin": the administrator's; null: no header.
        /// A string body is sent as a JSON string, any other object as JSON; with a contentType, the string body as it is.
        /// </summary>
        public static Response Send(string method, string url, object body = null, string token = "admin", string contentType = null, string cookie = null)
        {
            // Headers are kept as "Name: value" lines, which GetKnownRequestHeader later matches
            // by prefix.
            var headers = new List<string>();
            if (token != null)
                headers.Add("Authorization: Bearer " + (token == "admin" ? Token() : token));
            if (cookie != null)
                headers.Add("Cookie: " + cookie);
            // With a contentType the body must be a string and is sent as is. Otherwise it is
            // serialized, so a plain string goes out as a quoted JSON string.
            string json = body == null ? null : contentType != null ? (string)body : Newtonsoft.Json.JsonConvert.SerializeObject(body);
            var r = host.Process(method, url, headers.ToArray(), json, contentType);
            // Process returns an object array with the status code first and the body text second.
            return new Response { Status = (HttpStatusCode)(int)r[0], Text = (string)r[1] };
        }

        public class Response
        {
            public HttpStatusCode Status;
            public string Text;

            public JToken Json()
            {
                // Any status of 300 or above fails the test, and the message shows the status and
                // body.
                Assert.True((int)Status < 300, (int)Status + " " + Text);
                // An empty body gives null instead of a parse error.
                return Text == "" ? null : JToken.Parse(Text);
            }
        }

        /// <summary>
        /// These helpers go through Json, so an error status fails the test. Tests that expect an
        /// error call Send directly.
        /// </summary>
        public static JToken Get(string url, string token = "admin") { return Send("GET", url, null, token).Json(); }
        public static JToken Post(string url, object body, string token = "admin") { return Send("POST", url, body, token).Json(); }
        public static JToken Put(string url, object body, string token = "admin") { return Send("PUT", url, body, token).Json(); }
        public static JToken Delete(string url, string token = "admin") { return Send("DELETE", url, null, token).Json(); }

        /// <summary>A unique text for names, so tests don't see each other's rows.</summary>
        public static string Unique(string prefix)
        {
            // Unique("Team") gives "Team " followed by the first 8 hex digits of a new GUID.
            return prefix + " " + Guid.NewGuid().ToString("n").Substring(0, 8);
        }
    }

    /// <summary>Runs in the site's AppDomain: hands one request to ASP.NET and waits for the answer.</summary>
    public class SiteHost : MarshalByRefObject
    {
        public object[] Process(string method, string url, string[] headers, string body, string contentType = null)
        {
            // A null body becomes an empty byte array, and any other body is sent as UTF-8 bytes.
            var request = new Request(method, url, headers, body == null ? new byte[0] : Encoding.UTF8.GetBytes(body), contentType);
            HttpRuntime.ProcessRequest(request);
            // ProcessRequest can return before the response is finished. EndOfRequest sets Done,
            // so Output is read only after that.
            request.Done.WaitOne();
            return new object[] { request.Status, Encoding.UTF8.GetString(request.Output.ToArray()) };
        }

        /// <summary>
        /// A null lease keeps the remoting proxy from expiring between tests.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        private class Request : SimpleWorkerRequest
        {
            private readonly string method, path, contentType;
            private readonly string[] headers;
            private readonly byte[] body;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public readonly MemoryStream Output = new MemoryStream();
            public int Status = 200;

            public Request(string method, string url, string[] headers, byte[] body, string contentType)
                : base(url.Split('?')[0], url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "", TextWriter.Null)
            {
                this.method = method;
                // Test URLs are relative, such as "api/v1/...", so a leading slash is added.
                this.path = "/" + url.Split('?')[0];
                this.headers = headers;
                this.body = body;
                // When no content type is given, the body is labelled as UTF-8 JSON.
                this.contentType = contentType ?? "application/json; charset=utf-8";
            }

            public override string GetHttpVerbName() { return method; }
            public override string GetUriPath() { return path; }
            public override string GetFilePath() { return path; }
            public override string GetPathInfo() { return ""; }
            public override string GetRawUrl() { return path + (GetQueryString() == "" ? "" : "?" + GetQueryString()); }
            public override string GetLocalAddress() { return "127.0.0.1"; }
            public override int GetLocalPort() { return 58381; }
            public override string GetServerName() { return "localhost"; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override string GetKnownRequestHeader(int index)
            {
                // Content-Type is reported only when there is a body, and Content-Length is always
                // reported, even when it is 0.
                if (index == HeaderContentType && body.Length > 0) return contentType;
                if (index == HeaderContentLength) return body.Length.ToString();
                string name = GetKnownRequestHeaderName(index) + ": ";
                // Other headers come from the first line that starts with the header's name and ":
                // ", or null if none does. For example, the Authorization index returns "Bearer
                // ..." from the line Send added.
                return headers.Where(h => h.StartsWith(name)).Select(h => h.Substring(name.Length)).FirstOrDefault();
            }

            /// <summary>
            /// Only the code is kept. Status stays 200 if the runtime never calls SendStatus.
            /// </summary>
            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
            public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
            public override void EndOfRequest() { Done.Set(); }
        }
    }
}

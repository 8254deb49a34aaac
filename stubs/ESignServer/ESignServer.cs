// Stands in for the e-signature server at PscOnlineESignBaseUrl (NguoiDungsController.RegisCertificate):
// POST api/CreateCertificate?code=&subjectCommonName=&certName=&subjectCountry=&subjectState=&subjectLocality=&subjectOrganizationalUnit=
// answers 401 when code is not the API key, 400 when certName or subjectCommonName is empty,
// else 200 with a JSON body naming the certificate issued. Other paths give 404, other methods 405.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;

namespace ESignServer
{
    public class ESignServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _apiKey;
        private readonly object _khoa = new object();
        private readonly Dictionary<string, string> _chungThus = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Thread _thread;
        private int _soSeri;

        // prefix e.g. "http://127.0.0.1:58382/" (must end with "/").
        public ESignServer(string prefix, string apiKey)
        {
            Prefix = prefix;
            _apiKey = apiKey;
            _listener.Prefixes.Add(prefix);
        }

        public string Prefix { get; private set; }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Lang) { IsBackground = true, Name = "ESignServer" };
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
            if (_thread != null)
            {
                _thread.Join(5000);
            }
        }

        private void Lang()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    XuLy(context);
                }
                catch (Exception ex)
                {
                    try
                    {
                        TraLoi(context.Response, 500, JsonConvert.SerializeObject(new { error = ex.Message }));
                    }
                    catch (Exception)
                    {
                        // the client is gone or the listener already answered (e.g. 411 for a POST without Content-Length)
                    }
                }
            }
        }

        private void XuLy(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            if (!path.Equals("/api/CreateCertificate", StringComparison.OrdinalIgnoreCase))
            {
                TraLoi(context.Response, 404, "{\"error\":\"Not found\"}");
                return;
            }
            if (context.Request.HttpMethod != "POST")
            {
                context.Response.AddHeader("Allow", "POST");
                TraLoi(context.Response, 405, "{\"error\":\"Method not allowed\"}");
                return;
            }
            NameValueCollection query = ParseQuery(context.Request.Url.Query);
            if (string.IsNullOrEmpty(_apiKey) || query["code"] != _apiKey)
            {
                TraLoi(context.Response, 401, "{\"error\":\"Invalid API key\"}");
                return;
            }
            string commonName = (query["subjectCommonName"] ?? "").Trim();
            string certName = (query["certName"] ?? "").Trim();
            if (commonName.Length == 0 || certName.Length == 0)
            {
                TraLoi(context.Response, 400, "{\"error\":\"certName and subjectCommonName are required\"}");
                return;
            }
            string subject = "CN=" + commonName;
            ThemPhan(ref subject, "OU", query["subjectOrganizationalUnit"]);
            ThemPhan(ref subject, "L", query["subjectLocality"]);
            ThemPhan(ref subject, "ST", query["subjectState"]);
            ThemPhan(ref subject, "C", query["subjectCountry"]);
            string serial;
            lock (_khoa)
            {
                if (!_chungThus.TryGetValue(certName, out serial))
                {
                    _soSeri++;
                    serial = _soSeri.ToString("X8", CultureInfo.InvariantCulture);
                    _chungThus[certName] = serial;
                }
            }
            DateTime now = DateTime.UtcNow;
            TraLoi(context.Response, 200, JsonConvert.SerializeObject(new
            {
                certName,
                subject,
                issuer = "CN=ESignServer stand-in CA",
                serialNumber = serial,
                notBefore = now.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                notAfter = now.AddYears(1).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
            }));
        }

        // Not System.Web's HttpUtility: in a process that reads its own App.config (the tests host this server),
        // touching System.Web under Mono swaps in the web configuration and the App.config settings vanish.
        private static NameValueCollection ParseQuery(string query)
        {
            var result = new NameValueCollection();
            foreach (string part in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = part.IndexOf('=');
                string name = i < 0 ? part : part.Substring(0, i);
                string value = i < 0 ? "" : part.Substring(i + 1);
                result.Add(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')));
            }
            return result;
        }

        private static void ThemPhan(ref string subject, string ten, string giaTri)
        {
            if (!string.IsNullOrWhiteSpace(giaTri))
            {
                subject += ", " + ten + "=" + giaTri.Trim();
            }
        }

        private static void TraLoi(HttpListenerResponse response, int statusCode, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = statusCode;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }
    }
}

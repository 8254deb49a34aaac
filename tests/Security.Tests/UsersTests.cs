/*
 * Drives the file endpoints under the users route against the site folder Site from TestHost.
 * Images are saved from base64 or from a URL served by a local HttpListener, then listed and
 * deleted with their folder, and small text files are written and read back. A second test sends
 * "../" paths and checks that nothing outside Site is written or removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using static Security.Tests.TestHost;

namespace Security.Tests
{
    public class UsersTests
    {
        /// <summary>
        /// Base64 image content, posted as a data URL and also served by the local listener, so the
        /// two saved files can be compared byte for byte.
        /// </summary>
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        [Fact]
        public void ImagesAndFilesAreSavedListedAndDeleted()
        {
            string dir = "img" + Guid.NewGuid().ToString("n");
            string saved = (string)Post("api/v1/users/uploadimagesbase64", new { photo = "data:image/png;base64," + Png, thumuc = dir });
            Assert.Matches("^/" + dir + "/[^/]+\\.png$", saved);
            Assert.True(File.Exists(Site + saved));

            // Port 0 lets the OS pick a free loopback port; the socket is stopped at once so
            // HttpListener can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Answers one request with the image bytes; serve.Wait makes sure that reply finished
            // before the listener is closed.
            var serve = Task.Run(() =>
            {
                var context = listener.GetContext();
                var png = Convert.FromBase64String(Png);
                context.Response.OutputStream.Write(png, 0, png.Length);
                context.Response.Close();
            });
            string fromUrl = (string)Post("api/v1/users/saveimageurl", new { photo = url + "a.png", thumuc = dir + "/sub" });
            serve.Wait();
            listener.Close();
            Assert.Equal(File.ReadAllBytes(Site + saved), File.ReadAllBytes(Site + fromUrl));
            // A file URL pointing into the site itself is expected to be refused with status 500.
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", "api/v1/users/saveimageurl", new { photo = new Uri(Site + saved).AbsoluteUri, thumuc = dir }).Status);

            Assert.Equal(saved, (string)Get("api/v1/users/getImage?thumuc=" + dir).Single()["key"]);
            // getFolder on a missing subfolder is relied on to create it; the name holds an
            // apostrophe, which the listing must encode as &#39;.
            Get("api/v1/users/getFolder?thumuc=" + dir + "/it's");
            Assert.Contains("data-value='/sub'", (string)Get("api/v1/users/getFolder?thumuc=" + dir));
            Assert.Contains("data-value='/it&#39;s'>", (string)Get("api/v1/users/getFolder?thumuc=" + dir));
            Assert.True((bool)Post("api/v1/users/deletefile", new[] { saved }));
            Assert.False(File.Exists(Site + saved));
            Assert.True((bool)Post("api/v1/users/deletefolder?path=" + dir, null));
            Assert.False(Directory.Exists(Path.Combine(Site, dir)));

            var signature = new { path = dir, filename = "sig.txt", content = "chữ ký" };
            // The first signature call writes the file and returns an empty string; once readfile
            // reports it exists, the same call returns the content.
            Assert.Equal("", (string)Post("api/v1/users/signature", signature));
            Assert.True(File.Exists(Path.Combine(Site, dir, "sig.txt")));
            Assert.True((bool)Post("api/v1/users/readfile", signature));
            Assert.Equal("chữ ký", (string)Post("api/v1/users/signature", signature));
            // A file name ending in .aspx is refused and nothing is written.
            Assert.False((bool)Post("api/v1/users/readfile", new { path = dir, filename = "trang.aspx", content = "chữ ký" }));
            Assert.False(File.Exists(Path.Combine(Site, dir, "trang.aspx")));
        }

        [Fact]
        public void PathsOutsideTheSiteAreRefused()
        {
            string name = "outside" + Guid.NewGuid().ToString("n"), outside = Path.Combine(Path.GetDirectoryName(Site), name);
            Directory.CreateDirectory(outside);
            Assert.False((bool)Post("api/v1/users/readfile", new { path = "../" + name, filename = "f.txt", content = "x" }));
            Assert.False((bool)Post("api/v1/users/deletefolder?path=../" + name, null));
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", "api/v1/users/uploadimagesbase64", new { photo = Png, thumuc = "../" + name }).Status);
            // An empty path must not delete the site root, which the Web.config check confirms.
            Assert.False((bool)Post("api/v1/users/deletefolder?path=", null));
            Assert.True(File.Exists(Path.Combine(Site, "Web.config")));
            Assert.Empty(Directory.GetFileSystemEntries(outside));
            Directory.Delete(outside);
        }
    }
}

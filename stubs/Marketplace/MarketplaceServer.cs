// Replacement of the marketplace server, which can't be had here: serves each .xap in a folder by
// its ProductID. apps/{guid} gives an XML entry with title, version and size, xap/{guid} the
// package (206 from N for "Range: bytes=N-"), anything else 404.
namespace Marketplace
{
    using System;
    using System.IO;
    using System.Net;
    using System.Security;
    using System.Text;

    using DrateZo.WP7Tools.XapTools;

    public class MarketplaceServer
    {
        private readonly string folder;

        private readonly HttpListener listener = new HttpListener();

        public MarketplaceServer(string folder, string prefix)
        {
            this.folder = folder;
            this.listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 1 ? args[1] : "http://localhost:8090/";
            new MarketplaceServer(args[0], prefix).Start();
            Console.WriteLine("Marketplace on " + prefix + ", serving " + args[0]);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public void Start()
        {
            this.listener.Start();
            this.listener.BeginGetContext(this.OnRequest, null);
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = this.listener.EndGetContext(result);
                this.listener.BeginGetContext(this.OnRequest, null);
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                this.Serve(context.Request, context.Response);
            }
            catch (Exception)
            {
                // The client went away mid-way.
            }
            finally
            {
                context.Response.Close();
            }
        }

        private void Serve(HttpListenerRequest request, HttpListenerResponse response)
        {
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
            Guid guid;
            EzXap xap = parts.Length == 2 && Guid.TryParse(parts[1], out guid) ? this.Find(guid) : null;
            if (xap == null)
            {
                response.StatusCode = 404;
                return;
            }

            byte[] body;
            long offset = 0;
            if (parts[0] == "apps")
            {
                body = Encoding.UTF8.GetBytes(string.Format(
                    "<app><title>{0}</title><version>{1}</version><size>{2}</size></app>",
                    SecurityElement.Escape(xap.AppName), SecurityElement.Escape(xap.Version), xap.PackageSize));
                response.ContentType = "text/xml; charset=utf-8";
            }
            else if (parts[0] == "xap")
            {
                body = File.ReadAllBytes(xap.FilePath);
                string range = request.Headers["Range"];
                if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
                {
                    offset = Math.Min(long.Parse(range.Substring(6).TrimEnd('-')), body.Length);
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", offset, body.Length - 1, body.Length));
                }
            }
            else
            {
                response.StatusCode = 404;
                return;
            }

            response.ContentLength64 = body.Length - offset;
            response.OutputStream.Write(body, (int)offset, (int)(body.Length - offset));
        }

        private EzXap Find(Guid guid)
        {
            foreach (string path in Directory.GetFiles(this.folder, "*.xap"))
            {
                EzXap xap = new EzXap(path);
                try
                {
                    xap.FetchHelper.FetchInfoFromLocalPath();
                }
                catch (Exception)
                {
                    continue;
                }

                if (xap.AppGuid == guid)
                {
                    return xap;
                }
            }

            return null;
        }
    }
}

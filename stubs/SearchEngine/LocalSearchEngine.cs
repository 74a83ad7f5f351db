// Stand-in for the web search engines and the web (not reachable from here). Serves each file of a
// folder at /pages/<file name>, and searches the text of its .html and .txt pages for a phrase. Each
// engine has its own address and answers in the markup its processor in Fenvinia reads:
//   /bing/search?q=   /ask/web?q=   /yahoo/search?p=   /yandex/search/?text=   /google/...?q= (JSON)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace SearchEngine
{
    public class LocalSearchEngine : IDisposable
    {
        private readonly string pagesFolder;
        private readonly HttpListener listener = new HttpListener();
        private string address;

        public LocalSearchEngine(string pagesFolder)
        {
            this.pagesFolder = Path.GetFullPath(pagesFolder);
        }

        public void Start(int port)
        {
            address = string.Format("http://localhost:{0}/", port);
            listener.Prefixes.Add(address);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                var engine = path.Trim('/').Split('/')[0];
                if (engine == "pages")
                {
                    ServePage(response, Uri.UnescapeDataString(path.Substring("/pages/".Length)));
                    return;
                }

                var query = context.Request.QueryString;
                var phrase = query["q"] ?? query["p"] ?? query["text"];
                if (phrase == null)
                {
                    response.StatusCode = 404;
                    return;
                }

                var hits = Search(phrase);
                switch (engine)
                {
                    case "bing":
                        // Real Bing result pages give each hit a title and a snippet; here each
                        // hit is an empty link carrying only the page address, and the ask, yahoo
                        // and yandex answers below are just as bare.
                        Write(response, "text/html", Html("<ol id=\"b_results\">", hits, "<li><h2><a href=\"{0}\"></a></h2></li>", "</ol>"));
                        break;
                    case "ask":
                        Write(response, "text/html", Html("<div>", hits, "<div id=\"lindm\"><a class=\"url txt_lg\" href=\"{0}\"></a></div>", "</div>"));
                        break;
                    case "yahoo":
                        Write(response, "text/html", Html("<div id=\"web\"><ol>", hits, "<li><h3><a href=\"{0}\"></a></h3></li>", "</ol></div>"));
                        break;
                    case "yandex":
                        Write(response, "text/html", Html("<ul>", hits, "<li class=\"serp-item\"><h2><a href=\"{0}\"></a></h2></li>", "</ul>"));
                        break;
                    case "google":
                        Write(response, "application/json", GoogleJson(hits));
                        break;
                    default:
                        response.StatusCode = 404;
                        break;
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                Console.WriteLine(e.Message);
            }
            finally
            {
                response.Close();
            }
        }

        private void ServePage(HttpListenerResponse response, string name)
        {
            var file = Path.Combine(pagesFolder, Path.GetFileName(name));
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            Write(response, MimeMapping.GetMimeMapping(file), File.ReadAllBytes(file));
        }

        /// <summary>
        /// The addresses of the pages whose text holds the phrase (surrounding quotes dropped, case
        /// ignored).
        /// </summary>
        private List<string> Search(string phrase)
        {
            phrase = Collapse(phrase.Trim().Trim('"'));
            var hits = new List<string>();
            if (phrase.Length == 0)
            {
                return hits;
            }

            foreach (var file in Directory.GetFiles(pagesFolder).OrderBy(f => f, StringComparer.Ordinal))
            {
                var extension = Path.GetExtension(file).ToLowerInvariant();
                if (extension != ".html" && extension != ".htm" && extension != ".txt")
                {
                    continue;
                }

                var text = PageText(File.ReadAllText(file), extension != ".txt");
                if (text.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    hits.Add(address + "pages/" + Uri.EscapeDataString(Path.GetFileName(file)));
                }
            }
            return hits;
        }

        private static string PageText(string content, bool isHtml)
        {
            if (isHtml)
            {
                content = Regex.Replace(content, @"<(script|style)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                content = WebUtility.HtmlDecode(Regex.Replace(content, "<[^>]*>", " "));
            }
            return Collapse(content);
        }

        private static string Collapse(string text)
        {
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        private static string Html(string open, List<string> hits, string item, string close)
        {
            var html = new StringBuilder("<html><body>").Append(open);
            foreach (var hit in hits)
            {
                html.AppendFormat(item, WebUtility.HtmlEncode(hit));
            }
            return html.Append(close).Append("</body></html>").ToString();
        }

        private static string GoogleJson(List<string> hits)
        {
            var results = hits.Select(hit => new { unescapedUrl = hit });
            return JsonConvert.SerializeObject(new { responseData = new { results = results } });
        }

        private static void Write(HttpListenerResponse response, string contentType, string body)
        {
            Write(response, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(body));
        }

        private static void Write(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}

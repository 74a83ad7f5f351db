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
        private const int SnippetMargin = 60;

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
                        Write(response, "text/html", Html("<ol id=\"b_results\">", hits, "<li class=\"b_algo\"><h2><a href=\"{0}\">{1}</a></h2><p>{2}</p></li>", "</ol>"));
                        break;
                    case "ask":
                        Write(response, "text/html", Html("<div class=\"results\">", hits, "<div id=\"lindm\"><a class=\"url txt_lg\" href=\"{0}\">{1}</a><p class=\"abstract txt3\">{2}</p></div>", "</div>"));
                        break;
                    case "yahoo":
                        Write(response, "text/html", Html("<div id=\"web\"><ol>", hits, "<li><h3><a href=\"{0}\">{1}</a></h3><p>{2}</p></li>", "</ol></div>"));
                        break;
                    case "yandex":
                        Write(response, "text/html", Html("<ul class=\"serp-list\">", hits, "<li class=\"serp-item\"><h2><a class=\"link organic__url\" href=\"{0}\">{1}</a></h2><div class=\"text-container\">{2}</div></li>", "</ul>"));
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
        /// Pages whose text holds the phrase (surrounding quotes dropped, case ignored), each with its
        /// address and a snippet of its text around the match.
        /// </summary>
        private List<Hit> Search(string phrase)
        {
            phrase = Collapse(phrase.Trim().Trim('"'));
            var hits = new List<Hit>();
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
                int at = text.IndexOf(phrase, StringComparison.OrdinalIgnoreCase);
                if (at < 0)
                {
                    continue;
                }

                int start = Math.Max(0, at - SnippetMargin);
                int end = Math.Min(text.Length, at + phrase.Length + SnippetMargin);
                hits.Add(new Hit
                {
                    Url = address + "pages/" + Uri.EscapeDataString(Path.GetFileName(file)),
                    Title = Path.GetFileNameWithoutExtension(file),
                    Snippet = text.Substring(start, end - start)
                });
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

        private static string Html(string open, List<Hit> hits, string item, string close)
        {
            var html = new StringBuilder("<html><body>").Append(open);
            foreach (var hit in hits)
            {
                html.AppendFormat(item, WebUtility.HtmlEncode(hit.Url), WebUtility.HtmlEncode(hit.Title), WebUtility.HtmlEncode(hit.Snippet));
            }
            return html.Append(close).Append("</body></html>").ToString();
        }

        private static string GoogleJson(List<Hit> hits)
        {
            var results = hits.Select(hit => new
            {
                GsearchResultClass = "GwebSearch",
                unescapedUrl = hit.Url,
                url = hit.Url,
                visibleUrl = new Uri(hit.Url).Authority,
                title = hit.Title,
                titleNoFormatting = hit.Title,
                content = hit.Snippet
            });
            return JsonConvert.SerializeObject(new { responseData = new { results = results }, responseDetails = (object)null, responseStatus = 200 });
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

        private class Hit
        {
            public string Url;
            public string Title;
            public string Snippet;
        }
    }
}

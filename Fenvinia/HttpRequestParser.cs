using System.Text;
using System.Text.RegularExpressions;
using Fenvinia.Utils;

namespace Fenvinia
{
    /// <summary>
    /// Fetches one address: a search engine's result page as it comes, or a page's plain text.
    /// </summary>
    public class HttpRequestParser
    {
        private readonly string url;

        public HttpRequestParser(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Returns the response body; a network failure throws from here.
        /// </summary>
        public string SendHTTPRequest()
        {
            using (var web = new HttpHandler())
            {
                web.Headers.Add("user-agent", WebUtils.GetRandomUA());
                web.Encoding = Encoding.UTF8;
                return web.DownloadString(url);
            }
        }

        /// <summary>
        /// The page's text with its markup dropped and every whitespace run collapsed to one space;
        /// .pdf, .rtf, .doc and .docx addresses are read as documents.
        /// </summary>
        public string GetWebPageContent()
        {
            string text = StringUtils.GetPlainText(WebUtils.GetTextFromUrl(url));
            return Regex.Replace(text, @"\s+", " ").Trim();
        }
    }
}

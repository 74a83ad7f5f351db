/*
 * Downloads an address and returns its content as text, choosing a parser from file-type
 * substrings in the address. Each download goes through HttpHandler, a WebClient that keeps the
 * cookies it receives, and uses a user agent picked at random from a list loaded once from
 * agents.pfs beside the assembly. PDF, DOC and DOCX responses are fetched as bytes and passed to
 * FileUtils. RTF is converted through a RichTextBox, and anything else comes back as the raw
 * downloaded string, markup included.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Fenvinia.Properties;
using System.Net.Security;
using System.IO;
using System.Reflection;
using System.Text;

namespace Fenvinia.Utils
{
    /// <summary>
    /// Class that contains all necessary methods for web work
    /// </summary>
    public static class WebUtils
    {
        /// <summary>
        /// A cache of user-agent strings, filled on the first call to GetRandomUA and reused after
        /// that.
        /// </summary>
        public static List<string> uAgents = new List<string>();

        /// <summary>
        /// Get text from Url
        /// </summary>
        /// <param name="url">Found by shingle url</param>
        /// <returns>Content text</returns>
        public static string GetTextFromUrl(string url)
        {
            var result = string.Empty;

            // The callback is process-wide and is added again on every call. It accepts a server
            // certificate only when there are no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback += AcceptValidCertificates;

            using (var web = new HttpHandler())
            {

                web.Headers.Add("user-agent", GetRandomUA());

                // GetRandomProxy returns a WebProxy with no address, so the requests go out
                // directly.
                web.Proxy = GetRandomProxy();

                web.Encoding = Encoding.UTF8;
                // The tests are case-sensitive substring checks anywhere in the address, made in
                // this order. "a.docx" contains ".doc", so the .doc test excludes ".docx" and lets
                // it reach its own branch. "A.PDF" falls through to the plain string download.
                if (url.Contains(".pdf"))
                {
                    result = FileUtils.GetTextFromPdfByteArray(web.DownloadData(url));
                }
                else if (url.Contains(".rtf"))
                {
                    using (var rtBox = new RichTextBox())
                    {
                        string rtf = web.DownloadString(url);
                        rtBox.Rtf = rtf;
                        result = rtBox.Text;
                    }
                }
                else if (url.Contains(".doc") && !url.Contains(".docx"))
                {
                    result = FileUtils.GetTextFromDocBytes(web.DownloadData(url));
                }
                else if (url.Contains(".docx"))
                {
                    result = FileUtils.GetTextFromDocxUrlBytes(web.DownloadData(url));
                }
                else
                {
                    result = web.DownloadString(url);
                }


            }


            return result;
        }

        #region Private Methods
        /// <summary>
        /// Downloads raw bytes, through the given proxy when a host is supplied and directly
        /// otherwise.
        /// </summary>
        private static byte[] GetBytesFromUrl(string url, string proxyHost, int proxyPort)
        {
            var web = new HttpHandler();

            if (!string.IsNullOrEmpty(proxyHost))
            {
                web.Proxy = new WebProxy(proxyHost, proxyPort);
            }

            return web.DownloadData(url);
        }

        private static bool AcceptValidCertificates(object sender, X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Loads the agent list on first use, splitting it on Environment.NewLine, and returns a
        /// random entry. Any failure, such as a missing agents.pfs, returns the fixed fallback
        /// agent instead.
        /// </summary>
        internal static string GetRandomUA()
        {
            try
            {
                if (uAgents.Count == 0)
                {
                    var readText = new StreamReader(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\agents.pfs");
                    var lines = readText.ReadToEnd();
                    readText.Close();
                    uAgents = new List<string>(lines.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
                }

                var random = new Random();
                // The upper bound of Random.Next is exclusive, so every index from 0 to Count - 1
                // can be chosen.
                return uAgents[random.Next(0, uAgents.Count)];
            }
            catch (Exception)
            {
                return "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";
            }
        }

        private static WebProxy GetRandomProxy()
        {
            return new WebProxy();
        }
        #endregion
    }

    /// <summary>
    /// A WebClient that shares one CookieContainer across all requests made by the same instance.
    /// Cookies from each response are stored, then attached to later requests. ClearCookies starts
    /// a new empty container.
    /// </summary>
    class HttpHandler : System.Net.WebClient
    {
        private CookieContainer _mContainer = new CookieContainer();
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request is HttpWebRequest)
                (request as HttpWebRequest).CookieContainer = _mContainer;
            return request;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = base.GetWebResponse(request);
            if (response is HttpWebResponse)
                _mContainer.Add((response as HttpWebResponse).Cookies);
            return response;
        }

        public void ClearCookies()
        {
            _mContainer = new CookieContainer();
        }
    }
}

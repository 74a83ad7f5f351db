using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Fenvinia.Properties;
using System.Threading.Tasks;

namespace Fenvinia.Entities
{
    class BingSearchProcessor
    {
        /// <summary>
        /// Forwards to GetParsedResults, so callers get null when the results list is missing and a
        /// possibly empty list otherwise.
        /// </summary>
        public static IEnumerable<string> GetTargetUrls(Shingle shingle, PlagiarismSearchCriteria criteria)
        {
            return GetParsedResults(shingle, criteria);
        }

        /// <summary>
        /// Static, so the lock is shared by every call and every parallel worker that adds to a
        /// result list.
        /// </summary>
        private static object lockobj = new object();

        private static IEnumerable<string> GetParsedResults(Shingle shingle, PlagiarismSearchCriteria criteria)
        {
            List<string> result = new List<string>();
            string url = String.Format(Settings.Default.BingUrl, Uri.EscapeDataString(shingle.OriginalText));

            HttpRequestParser parser = new HttpRequestParser(url);
            string content = parser.SendHTTPRequest();

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(content);

            if (doc.DocumentNode == null)
            {
                return null;
            }

            // The XPath selects the list that holds the result entries; anything outside it is
            // ignored.
            var res = doc.DocumentNode.SelectSingleNode("//ol[@id='b_results']");
            if (res == null)
            {
                return null;
            }

            var links = res.ChildNodes;
            if (links != null)
            {
                ParallelOptions po = new ParallelOptions();
                po.MaxDegreeOfParallelism = Environment.ProcessorCount;

                // Take caps the children examined, not the URLs returned; a child that yields
                // nothing still uses up one slot.
                Parallel.ForEach(links.Take(criteria.TargetsLimit), po, (node, state) =>
                {
                    try
                    {
                        HtmlDocument tempDoc = new HtmlDocument();
                        tempDoc.LoadHtml(node.InnerHtml);

                        var htmlNode = tempDoc.DocumentNode.SelectSingleNode("//h2");

                        if (htmlNode == null || !htmlNode.HasChildNodes) { return; }

                        // The link is read from the first child of the h2; a missing href
                        // attribute throws here, and the catch below skips the child.
                        string webSiteUrl = htmlNode.FirstChild.Attributes["href"].Value;

                        if (string.IsNullOrEmpty(webSiteUrl))
                        {
                            return;
                        }

                        webSiteUrl = webSiteUrl.Substring(webSiteUrl.LastIndexOf("http"));
                        string parsedUrl = Uri.UnescapeDataString(webSiteUrl);

                        if (!parsedUrl.StartsWith("http"))
                        {
                            parsedUrl = @"http://" + parsedUrl;
                        }

                        if (parsedUrl.Contains("/RK=0"))
                        {
                            parsedUrl = parsedUrl.Substring(0, parsedUrl.LastIndexOf("/RK=0"));
                        }

                        string host = new Uri(parsedUrl).Host;

                        if (tempDoc.DocumentNode.InnerText == null)
                        {
                            return;
                        }

                        if (criteria.RestrictedUrls != null)
                        {
                            string targetHost = new Uri(parsedUrl).Host;

                            // Case-insensitive substring test on the host: an entry "wiki"
                            // excludes "en.wikipedia.org".
                            if (criteria.RestrictedUrls.Where(z => targetHost.ToLower().Contains(z.ToLower())).ToList().Count > 0)
                            {
                                return;
                            }
                        }
                        lock (lockobj)
                        {
                            result.Add(parsedUrl);
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure in one child, such as a malformed URI, skips only that
                        // child.
                        return;
                    }
                });
            }
            // Entries come in whatever order the workers finished, not in page order.
            return result;
        }
    }
}

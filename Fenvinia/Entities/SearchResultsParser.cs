using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;

namespace Fenvinia.Entities
{
    /// <summary>
    /// What the search processors share: reading the result links of an engine's HTML page, and
    /// keeping at most TargetsLimit of them, restricted hosts skipped.
    /// </summary>
    internal static class SearchResultsParser
    {
        /// <summary>
        /// Asks the engine at urlFormat for the fragment; itemsXPath selects the result items and
        /// linkXPath the link inside an item. Null where the page has no result list.
        /// </summary>
        public static IEnumerable<string> GetTargetUrls(string urlFormat, Shingle shingle, PlagiarismSearchCriteria criteria, string itemsXPath, string linkXPath)
        {
            string url = String.Format(urlFormat, Uri.EscapeDataString(shingle.OriginalText));

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(new HttpRequestParser(url).SendHTTPRequest());

            var items = doc.DocumentNode.SelectNodes(itemsXPath);
            if (items == null)
            {
                return null;
            }

            var links = items
                .Select(item => item.SelectSingleNode(linkXPath))
                .Where(link => link != null)
                .Select(link => WebUtility.HtmlDecode(link.GetAttributeValue("href", string.Empty)));

            return FilterTargetUrls(links, criteria);
        }

        public static IEnumerable<string> FilterTargetUrls(IEnumerable<string> urls, PlagiarismSearchCriteria criteria)
        {
            List<string> result = new List<string>();

            foreach (string link in urls)
            {
                if (result.Count >= criteria.TargetsLimit)
                {
                    break;
                }

                if (string.IsNullOrEmpty(link))
                {
                    continue;
                }

                // A redirect wrapping the real address is cut down to the last "http" and unescaped,
                // a link without "http" gets "http://", and a "/RK=0" suffix is cut off.
                string parsedUrl = link.Contains("http") ? Uri.UnescapeDataString(link.Substring(link.LastIndexOf("http"))) : "http://" + link;
                if (parsedUrl.Contains("/RK=0"))
                {
                    parsedUrl = parsedUrl.Substring(0, parsedUrl.LastIndexOf("/RK=0"));
                }

                Uri uri;
                if (!Uri.TryCreate(parsedUrl, UriKind.Absolute, out uri))
                {
                    continue;
                }

                if (criteria.RestrictedUrls != null && criteria.RestrictedUrls.Any(z => uri.Host.ToLower().Contains(z.ToLower())))
                {
                    continue;
                }

                result.Add(parsedUrl);
            }

            return result;
        }
    }
}

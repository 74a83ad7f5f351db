/*
 * Checks a web search engine for copies of each source text fragment (shingle), running the
 * fragments in parallel. For each fragment, GetParsedResults builds a query from the AskUrl
 * setting and reads the link and snippet from each result block. When the snippet contains a
 * fragment equal to the source one, it downloads the whole linked page and adds every fragment of
 * that page to ResultShinglesCollection. RunSearch drives the loop over fragments and raises the
 * progress and finish events. The search ends early when SearchEnginesHub.urlCollection reaches
 * criteria.TargetsLimit, or when StopSearch cancels the token source that RunSearch creates.
 */
using HtmlAgilityPack;
using Fenvinia.Enums;
using Fenvinia.Extensions;
using Fenvinia.Interfaces;
using Fenvinia.Utils;
using Newtonsoft.Json;
using Fenvinia.Properties;
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Fenvinia.Objects
{
    internal class AskSearchProcessor : ISearchProcessor
    {
        private PlagiarismSearchCriteria criteria;
        private List<Shingle> shingles;
        /// <summary>
        /// RunSearch creates a new source on each call. GetParsedResults reads its Token, so it
        /// must run only after RunSearch has set it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;
        /// <summary>
        /// This stays null until the first matching page is found, so a search with no matches
        /// passes null to OnSearchFinish.
        /// </summary>
        public List<ShingleScanResult> ResultShinglesCollection { get; set; }
        public int CurrentProgress { get; set; }
        /// <summary>
        /// GetParsedResults sets this once the URL limit is reached, and the outer loop checks it
        /// before each fragment.
        /// </summary>
        public bool IsSearchFinished { get; set; }

        public event EventHandler OnUpdateProgress;
        public event EventHandler OnSearchFinish;
        public event EventHandler OnUpdateUrlsCollection;
        public event EventHandler OnFindDuplicate;

        public AskSearchProcessor(List<Shingle> shingles, PlagiarismSearchCriteria criteria)
        {
            this.shingles = shingles;
            this.criteria = criteria;
        }

        public void RunSearch()
        {
            OnUpdateProgress(this, new UpdateProgressEventArgs(0));
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;

            ParallelOptions po = new ParallelOptions();
            po.CancellationToken = cancellationToken;
            po.MaxDegreeOfParallelism = Environment.ProcessorCount;

            // This counts finished fragments across threads, which is why it is changed only
            // through Interlocked.
            int p = 0;
            try
            {
                Parallel.ForEach(shingles, po, (shingle, state) =>
                {
                    // state.Stop does not end the current iteration, so this fragment still
                    // reaches GetParsedResults, which returns at once because the limit check
                    // holds.
                    if (IsSearchFinished)
                        state.Stop();

                    // After StopSearch, this throws. The run then exits through the
                    // OperationCanceledException handler without raising the 100% progress or
                    // OnSearchFinish.
                    po.CancellationToken.ThrowIfCancellationRequested();

                    GetParsedResults(shingle);
                    // The count before incrementing is used, so the first finished fragment
                    // reports 0%. With 20 fragments, the sixth to finish reports 5/20*100 = 25%.
                    CurrentProgress = Convert.ToInt32((Interlocked.Increment(ref p) - 1) / (decimal)shingles.Count * 100);
                    // The lock makes progress handlers run one at a time, even though fragments
                    // finish on several threads.
                    lock (lockobj)
                    {
                        OnUpdateProgress(this, new UpdateProgressEventArgs(CurrentProgress));
                    }
                    return;
                });
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch { }

            // This is reached after a normal finish, after state.Stop, or after any other
            // exception caught by the bare catch above.
            OnUpdateProgress(this, new UpdateProgressEventArgs(100));
            OnSearchFinish(this, new SearchFinishEventArgs(ResultShinglesCollection));
        }

        /// <summary>
        /// The field is static, so every instance of the processor shares this one lock.
        /// </summary>
        private static object lockobj = new object();

        private void GetParsedResults(Shingle shingle)
        {
            // Checking here avoids sending a request once enough target URLs have been collected.
            if (SearchEnginesHub.urlCollection != null && SearchEnginesHub.urlCollection.Count >= criteria.TargetsLimit)
            {
                IsSearchFinished = true;
                return;
            }

            // The fragment's original text is escaped and inserted into the AskUrl format string.
            HttpRequestParser httpRequest = new HttpRequestParser(string.Format(Fenvinia.Properties.Settings.Default.AskUrl, Uri.EscapeDataString(shingle.OriginalText)));
            string html = httpRequest.SendHTTPRequest();
            HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
            htmlDoc.LoadHtml(html);
            if (htmlDoc.DocumentNode != null)
            {
                // Each search result is expected in its own div with id lindm.
                HtmlNodeCollection resultNodes = htmlDoc.DocumentNode.SelectNodes("//div[@id='lindm']");
                if (resultNodes != null)
                {
                    ParallelOptions po = new ParallelOptions();
                    // Using the same source lets StopSearch cancel this inner loop as well as the
                    // outer one.
                    po.CancellationToken = cancellationTokenSource.Token;
                    po.MaxDegreeOfParallelism = Environment.ProcessorCount;

                    try
                    {
                        Parallel.ForEach(resultNodes, po, (node, state) =>
                        {
                            // The current block still runs after state.Stop. The limit check below
                            // makes it return without adding anything.
                            if (SearchEnginesHub.urlCollection != null && SearchEnginesHub.urlCollection.Count >= criteria.TargetsLimit)
                            {
                                IsSearchFinished = true;
                                state.Stop();
                            }
                            try
                            {
                                string url;
                                HtmlDocument xNodeDoc = new HtmlDocument();
                                xNodeDoc.LoadHtml(node.InnerHtml);
                                HtmlNodeCollection nodes = xNodeDoc.DocumentNode.SelectNodes("//a[@class='url txt_lg']");
                                if (nodes == null)
                                    return;

                                // Only the first link with the matching class in the block is
                                // used.
                                url = nodes[0].Attributes["href"].Value;
                                if (!url.StartsWith("http"))
                                    url = "http://" + url;

                                if (url.Contains("/RK=0"))
                                    url = url.Substring(0, url.LastIndexOf("/RK=0"));

                                // A malformed URL makes Uri throw here. The catch at the end of
                                // the block then skips that result.
                                string host = new Uri(url).Host;

                                nodes = xNodeDoc.DocumentNode.SelectNodes("//p[@class='abstract txt3']");
                                if (nodes == null)
                                    return;

                                //check url existence
                                if (SearchEnginesHub.urlCollection != null)
                                {
                                    if (SearchEnginesHub.urlCollection.Contains(url) || SearchEnginesHub.urlCollection.Count >= criteria.TargetsLimit)
                                        return;
                                }
                                // check host list
                                string urlHost = new Uri(url).Host;
                                // A host is skipped if it contains any restricted entry, ignoring
                                // case. For example, the entry "wiki" blocks "en.wikipedia.org".
                                if (criteria.RestrictedUrls != null && criteria.RestrictedUrls.Where(z => host.ToLower().Contains(z.ToLower())).ToList().Count > 0)
                                    return;

                                // This event is raised before the snippet is compared, so every
                                // new unrestricted URL is reported whether or not it matches.
                                OnUpdateUrlsCollection(this, new UpdateUrlsEventArgs(url));

                                // find duplicates
                                Shingle snippetWebResult = StringUtils.GetFragmentsFromString(WebUtility.HtmlDecode(nodes[0].InnerText), criteria.ShingleLength).Where(z => z.Hash == shingle.Hash || z.FormattedText.Equals(shingle.FormattedText)).FirstOrDefault();
                                if (snippetWebResult != null)
                                {
                                    //get full page
                                    string pageContent = "";
                                    // The static lock makes full-page downloads run one at a time
                                    // across all threads. The same lock also guards the progress
                                    // event and the result list below.
                                    lock (lockobj)
                                    {
                                        // Because this runs inside the static lock, only one full
                                        // page is downloaded at a time across all threads.
                                        HttpRequestParser pageRequest = new HttpRequestParser(url);
                                        pageContent = pageRequest.GetWebPageContent();
                                    }

                                    lock (lockobj)
                                    {
                                        // return shingles array
                                        if (ResultShinglesCollection == null)
                                            ResultShinglesCollection = new List<ShingleScanResult>();

                                        // Every fragment of the downloaded page is stored, not
                                        // just the matching one. Each is tagged with the page URL
                                        // and host.
                                        List<ShingleScanResult> arr = StringUtils.GetFragmentsFromString(pageContent, criteria.ShingleLength).Select(z => new ShingleScanResult() { TargetEntityFullPath = url, TargetEntityName = host, TargetShingle = z, Type = TargetType.WebPage }).ToList();

                                        if (arr != null)
                                            ResultShinglesCollection.AddRange(arr);
                                    }
                                }
                            }
                            catch (Exception) { return; }
                        });
                    }
                    catch (OperationCanceledException) { }
                }
            }
        }

        /// <summary>
        /// This does nothing before RunSearch has run. Requests already in progress do not receive
        /// the token, so they finish, and the loops stop when they next check for cancellation.
        /// </summary>
        public void StopSearch()
        {
            if (cancellationTokenSource != null)
                cancellationTokenSource.Cancel();
        }
    }
}

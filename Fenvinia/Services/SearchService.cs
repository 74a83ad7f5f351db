/*
 * Runs a plagiarism check of one document on a background task. The content is split into
 * shingles, and a random sample of them is searched through SearchHub. Each new URL is downloaded,
 * and when the page contains a sampled shingle's text verbatim, all of that page's shingles are
 * kept as targets. Every document shingle is then matched against the targets by hash or formatted
 * text, and the share of matched shingles becomes the plagiarism percentage. The steps pass data
 * through fields and must run in the order ProcessDocument, SearchDuplicates, FillShinglesResult.
 * Both events are raised directly, so handlers need to be attached before RunAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenvinia.Interfaces;
using Fenvinia.Objects;
using Fenvinia.Entities;
using Fenvinia.Utils;
using Fenvinia.Enums;
using Fenvinia.Properties;

namespace Fenvinia.Services
{
    public class SearchService
    {
        #region Variables

        private IDocument document;
        private PlagiarismSearchCriteria criteria;

        /// <summary>
        /// The random sample chosen by ProcessDocument; only these shingles are searched.
        /// </summary>
        private List<Shingle> shinglesForSearch;
        private List<ShingleScanResult> targetShingles;

        /// <summary>
        /// Target shingles gathered from every downloaded page so far; the parallel downloads
        /// append to it under lockMe.
        /// </summary>
        private List<ShingleScanResult> result;
        /// <summary>
        /// Created on the first search result and kept across shingles, so each URL is downloaded
        /// at most once per service instance.
        /// </summary>
        private HashSet<string> knownUrls;

        private CancellationTokenSource cancellationSource;
        private CancellationToken cancellationToken;

        #endregion

        #region Events

        public event EventHandler ProgressChanged;
        public event EventHandler DocumentChecked;

        #endregion

        #region CTOR

        public SearchService(IDocument document, PlagiarismSearchCriteria criteria)
        {
            this.document = document;
            this.criteria = criteria;
            cancellationSource = new CancellationTokenSource();
            cancellationToken = cancellationSource.Token;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Cancels the token, which is checked before each sampled shingle, before each download
        /// and before each document shingle is matched.
        /// </summary>
        public void CancelAsync()
        {
            cancellationSource.Cancel();
        }

        /// <summary>
        /// The token is passed to Task.Run too, so a cancel before the task starts means no work is
        /// done. A null document or criteria ends the task at once without raising DocumentChecked.
        /// </summary>
        public Task RunAsync()
        {
            return Task.Run(() =>
              {
                  if (document == null || criteria == null)
                  {
                      return;
                  }
                  DoWork();
              }, cancellationToken);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Only an AggregateException marks the check as failed and is rethrown with a new message.
        /// Other exceptions, such as a cancellation thrown from the loops, pass through with
        /// isWithErrors false. The finally block raises DocumentChecked in every case.
        /// </summary>
        private void DoWork()
        {
            var isWithErrors = false;
            try
            {
                ProcessDocument();
                SearchDuplicates();
                FillShinglesResult();
            }
            catch (AggregateException e)
            {
                isWithErrors = true;
                throw new AggregateException("Error occured. Please try again", e.InnerExceptions);
            }
            finally
            {
                this.DocumentChecked(this, new CheckFinishedEventArgs(isWithErrors));
            }
        }

        private void ProcessDocument()
        {
            document.Shingles = StringUtils.GetFragmentsFromString(document.Content, criteria.ShingleLength, true);
            document.Result = new ScanResult();

            // The shingle count is divided by the setting and rounded. With a setting of 10, 254
            // shingles gives 25 to search. Below the setting the sample is one shingle, and an
            // empty document gives an empty sample.
            int shinglesCount = Convert.ToInt32((decimal)document.Shingles.Count / Settings.Default.ShinglesPercentage);
            if (document.Shingles.Count < Settings.Default.ShinglesPercentage)
            {
                shinglesCount = 1;
            }
            // Ordering by random keys shuffles the shingles, so each run searches a different
            // sample.
            Random rnd = new Random();

            shinglesForSearch = document.Shingles
                .OrderBy(z => rnd.Next())
                .Take(shinglesCount).ToList();
        }

        private void SearchDuplicates()
        {
            result = new List<ShingleScanResult>();
            targetShingles = new List<ShingleScanResult>();

            int count = 0;

            foreach (var shingle in shinglesForSearch)
            {
                // This sits outside the try below, so a cancellation leaves the loop instead of
                // being logged.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    var searchResult = SearchHub.GetTargetUrlsForShingle(shingle, criteria).ToList();
                    if (searchResult != null)
                    {
                        if (this.knownUrls == null)
                        {
                            this.knownUrls = new HashSet<string>();
                        }

                        // The query is lazy and the loop below evaluates it again. Except reads
                        // knownUrls when an evaluation starts, so both passes see the same new
                        // URLs.
                        var newUrls = searchResult.Distinct().Except(this.knownUrls);
                        result = GetTargetShingleCollectionsFromUrls(newUrls, shingle);

                        foreach (var newUrl in newUrls)
                        {
                            this.knownUrls.Add(newUrl);
                        }

                        // With TargetsLimit 20 and 5 known URLs, this gives 25. count++ uses the
                        // value before the increment, so the first of 10 shingles reports 0% and
                        // the second 10%.
                        int targetsPercent = Convert.ToInt32((decimal)this.knownUrls.Count / criteria.TargetsLimit * 100);
                        int shinglesPercent = Convert.ToInt32(((decimal)(count++) / shinglesForSearch.Count) * 100);

                        // Reaching the URL limit or the last shingle forces both figures to 100,
                        // so the final report is always 100.
                        if (this.knownUrls.Count >= criteria.TargetsLimit || count >= shinglesForSearch.Count)
                        {
                            shinglesPercent = targetsPercent = 100;
                        }
                        // The larger of the two percentages is reported as progress.
                        this.ProgressChanged(this, new UpdateProgressEventArgs(targetsPercent > shinglesPercent ? targetsPercent : shinglesPercent));

                        // Once enough distinct URLs are known, the remaining sample shingles are
                        // not searched.
                        if (this.knownUrls.Count >= criteria.TargetsLimit)
                        {
                            break;
                        }
                    }
                }

                catch (Exception ex)
                {
                    // A failure for one shingle is written to the console and the loop goes on to
                    // the next shingle.
                    Console.WriteLine(ex.Message);
                }

            }
            // All gathered target shingles are handed to FillShinglesResult.
            targetShingles.AddRange(result);
        }

        /// <summary>
        /// Downloads each URL in parallel and appends the target shingles of the matching pages to
        /// the shared result field. It returns that same list, not a new one.
        /// </summary>
        private List<ShingleScanResult> GetTargetShingleCollectionsFromUrls(IEnumerable<string> urls, Shingle shingle)
        {
            ParallelOptions po = new ParallelOptions();
            po.MaxDegreeOfParallelism = Environment.ProcessorCount;
            po.CancellationToken = cancellationToken;

            Parallel.ForEach(urls, po, (url, state) =>
            {
                if (string.IsNullOrEmpty(url))
                {
                    return;
                }

                // The check comes before the try, so a cancellation is not swallowed by the
                // per-URL catch.
                po.CancellationToken.ThrowIfCancellationRequested();
                try
                {
                    string host = new Uri(url).Host;

                    HttpRequestParser parser = new HttpRequestParser(url);
                    string webSiteClearContent = parser.GetWebPageContent();

                    // A verbatim, case-sensitive containment test; a page without the exact text
                    // contributes nothing.
                    if (!webSiteClearContent.Contains(shingle.OriginalText))
                    {
                        return;
                    }

                    if (result == null)
                    {
                        result = new List<ShingleScanResult>();
                    }



                    // Each target shingle records the page URL and host, so matches can be traced
                    // back to their page.
                    var targetShinglesCollection = StringUtils.GetFragmentsFromString(webSiteClearContent, criteria.ShingleLength, false)
                        .Select(s => new ShingleScanResult() { TargetEntityFullPath = url, TargetEntityName = host, TargetShingle = s, Type = TargetType.WebPage })
                        .ToList();

                    if (targetShinglesCollection != null)
                    {
                        // Workers append to the same list concurrently, so the append runs under
                        // the lock.
                        lock (lockMe)
                        {
                            result.AddRange(targetShinglesCollection);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            });

            return result;
        }

        /// <summary>
        /// Matches every shingle of the document, not only the sample, against all targets. A
        /// target counts when its hash equals the shingle's hash or its formatted text equals the
        /// shingle's.
        /// </summary>
        private void FillShinglesResult()
        {
            foreach (var shingle in document.Shingles)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    var scanResults = targetShingles
                        .AsParallel()
                        .Where(z => z.TargetShingle.Hash == shingle.Hash || z.TargetShingle.FormattedText.Equals(shingle.FormattedText))
                        .ToList();

                    if (scanResults != null)
                    {
                        // Matches are appended to any existing Result rather than replacing it.
                        if (shingle.Result == null)
                        {
                            shingle.Result = new List<ShingleScanResult>();
                        }
                        shingle.Result.AddRange(scanResults);
                    }
                }
                catch
                {
                }
            }

            // With 40 shingles of which 10 have matches, the percentage is 25.
            int count = document.Shingles
                .Where(z => z.Result != null && z.Result.Count > 0)
                .Count();

            // With no fragments nothing is copied, so the percentage is 0.
            document.Result.PlagiarismPercentage = document.Shingles.Count == 0 ? 0 : (double)count / document.Shingles.Count * 100;
            // Set only when every step finished; an exception or cancellation earlier leaves the
            // document unchecked.
            document.IsChecked = true;
        }

        #endregion

        #region Lock

        /// <summary>
        /// Guards the result list during the parallel downloads.
        /// </summary>
        private object lockMe = new object();
        private object l = new object();


        #endregion

    }

}

/*
 * Searches Bing for each sampled shingle in parallel and turns matching hits into candidate source
 * text. Each result URL is reported through OnUpdateUrlsCollection. The hub collects these reports
 * in the static SearchEnginesHub.urlCollection, and that shared list is what ends the search at
 * TargetsLimit. When a result snippet contains the queried shingle, the whole page is downloaded,
 * split into shingles and appended to ResultShinglesCollection, which OnSearchFinish then hands
 * over.
 */
using HtmlAgilityPack;
using Fenvinia.Enums;
using Fenvinia.Interfaces;
using Fenvinia.Properties;
using Fenvinia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Fenvinia.Objects
{
  internal class BingSearchProcessor : ISearchProcessor
  {
    #region Private Fields
    private PlagiarismSearchCriteria criteria;
    private List<Shingle> shingles;

    private CancellationTokenSource cancellationTokenSource;
    private CancellationToken cancellationToken;

    /// <summary>
    /// These events are invoked without a null check, so handlers must be attached before RunSearch
    /// runs.
    /// </summary>
    public event EventHandler OnUpdateProgress;

    public event EventHandler OnSearchFinish;

    public event EventHandler OnUpdateUrlsCollection;

    public event EventHandler OnFindDuplicate;

    List<ShingleScanResult> _resultShinglesCollection;
    /// <summary>
    /// This lock is static, so it serializes progress events, page downloads and result appends
    /// across every instance.
    /// </summary>
    static Object lockobj = new Object();

    #endregion

    #region Public Properties
    public List<ShingleScanResult> ResultShinglesCollection { get => _resultShinglesCollection; set => _resultShinglesCollection = value; }
    public int CurrentProgress { get; set; }
    /// <summary>
    /// Set here when the URL limit is reached, and set by the hub when it records this engine's
    /// finish.
    /// </summary>
    public bool IsSearchFinished { get; set; }

    #endregion

    #region Constructor

    public BingSearchProcessor(List<Shingle> shingles, PlagiarismSearchCriteria criteria)
    {
      this.shingles = shingles;
      this.criteria = criteria;

    }

    #endregion

    #region Public method

    /// <summary>
    /// Reports 0 first and 100 after the loop. On cancellation the catch returns, so neither the
    /// final progress event nor OnSearchFinish is raised.
    /// </summary>
    public void RunSearch()
    {
      this.OnUpdateProgress.Invoke(this, new UpdateProgressEventArgs(0));

      cancellationTokenSource = new CancellationTokenSource();
      cancellationToken = cancellationTokenSource.Token;

      ParallelOptions po = new ParallelOptions();
      po.CancellationToken = cancellationToken;
      po.MaxDegreeOfParallelism = Environment.ProcessorCount;

      int counter = 0;

      try
      {


      Parallel.ForEach(this.shingles, po, (shingle, state) =>
      {

          // Stop keeps the loop from starting more shingles once the URL limit has ended the
          // search.
          if (this.IsSearchFinished)
            state.Stop();

          po.CancellationToken.ThrowIfCancellationRequested();
          GetParsedResults(shingle);

          // The count before incrementing is used, so the first shingle reports 0.
          this.CurrentProgress = Convert.ToInt32((decimal)(Interlocked.Increment(ref counter) - 1) / this.shingles.Count * 100);

          // With 4 shingles the iterations report 0, 25, 50 and 75, and 100 follows after the loop
          // ends.
          lock (lockobj)
          {
            this.OnUpdateProgress.Invoke(this, new UpdateProgressEventArgs(this.CurrentProgress));
          }


        });
      }
      catch (OperationCanceledException)
      {
        return;
      }

      this.OnUpdateProgress.Invoke(this, new UpdateProgressEventArgs(100));

      this.OnSearchFinish.Invoke(this, new SearchFinishEventArgs(this.ResultShinglesCollection));

    }

    /// <summary>
    /// Returns before sending any request once the shared URL list already holds TargetsLimit
    /// entries.
    /// </summary>
    private void GetParsedResults(Shingle shingle)
    {
      if (SearchEnginesHub.urlCollection != null && SearchEnginesHub.urlCollection.Count >= criteria.TargetsLimit)
      {
        this.IsSearchFinished = true;
        return;
      }

      HttpRequestParser parser = new HttpRequestParser(string.Format(Settings.Default.BingUrl, Uri.EscapeDataString(shingle.OriginalText)));

      string resultResponse = parser.SendHTTPRequest();

      HtmlAgilityPack.HtmlDocument htmlDocument = new HtmlAgilityPack.HtmlDocument();
      htmlDocument.LoadHtml(resultResponse);

      if (htmlDocument.DocumentNode == null)
        return;

      HtmlNodeCollection parentNodes = htmlDocument.DocumentNode.SelectNodes(@"//ol[@id='b_results']/li");

      if (parentNodes != null)
      {
        ParallelOptions po = new ParallelOptions();
        po.CancellationToken = cancellationTokenSource.Token;
        po.MaxDegreeOfParallelism = Environment.ProcessorCount;

        // Cancellation of this inner loop is caught here, so the outer loop meets the cancelled
        // token at its next check.
        try
        {
          // Each result item of the ordered list is handled as a separate unit.
          Parallel.ForEach(parentNodes, po, (node, state) =>
          {

            // The limit is checked again for each item because other threads and other engines
            // keep adding URLs in the meantime.
            if (SearchEnginesHub.urlCollection != null && SearchEnginesHub.urlCollection.Count >= criteria.TargetsLimit)
            {
              this.IsSearchFinished = true;
              state.Stop();
            }
            // A failure in one item, such as a missing href, drops only that item.
            try
            {
              string url = string.Empty;

              HtmlAgilityPack.HtmlDocument htmlNode = new HtmlAgilityPack.HtmlDocument();
              // Reparsing the item as its own document makes the //a and //p queries below search
              // this item only, not the whole results page.
              htmlNode.LoadHtml(node.InnerHtml);

              HtmlNodeCollection nodeCollection = htmlNode.DocumentNode.SelectNodes("//a");

              if (nodeCollection == null)
                return;

              url = nodeCollection[0].Attributes["href"].Value;

              if (!url.StartsWith("http"))
                url = "http://" + url;

              if (url.Contains("/RK=0"))
                url = url.Substring(0, url.LastIndexOf("/RK=0"));

              string hostname = new Uri(url).Host;

              nodeCollection = htmlNode.DocumentNode.SelectNodes("//p");

              if (nodeCollection == null)
                return;

              if (SearchEnginesHub.urlCollection != null)
              {
                if (SearchEnginesHub.urlCollection.Contains(url) || SearchEnginesHub.urlCollection.Count >= criteria.TargetsLimit)
                {
                  return;
                }
              }

              string host = new Uri(url).Host;

              // A host is restricted when it contains any RestrictedUrls entry anywhere in its
              // name, ignoring case.
              if ((this.criteria.RestrictedUrls != null && this.criteria.RestrictedUrls.Where(z => host.ToLower().Contains(z.ToLower())).ToList().Count > 0))
                return;

              // Only URLs of hosts that are not restricted count toward the limit.
              OnUpdateUrlsCollection.Invoke(this, new UpdateUrlsEventArgs(url));

              // The snippet matches when one of its shingles has the queried shingle's hash or its
              // formatted text.
              var first = nodeCollection[0].InnerText.GetFragmentsFromString(criteria.ShingleLength, false).Where(z => z.Hash == shingle.Hash || z.FormattedText.Equals(shingle.FormattedText)).FirstOrDefault();

              if (first != null)
              {
                string content = "";

                // Because this runs under the static lock, only one page download at this point
                // runs at a time.
                lock (lockobj)
                {
                  HttpRequestParser p = new HttpRequestParser(url);
                  content = p.GetWebPageContent();
                }

                // Several worker threads add to this list, so they take the lock.
                lock (lockobj)
                {
                  if (this.ResultShinglesCollection == null)
                    this.ResultShinglesCollection = new List<ShingleScanResult>();

                  // All of the page's shingles are stored with the URL and host. Matching them
                  // against the document happens later, in the hub's merge.
                  var shingleCollection = content.GetFragmentsFromString(criteria.ShingleLength, false).Select(s => new ShingleScanResult()
                  {
                    TargetEntityFullPath = url,
                    TargetEntityName = host,
                    TargetShingle = s,

                    Type = TargetType.WebPage
                  }).ToList();



                  if (shingleCollection != null)
                    this.ResultShinglesCollection.AddRange(shingleCollection);
                }

              }

            }
            catch (Exception)
            {
              return;

            }

          });
        }
        catch (OperationCanceledException)
        {

        }
      }

    }

    /// <summary>
    /// Needs a prior RunSearch, because RunSearch creates the token source.
    /// </summary>
    public void StopSearch()
    {
      this.cancellationTokenSource.Cancel();
    }
    #endregion
  }
}

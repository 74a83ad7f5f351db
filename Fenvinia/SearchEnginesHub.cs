/*
 * Coordinates the check of one document against either web search engines or a set of target
 * documents. The constructor resets the static urlCollection and samples the document's shingles.
 * Unless the mode is OneAnother, it also registers one processor per enabled engine on that
 * sample. In engine mode, Run starts every processor; their events feed progress averaging and URL
 * collection, and once all have finished they trigger a merge that matches their page shingles
 * against all of the document's shingles. In OneAnother mode, Run compares each shingle with the
 * targets itself. Both paths end by setting PlagiarismPercentage and IsChecked.
 */
using Fenvinia.Enums;
using Fenvinia.Interfaces;
using Fenvinia.Objects;
using Fenvinia.Properties;
using Fenvinia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Fenvinia
{
  internal class SearchEnginesHub
  {
    #region Fields

    #region Public fields

    /// <summary>
    /// Static, so one list is shared by all processors and replaced by each new hub.
    /// </summary>
    public static List<string> urlCollection;

    /// <summary>
    /// Invoked without a null check, so the caller must attach it before Run.
    /// </summary>
    public Action<int> ProgressChanged;
    public Action<List<Shingle>> DuplicateFound;
    #endregion

    #region Private fields

    PlagiarismSearchCriteria criteria;
    Document document;
    List<ISearchProcessor> searchEngines;
    List<Shingle> shinglesForSearch;

    CancellationTokenSource cancellationTokenSource;
    CancellationToken cancellationToken;

    FinderType finderType;
    IEnumerable<Document> targetCollection;

    /// <summary>
    /// Guards urlCollection adds, the per-shingle result lists and the finish bookkeeping.
    /// </summary>
    object l = new object();

    #endregion

    #endregion

    #region Constructor

    public SearchEnginesHub(Document document, PlagiarismSearchCriteria criteria, FinderType type, IEnumerable<Document> targetCollection = null)
    {
      this.document = document;
      this.criteria = criteria;
      this.finderType = type;

      this.targetCollection = targetCollection;

      urlCollection = new List<string>();

      // Init must come first, because the processors receive the sampled list it builds rather
      // than the full shingle set.
      Init();

      // In OneAnother mode searchEngines stays null; Run checks the mode and Stop checks for null.
      if (this.finderType != FinderType.OneAnother)
      {
        RegisterEngines();
      }

    }

    #endregion

    #region Private methods
    /// <summary>
    /// Every enabled engine gets the same sampled shingle list. If no engine is enabled, the list
    /// stays empty.
    /// </summary>
    private void RegisterEngines()
    {
      this.searchEngines = new List<ISearchProcessor>();

      if (criteria.IsUsingGoogle)
      {
        this.searchEngines.Add(new GoogleApiSearchProcessor(shinglesForSearch, this.criteria));
      }

      if (criteria.IsUsingYahoo)
      {
        this.searchEngines.Add(new YahooSearchProcessor(shinglesForSearch, this.criteria));
      }

      if (criteria.IsUsingBing)
      {
        this.searchEngines.Add(new BingSearchProcessor(shinglesForSearch, this.criteria));
      }

      if (criteria.IsUsingAsk)
      {
        this.searchEngines.Add(new AskSearchProcessor(shinglesForSearch, this.criteria));
      }

      foreach (ISearchProcessor processor in this.searchEngines)
      {
        processor.OnUpdateProgress += (o, p) =>
        {
          CalculateTotalProgress((ISearchProcessor)o, ((UpdateProgressEventArgs)p).progress);
        };

        processor.OnSearchFinish += (o, p) =>
        {
          FillShinglesResult((ISearchProcessor)o, ((SearchFinishEventArgs)p).ResultShinglesCollection);
        };

        processor.OnUpdateUrlsCollection += (o, p) =>
        {
          if (urlCollection == null)
            urlCollection = new List<string>();

          try
          {
            var url = ((UpdateUrlsEventArgs)p).url;
            // A URL that is already present is not added again, so urlCollection.Count counts
            // distinct URLs toward TargetsLimit.
            lock (l)
            {
              if (urlCollection.Contains(url))
                return;

              urlCollection.Add(url);
            }
          }
          catch (Exception)
          {
            return;
          }

        };

        processor.OnFindDuplicate += (o, a) =>
        {

        };
      }

    }

    /// <summary>
    /// Picks a random sample of about Count / ShinglesPercentage shingles. For example, 250
    /// shingles with a setting of 10 give 25, and fewer shingles than the setting give 1.
    /// </summary>
    private void Init()
    {
      int sampleCount = Convert.ToInt32((decimal)document.Shingles.Count / Settings.Default.ShinglesPercentage);

      if (document.Shingles.Count < Settings.Default.ShinglesPercentage)
        sampleCount = 1;

      Random rnd = new Random();

      // Ordering by random keys shuffles the shingles, so Take keeps a random subset.
      shinglesForSearch = document.Shingles.OrderBy(z => rnd.Next()).Take(sampleCount).ToList();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// In engine mode this returns after every processor's RunSearch has returned. By then the last
    /// finish event has already merged the results on its own thread.
    /// </summary>
    public void Run()
    {
      cancellationTokenSource = new CancellationTokenSource();
      cancellationToken = cancellationTokenSource.Token;

      ParallelOptions op = new ParallelOptions();
      op.MaxDegreeOfParallelism = Environment.ProcessorCount;
      op.CancellationToken = cancellationToken;

      try
      {
        if (this.finderType != FinderType.OneAnother)
        {
          Parallel.ForEach(this.searchEngines, op, se =>
          {
            op.CancellationToken.ThrowIfCancellationRequested();

            se.RunSearch();
          });
        }
        else
        {
          int c = 0;

          foreach (Shingle s in document.Shingles)
          {
            Parallel.ForEach(this.targetCollection, op, doc =>
            {

              op.CancellationToken.ThrowIfCancellationRequested();
              // A target matches when any of its shingles has the same hash or formatted text;
              // only the first such shingle is recorded.
              var shingle = doc.Shingles.Where(z => z.Hash == s.Hash || z.FormattedText.Equals(s.FormattedText)).FirstOrDefault();

              if (shingle != null)
              {
                // Targets run in parallel and may add to the same shingle's list.
                lock (l)
                {
                  if (s.Result == null)
                    s.Result = new List<ShingleScanResult>();

                  s.Result.Add(new ShingleScanResult()
                  {
                    TargetEntityFullPath = doc.Path,
                    TargetEntityName = doc.Name,
                    TargetShingle = shingle,
                    Type = TargetType.File
                  });
                }

              }

            });
            c++;

            // Progress is reported after each source shingle and rounded: 3 of 8 gives 37.5, which
            // Math.Round turns into 38.
            var p = Convert.ToInt32(Math.Round((double)c / document.Shingles.Count * 100));

            informProgress(p);
          }
          int i = document.Shingles.Where(z => z.Result != null && z.Result.Count > 0).Count();
          // Example: 40 shingles with 10 matched give 25; no shingles at all give 0.
          document.Result.PlagiarismPercentage = document.Shingles.Count == 0 ? 0 : (double)i / document.Shingles.Count * 100;
          document.IsChecked = true;
        }
      }
      catch (OperationCanceledException)
      {

      }

    }

    /// <summary>
    /// Called from each processor's finish event. It records that engine's results and merges only
    /// when every engine has finished.
    /// </summary>
    private void FillShinglesResult(ISearchProcessor sender, List<ShingleScanResult> resultShinglesCollection)
    {
      ParallelOptions op = new ParallelOptions();
      op.CancellationToken = cancellationToken;
      op.MaxDegreeOfParallelism = Environment.ProcessorCount;

      // Marking and the all-finished check are one step under the lock, so when engines finish
      // at the same time only the last of them merges.
      lock (l)
      {
        foreach (ISearchProcessor processor in this.searchEngines)
        {

          cancellationToken.ThrowIfCancellationRequested();

          // Processors are matched by type, so every registered processor of the sender's class is
          // marked finished.
          if (processor.GetType().Equals(sender.GetType()))
          {
            processor.IsSearchFinished = true;

            processor.ResultShinglesCollection = resultShinglesCollection;
          }

        }

        if (this.searchEngines.Any(z => !z.IsSearchFinished))
          return;
      }

      informProgress(100);

      // Each result is attached to every document shingle that shares its hash or formatted text.
      // All shingles are used here, not only the sample.
      foreach (ISearchProcessor processor in this.searchEngines)
      {
        foreach (Shingle shingle in document.Shingles)
        {
          // Other failures for one shingle are skipped, while cancellation propagates out.
          try
          {
            op.CancellationToken.ThrowIfCancellationRequested();

            if (processor.ResultShinglesCollection == null)
              processor.ResultShinglesCollection = new List<ShingleScanResult>();
            var res = processor.ResultShinglesCollection.AsParallel().Where(z => z.TargetShingle.Hash == shingle.Hash || z.TargetShingle.FormattedText.Equals(shingle.FormattedText)).ToList();
            if (res != null)
            {
              if (shingle.Result == null)
                shingle.Result = new List<ShingleScanResult>();

              shingle.Result.AddRange(res);
            }
          }
          catch (Exception e) when (!(e is OperationCanceledException))
          {
          }
        }
      }

      int c = document.Shingles.Where(z => z.Result != null && z.Result.Count > 0).Count();

      // With zero shingles nothing is copied, so the percentage is 0.
      document.Result.PlagiarismPercentage = document.Shingles.Count == 0 ? 0 : (double)c / document.Shingles.Count * 100;

      document.IsChecked = true;
    }

    /// <summary>
    /// Averages the engines' CurrentProgress until all have finished: two engines at 40 and 70
    /// report 55. After that it reports 100.
    /// </summary>
    private void CalculateTotalProgress(ISearchProcessor sender, int progress)
    {
      if (searchEngines.Count == 0)
        return;

      if (this.searchEngines.Any(z => !z.IsSearchFinished))
      {
        informProgress((Convert.ToInt32(this.searchEngines.Average(z => z.CurrentProgress))));
        return;
      }

      informProgress(100);
    }

    private void informProgress(int totalProgress)
    {
      if (this.document.Result != null)
        this.document.Result.CurrentProgress = totalProgress;

      this.ProgressChanged.Invoke(totalProgress);
    }

    /// <summary>
    /// Needs a prior Run, which creates the token source. It then stops every registered processor.
    /// </summary>
    internal void Stop()
    {
      this.cancellationTokenSource.Cancel();

      if (searchEngines != null && searchEngines.Count > 0)
      {
        foreach (ISearchProcessor proc in this.searchEngines)
        {
          proc.StopSearch();
        }
      }
    }
    #endregion
  }
}

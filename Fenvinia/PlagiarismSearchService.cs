/*
 * Runs a plagiarism check on a background task and reports its stages through
 * CurrentOperaionChanged. DetailedDetection takes each unchecked document of the collection in
 * turn as the source and checks it with the search engines. OneAnother compares the source
 * document with the target documents. For every source, ProcessDocument builds shingles and a
 * fresh ScanResult, then SearchDuplicates builds a SearchEnginesHub, forwards its progress and
 * runs it. Stop cancels both the task's token and the current hub.
 */
using Fenvinia.Enums;
using Fenvinia.Objects;
using Fenvinia.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Fenvinia
{
  public class PlagiarismSearchService
  {
    #region Fields

    #region Public fields

    /// <summary>
    /// This is invoked without a null check, as is UpdateProgress, so both must be set before Run.
    /// </summary>
    public Action<CurrentOperaton> CurrentOperaionChanged;
    public Action<int> UpdateProgress;


    public Action<List<Shingle>> DuplicateFound;
    #endregion

    #region Private fields

    Document sourceDocument;
    ObservableCollection<Document> documents;
    PlagiarismSearchCriteria criteria;
    FinderType finderType;

    CancellationTokenSource cancellationTokenSource;
    CancellationToken cancellationToken;

    SearchEnginesHub searchEngineHub;

    #endregion

    #endregion

    #region Constructor

    /// <summary>
    /// Sets only the source document; documents stays null.
    /// </summary>
    public PlagiarismSearchService(Document document, PlagiarismSearchCriteria criteria, FinderType type)
    {
      this.sourceDocument = document;
      this.criteria = criteria;
      this.finderType = type;
    }

    /// <summary>
    /// Sets only the collection; sourceDocument stays null until DetailedDetection assigns each
    /// document in turn.
    /// </summary>
    public PlagiarismSearchService(ObservableCollection<Document> documents, PlagiarismSearchCriteria criteria, FinderType type)
    {
      this.documents = documents;
      this.criteria = criteria;
      this.finderType = type;
    }

    public PlagiarismSearchService(Document sourceDocument, ObservableCollection<Document> targetDocuments, PlagiarismSearchCriteria criteria, FinderType type)
    {
      this.sourceDocument = sourceDocument;
      this.documents = targetDocuments;
      this.criteria = criteria;
      this.finderType = type;
    }

    #endregion

    #region Public methods

    public void Run()
    {
      // A fresh token is created for each run, so a previous Stop does not carry over.
      cancellationTokenSource = new CancellationTokenSource();
      cancellationToken = cancellationTokenSource.Token;

      switch (finderType)
      {
        case FinderType.DetailedDetection:
          Task.Factory.StartNew(() =>
          {
            try
            {
              // Where is evaluated lazily, and the hub sets IsChecked when a check completes, so
              // documents already checked by an earlier run are skipped.
              foreach (Document doc in this.documents.Where(z => !z.IsChecked))
              {
                cancellationToken.ThrowIfCancellationRequested();

                // IsSelected marks the document under check until its check finishes.
                doc.IsSelected = true;
                this.sourceDocument = doc;
                ProcessDocument();
                SearchDuplicates();
                doc.IsSelected = false;
              }

              // Stop raises CHECK_CANCELLED itself, so CHECK_FINISHED is raised only for a run
              // that completed.
              if (!cancellationToken.IsCancellationRequested)
              {
                this.CurrentOperaionChanged.Invoke(CurrentOperaton.CHECK_FINISHED);

              }
            }
            catch (OperationCanceledException)
            {

            }

          }, this.cancellationToken);
          break;
        case FinderType.OneAnother:
          // An already checked source reports finished at once, without starting a task.
          if (this.sourceDocument.IsChecked)
          {
            this.CurrentOperaionChanged.Invoke(CurrentOperaton.CHECK_FINISHED);
            break;
          }
          Task.Factory.StartNew(() =>
          {

            ProcessDocument();
            SearchDuplicates();

            if (!cancellationToken.IsCancellationRequested)
            {
              this.CurrentOperaionChanged.Invoke(CurrentOperaton.CHECK_FINISHED);
            }

          }, this.cancellationToken);
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// This must run before SearchDuplicates, because the hub samples Shingles and writes its
    /// percentage into the new ScanResult.
    /// </summary>
    private void ProcessDocument()
    {
      this.CurrentOperaionChanged.Invoke(CurrentOperaton.ANALYZING_DOCUMENT);

      this.sourceDocument.Shingles = this.sourceDocument.Content.GetFragmentsFromString(this.criteria.ShingleLength, true);
      if (this.finderType == FinderType.OneAnother)
      {
        Parallel.ForEach(this.documents, doc =>
        {
          // Target documents are split into shingles only when comparing against documents.
          doc.Shingles = doc.Content.GetFragmentsFromString(this.criteria.ShingleLength, true);

        });
      }

      this.sourceDocument.Result = new ScanResult();
    }

    private void SearchDuplicates()
    {

      this.CurrentOperaionChanged.Invoke(CurrentOperaton.PREPARATION_DOCUMENT);


      // A new hub for each document resets the shared URL list, so TargetsLimit counts separately
      // for every document.
      this.searchEngineHub = new SearchEnginesHub(this.sourceDocument, this.criteria, this.finderType, this.documents);

      this.searchEngineHub.ProgressChanged += p =>
      {
        UpdateProgress.Invoke(p);
      };

      this.searchEngineHub.DuplicateFound += s =>
      {
        DuplicateFound.Invoke(s);
      };

      this.CurrentOperaionChanged.Invoke(CurrentOperaton.SCANNING_DOCUMENT);

      this.searchEngineHub.Run();


    }

    /// <summary>
    /// Requires a prior Run, which creates the token source. The hub is null until the first
    /// SearchDuplicates.
    /// </summary>
    public void Stop()
    {
      this.cancellationTokenSource.Cancel();

      if (searchEngineHub != null)
        this.searchEngineHub.Stop();

      this.CurrentOperaionChanged.Invoke(CurrentOperaton.CHECK_CANCELLED);
    }

    #endregion

  }
}

/*
 * Compares a source document against a set of local target documents by cutting every document
 * into word shingles and recording, for each source shingle, which targets contain a matching
 * shingle. RunAsync runs ProcessDocument and then SearchDuplicates on one background task. The
 * order is required, because the first step fills the Shingles lists and the fresh Result that the
 * second step reads and writes. Progress is raised after each source shingle, and DocumentChecked
 * fires once when the percentage has been stored. CancelAsync signals the shared token, which the
 * per-shingle parallel loops check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenvinia.Entities;
using Fenvinia.Enums;
using Fenvinia.Interfaces;
using Fenvinia.Objects;
using Fenvinia.Utils;

namespace Fenvinia.Services
{
    public class CompareService
    {
        public event EventHandler ProgressChanged;
        public event EventHandler DocumentChecked;
        IDocument sourceDocument;
        IEnumerable<IDocument> targertDocuments;

        PlagiarismSearchCriteria criteria;
        FinderType finderType;

        CancellationTokenSource cancellationSource;
        CancellationToken cancellationToken;

        public CompareService(IDocument sourceDocument, IEnumerable<IDocument> targetDocuments, PlagiarismSearchCriteria criteria, FinderType type)
        {
            this.sourceDocument = sourceDocument;
            this.targertDocuments = targetDocuments;
            this.criteria = criteria;
            this.finderType = type;

            cancellationSource = new CancellationTokenSource();
            cancellationToken = cancellationSource.Token;
        }

        public void CancelAsync()
        {
            cancellationSource.Cancel();
        }

        public Task RunAsync()
        {
            // The token given to Task.Run only keeps the task from starting if cancellation was
            // already requested. Once the task is running, cancellation works through the
            // ParallelOptions in SearchDuplicates.
            return Task.Run(() =>
            {
                ProcessDocument();

                SearchDuplicates();

            }, cancellationToken);
        }

        private void ProcessDocument()
        {
            // Targets are also built with position data, and each parallel iteration writes only
            // its own document's Shingles, so the loop needs no lock.
            sourceDocument.Shingles = StringUtils.GetFragmentsFromString(sourceDocument.Content, criteria.ShingleLength, true);
            Parallel.ForEach(targertDocuments, (doc) =>
            {
                doc.Shingles = StringUtils.GetFragmentsFromString(doc.Content, criteria.ShingleLength, true);
            });
            // A new ScanResult replaces any earlier one, so running the comparison again starts
            // from an empty result.
            sourceDocument.Result = new ScanResult();
        }

        private void SearchDuplicates()
        {
            
            int count = 0;
            
            foreach (var s in sourceDocument.Shingles) {
                var op = new ParallelOptions();
                op.MaxDegreeOfParallelism = Environment.ProcessorCount ;
                op.CancellationToken = cancellationToken;
                Parallel.ForEach(targertDocuments, op, doc =>
                {
                    op.CancellationToken.ThrowIfCancellationRequested();

                    // A match is an equal hash or an equal FormattedText. Because FormattedText
                    // drops punctuation and spaces, "The cat, sat" and "the cat sat" match even
                    // though their hashes differ. Only the first matching shingle in each target
                    // is recorded.
                    var shingleCopy = doc.Shingles.FirstOrDefault(z => z.Hash == s.Hash || z.FormattedText.Equals(s.FormattedText));
                    if (shingleCopy != null)
                    {
                        // Iterations for different targets can add to the same source shingle at
                        // the same moment, so the creation and the append share one lock on that
                        // shingle.
                        lock (s)
                        {
                            if (s.Result == null)
                            {
                                s.Result = new List<ShingleScanResult>();
                            }

                            s.Result.Add(new ShingleScanResult()
                            {
                                TargetEntityFullPath = doc.Path,
                                TargetEntityName = doc.Name,
                                TargetShingle = shingleCopy,
                                Type = TargetType.File
                            });
                        }
                    }
                });
                count++;
                // The percentage of source shingles processed so far. Math.Round rounds halves to
                // even, so 1 of 8 gives 12.5, which is reported as 12.
                int progressValue = Convert.ToInt32(Math.Round(((double)count / sourceDocument.Shingles.Count) * 100));
                ProgressChanged(this, new UpdateProgressEventArgs(progressValue));
            }

            // Counts the source shingles matched in at least one target, which is the numerator of
            // the percentage below.
            int checkedShinglesCount = sourceDocument.Shingles.Where(z => z.Result != null && z.Result.Count > 0).Count();
            // The share of source shingles with at least one match, e.g. 4 of 20 gives 20.0. With
            // zero source shingles the result is 0.
            sourceDocument.Result.PlagiarismPercentage = sourceDocument.Shingles.Count == 0 ? 0 : ((double)checkedShinglesCount / sourceDocument.Shingles.Count) * 100;
            sourceDocument.IsChecked = true;
            DocumentChecked?.Invoke(this, new CheckFinishedEventArgs(false));
        }
    }
}

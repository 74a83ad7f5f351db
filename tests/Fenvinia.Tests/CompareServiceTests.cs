/*
 * Runs CompareService with a source that shares one nine-word sentence with the first of two
 * targets. One test checks which shingles match and against which target, the percentage, the
 * final progress value and both completion events. The other cancels inside the first progress
 * report and expects the run to throw before the source is marked checked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenvinia.Entities;
using Fenvinia.Enums;
using Fenvinia.Objects;
using Fenvinia.Services;
using Xunit;

namespace Fenvinia.Tests
{
    public class CompareServiceTests
    {
        private const string Copied = "the quick brown fox jumps over the lazy dog";

        private static Document Source()
        {
            return new Document("source.txt", "/docs/source.txt", "My own words come first. " + Copied + " and then some more of mine.", DocumentType.FileFromDisk);
        }

        private static ObservableCollection<Document> Targets()
        {
            return new ObservableCollection<Document>
            {
                new Document("Clipboard", "Somebody wrote that " + Copied + " long ago.", DocumentType.Text),
                new Document("other.txt", "/docs/other.txt", "Nothing in this text is shared with the source at all.", DocumentType.FileFromDisk)
            };
        }

        private static PlagiarismSearchCriteria Criteria()
        {
            return new PlagiarismSearchCriteria { ShingleLength = 4, TargetsLimit = 10 };
        }

        [Fact]
        public async Task RunAsync_FindsTheSharedSentenceInTheTargetThatHoldsIt()
        {
            var source = Source();
            var progress = new List<int>();
            object checkedSender = null;
            source.DocumentChecked += (o, e) => checkedSender = o;

            var service = new CompareService(source, Targets(), Criteria(), FinderType.TwoTexts);
            bool? withErrors = null;
            // List<int> is not thread-safe, so the handler locks it in case progress is reported
            // from several threads at once.
            service.ProgressChanged += (o, p) => { lock (progress) progress.Add(((UpdateProgressEventArgs)p).progress); };
            service.DocumentChecked += (o, e) => withErrors = ((CheckFinishedEventArgs)e).IsWithErrors;
            await service.RunAsync();

            var matched = source.Shingles.Where(s => s.Result != null).ToList();
            // Copied has nine words, so four-word shingles lying wholly inside it number 9 - 4 + 1
            // = 6; the test expects no shingle that reaches into the source's own words to match.
            Assert.Equal(6, matched.Count);
            // The pasted-text target, built without a path, is expected to report its name,
            // Clipboard, as the full path; other.txt shares nothing and appears in no result.
            Assert.All(matched, s => Assert.Equal("Clipboard", Assert.Single(s.Result).TargetEntityFullPath));
            // The percentage is the matched share of all source shingles times 100, compared to
            // six decimal places.
            Assert.Equal(100.0 * 6 / source.Shingles.Count, source.Result.PlagiarismPercentage, 6);
            Assert.Equal(100, progress.Last());
            Assert.True(source.IsChecked);
            Assert.Same(source, checkedSender);
            Assert.False(withErrors);
        }

        [Fact]
        public async Task CancelAsync_StopsTheRunBeforeTheDocumentIsChecked()
        {
            var source = Source();
            var progress = new List<int>();
            var service = new CompareService(source, Targets(), Criteria(), FinderType.TwoTexts);
            service.ProgressChanged += (o, p) =>
            {
                progress.Add(((UpdateProgressEventArgs)p).progress);
                // Cancelling in the first handler leaves exactly one progress value;
                // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
                service.CancelAsync();
            };

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.RunAsync());

            Assert.Single(progress);
            Assert.False(source.IsChecked);
        }
    }
}

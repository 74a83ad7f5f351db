/*
 * Runs SearchService against the fixture's local engine. Each engine on its own must find
 * source.html for the copied text, restricted hosts must give no targets, and a limit of one
 * target must stop after one page. The WebUtils and HttpRequestParser helpers must read PDF, DOCX,
 * DOC and HTML pages served by address.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenvinia.Entities;
using Fenvinia.Enums;
using Fenvinia.Objects;
using Fenvinia.Services;
using Fenvinia.Utils;
using Xunit;

namespace Fenvinia.Tests
{
    public class SearchServiceTests : IClassFixture<SearchEngineFixture>
    {
        /// <summary>
        /// Every test of this class shares the fixture, so all of them search the same pages on the
        /// same port.
        /// </summary>
        private readonly SearchEngineFixture engine;

        public SearchServiceTests(SearchEngineFixture engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Opens the text as MainWindow opens a file, runs the search as MainWindow runs it, and
        /// returns the document, the progress values and whether DocumentChecked reported errors.
        /// </summary>
        private static async Task<(Document doc, List<int> progress, bool? withErrors)> Search(string text, PlagiarismSearchCriteria criteria)
        {
            var path = TestFiles.Write("search-source.txt", text);
            var doc = new Document("search-source.txt", path, StringUtils.PrepareText(FileUtils.GetTextFromFile(path)), DocumentType.FileFromDisk);
            var progress = new List<int>();
            bool? withErrors = null;

            var service = new SearchService(doc, criteria);
            service.ProgressChanged += (o, p) => progress.Add(((UpdateProgressEventArgs)p).progress);
            service.DocumentChecked += (o, e) => withErrors = ((CheckFinishedEventArgs)e).IsWithErrors;
            await service.RunAsync();

            return (doc, progress, withErrors);
        }

        private static List<string> Targets(Document doc)
        {
            // Collects the distinct full paths of every result over all matched shingles, so a
            // page hit by many shingles counts once.
            return doc.Shingles.Where(s => s.Result != null).SelectMany(s => s.Result).Select(r => r.TargetEntityFullPath).Distinct().ToList();
        }

        [Theory]
        [InlineData("Bing")]
        [InlineData("Ask")]
        [InlineData("Yahoo")]
        [InlineData("Yandex")]
        [InlineData("Google")]
        public async Task EachEngine_FindsThePageTheDocumentCopies(string engineName)
        {
            // Only one engine is on in each case, so a found page proves that this engine's
            // processor read the stub's markup.
            var criteria = new PlagiarismSearchCriteria
            {
                ShingleLength = 5,
                TargetsLimit = 10,
                IsUsingBing = engineName == "Bing",
                IsUsingAsk = engineName == "Ask",
                IsUsingYahoo = engineName == "Yahoo",
                IsUsingYandex = engineName == "Yandex",
                IsUsingGoogle = engineName == "Google"
            };

            var (doc, progress, withErrors) = await Search(SearchEngineFixture.Copied, criteria);

            Assert.True(doc.Result.PlagiarismPercentage > 0);
            // The target is the full page address the engine returned; other.html, which shares
            // only single words, must not appear.
            Assert.Equal(new[] { engine.Address + "pages/source.html" }, Targets(doc));
            Assert.Equal(100, progress.Last());
            Assert.True(doc.IsChecked);
            Assert.False(withErrors);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task RestrictedHosts_AreSkipped(bool bing)
        {
            // Every page address the engine gives has the host localhost, so restricting it must
            // drop every hit; the two cases run the check through Bing and through Ask.
            var criteria = new PlagiarismSearchCriteria { ShingleLength = 5, TargetsLimit = 10, IsUsingBing = bing, IsUsingAsk = !bing, RestrictedUrls = new List<string> { "localhost" } };

            var (doc, _, withErrors) = await Search(SearchEngineFixture.Copied, criteria);

            Assert.Empty(Targets(doc));
            Assert.Equal(0, doc.Result.PlagiarismPercentage);
            // Skipping restricted hosts must not count as an error.
            Assert.False(withErrors);
        }

        [Fact]
        public async Task TargetsLimit_StopsTheSearchAfterThatManyPages()
        {
            // Mirrored sits in both mirror-a.html and mirror-b.txt, so without the limit both
            // could be found.
            var criteria = new PlagiarismSearchCriteria { ShingleLength = 5, TargetsLimit = 1, IsUsingYahoo = true };

            var (doc, progress, _) = await Search(SearchEngineFixture.Mirrored, criteria);

            Assert.Single(Targets(doc));
            // The test expects exactly one progress report, 100, with no intermediate values.
            Assert.Equal(new[] { 100 }, progress);
        }

        [Fact]
        public void GetTextFromUrl_ReadsPdfAndDocxAddressesAsDocuments()
        {
            // The PDF lines come back split by a newline here, while FileUtils.GetTextFromFile
            // joins the same lines with a space.
            Assert.Equal("Annual report\nof the harbour", WebUtils.GetTextFromUrl(engine.Address + "pages/report.pdf"));
            // Splitting on CR and LF and dropping empty pieces makes the check independent of the
            // line-break form and of blank lines between paragraphs.
            Assert.Equal(new[] { "Dear reader", "the harbour is open" },
                WebUtils.GetTextFromUrl(engine.Address + "pages/letter.docx").Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void GetTextFromUrl_ReadsADocAddressAndLeavesNoTemporaryFile()
        {
            // The snapshot lets the later check count only the .tmp files that appeared during the
            // call.
            var before = Directory.GetFiles(Path.GetTempPath(), "*.tmp");

            Assert.Equal(new[] { "Minutes of the meeting", "the harbour is closed" },
                WebUtils.GetTextFromUrl(engine.Address + "pages/minutes.doc").Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "*.tmp").Except(before));
        }

        [Fact]
        public void GetWebPageContent_ReturnsThePlainTextOfThePage()
        {
            // The expected text has the script's content removed, tags turned into single spaces
            // and &amp; decoded to &.
            Assert.Equal("The cape " + SearchEngineFixture.Copied + " Storms & fog.", new HttpRequestParser(engine.Address + "pages/source.html").GetWebPageContent());
        }
    }
}

/*
 * Writes a temporary folder of pages, starts the local search engine on a free loopback port and
 * points the engine URL settings at it, so searches in the tests reach only these pages. xUnit
 * builds one instance per test class that requests it and calls Dispose after that class's tests,
 * which closes the listener; each run gets a folder with a fresh GUID name.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Fenvinia.Properties;
using SearchEngine;

namespace Fenvinia.Tests
{
    /// <summary>
    /// Starts the local search engine over a folder of test pages and points the five engine
    /// settings of the library at it.
    /// </summary>
    public class SearchEngineFixture : IDisposable
    {
        /// <summary>
        /// Only source.html holds this sentence, so searching its phrases should lead to that page
        /// alone.
        /// </summary>
        public const string Copied = "The lighthouse keeper climbed the spiral stairs every evening to light the great lamp, and the ships that passed the rocky cape at night steered by its steady beam.";
        /// <summary>
        /// Two pages hold this sentence, mirror-a.html and mirror-b.txt, which gives two candidates
        /// that a target limit can cut to one.
        /// </summary>
        public const string Mirrored = "Copper kettles hung above the hearth of the inn while travellers dried their boots and argued about the shortest road across the marshes to the harbour town.";

        private readonly LocalSearchEngine engine;

        public string Address { get; private set; }

        public SearchEngineFixture()
        {
            var folder = Path.Combine(Path.GetTempPath(), "fenvinia-pages-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The script text and the &amp; entity test text extraction: the script must vanish
            // and the entity must read as &.
            File.WriteAllText(Path.Combine(folder, "source.html"), "<html><head><script>var lamp = 1;</script></head><body><h1>The cape</h1><p>" + Copied + "</p><p>Storms &amp; fog.</p></body></html>");
            // Shares single words with Copied, such as keeper, lamp and evening, but no long run
            // of them.
            File.WriteAllText(Path.Combine(folder, "other.html"), "<html><body><p>The keeper of the inn lit the lamp in the evening for the ships and the travellers.</p></body></html>");
            File.WriteAllText(Path.Combine(folder, "mirror-a.html"), "<html><body><p>" + Mirrored + "</p></body></html>");
            File.WriteAllText(Path.Combine(folder, "mirror-b.txt"), Mirrored);
            // The engine searches only .html, .htm and .txt pages, so these three files are there
            // only to be fetched by address.
            File.WriteAllBytes(Path.Combine(folder, "report.pdf"), TestFiles.Pdf("Annual report", "of the harbour"));
            File.WriteAllBytes(Path.Combine(folder, "letter.docx"), TestFiles.Docx("Dear reader", "the harbour is open"));
            File.WriteAllText(Path.Combine(folder, "minutes.doc"), "Minutes of the meeting\nthe harbour is closed");

            var port = FreePort();
            engine = new LocalSearchEngine(folder);
            engine.Start(port);
            Address = string.Format("http://localhost:{0}/", port);

            // Each template puts the phrase at {0} inside quotes, which the engine's Search trims
            // off. Each also uses the query parameter that the engine reads for that path.
            Settings.Default["BingUrl"] = Address + "bing/search?q=\"{0}\"";
            Settings.Default["AskUrl"] = Address + "ask/web?q=\"{0}\"";
            Settings.Default["YahooUrl"] = Address + "yahoo/search?p=\"{0}\"";
            Settings.Default["YandexUrl"] = Address + "yandex/search/?text=\"{0}\"";
            Settings.Default["GoogleApiUrl"] = Address + "google/ajax/services/search/web?v=1.0&rsz=large&start=0&q=%22{0}%22";
        }

        private static int FreePort()
        {
            // Port 0 makes the system choose an unused port; the probe is stopped so that the
            // engine can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            engine.Dispose();
        }
    }
}

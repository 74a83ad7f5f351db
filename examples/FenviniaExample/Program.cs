using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenvinia;
using Fenvinia.Entities;
using Fenvinia.Enums;
using Fenvinia.Objects;
using Fenvinia.Services;
using Fenvinia.Utils;

namespace FenviniaExample
{
    /// <summary>
    /// compare &lt;source file&gt; &lt;target file&gt;...: compares the source with local files.
    /// search &lt;source file&gt;: searches the web for the source, through all five engines.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // The .rtf reader creates a RichTextBox, which would install a Windows Forms context on this
            // thread; no message loop runs here, so the continuation of an await would never run.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
            var criteria = new PlagiarismSearchCriteria { ShingleLength = 7, TargetsLimit = 10 };

            if (args.Length >= 3 && args[0] == "compare")
            {
                var source = Open(args[1]);
                var targets = new ObservableCollection<Document>(args.Skip(2).Select(Open));
                var service = new CompareService(source, targets, criteria, FinderType.TwoTexts);
                service.ProgressChanged += OnProgressChanged;
                await service.RunAsync();
                return 0;
            }

            if (args.Length == 2 && args[0] == "search")
            {
                criteria.IsUsingGoogle = criteria.IsUsingYahoo = criteria.IsUsingAsk = criteria.IsUsingBing = criteria.IsUsingYandex = true;
                var service = new SearchService(Open(args[1]), criteria);
                service.ProgressChanged += OnProgressChanged;
                service.DocumentChecked += (o, e) => { };
                await service.RunAsync();
                return 0;
            }

            Console.WriteLine("usage: FenviniaExample.exe compare <source file> <target file>...");
            Console.WriteLine("       FenviniaExample.exe search <source file>");
            return 1;
        }

        /// <summary>
        /// Reads the file as the desktop program does.
        /// </summary>
        private static Document Open(string path)
        {
            var text = StringUtils.PrepareText(FileUtils.GetTextFromFile(path));
            var doc = new Document(Path.GetFileName(path), Path.GetFullPath(path), text, DocumentType.FileFromDisk);
            doc.DocumentChecked += OnDocumentChecked;
            return doc;
        }

        private static void OnProgressChanged(object sender, EventArgs e)
        {
            Console.WriteLine("Progress: {0}%", ((UpdateProgressEventArgs)e).progress);
        }

        private static void OnDocumentChecked(object sender, EventArgs e)
        {
            var doc = (Document)sender;
            Console.WriteLine("{0}: plagiarism {1:0.##}%", doc.Name, doc.Result.PlagiarismPercentage);

            var sources = doc.Shingles
                .Where(s => s.Result != null)
                .SelectMany(s => s.Result.Select(r => r.TargetEntityFullPath).Distinct())
                .GroupBy(target => target)
                .OrderByDescending(g => g.Count());
            foreach (var source in sources)
            {
                Console.WriteLine("  {0}: {1} matched fragments", source.Key, source.Count());
            }
        }
    }
}

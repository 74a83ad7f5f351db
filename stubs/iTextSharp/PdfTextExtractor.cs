// Stand-in for iTextSharp's text extraction (iTextSharp is not served here): a page's words, read by
// PdfPig in content order, joined by spaces, and a line break wherever the baseline changes.
using System;
using System.Text;

namespace iTextSharp.text.pdf.parser
{
    public interface ITextExtractionStrategy
    {
    }

    public class SimpleTextExtractionStrategy : ITextExtractionStrategy
    {
    }

    public static class PdfTextExtractor
    {
        /// <summary>
        /// pageNumber counts from 1, as in iTextSharp.
        /// </summary>
        public static string GetTextFromPage(PdfReader reader, int pageNumber, ITextExtractionStrategy strategy)
        {
            var text = new StringBuilder();
            double? lastBaseline = null;

            foreach (var word in reader.Document.GetPage(pageNumber).GetWords())
            {
                double baseline = word.BoundingBox.Bottom;
                if (lastBaseline.HasValue)
                {
                    text.Append(Math.Abs(baseline - lastBaseline.Value) > word.BoundingBox.Height / 2 ? "\n" : " ");
                }
                text.Append(word.Text);
                lastBaseline = baseline;
            }

            return text.ToString();
        }
    }
}

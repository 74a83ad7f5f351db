/*
 * Turns documents into plain text, either from files on disk, chosen by extension, or from
 * downloaded byte arrays. GetTextFromFile sends the lower-cased extension to a reader for .txt,
 * .doc, .docx, .rtf, .html or .pdf, then folds every run of whitespace into one space. Any other
 * extension yields an empty string. Legacy .doc content is read through Word automation, which
 * starts a Word instance on each call and quits it in finally. PDF is read page by page with
 * iTextSharp, .docx with DocxToText, and RTF through a WinForms RichTextBox. The byte-array
 * variants serve WebUtils when a downloaded address points at such a file.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using Microsoft.Office.Interop.Word;
using Object = System.Object;

namespace Fenvinia.Utils
{
    /// <summary>
    /// Class that contains all necessary methods for file work
    /// </summary>
    public class FileUtils
    {
        /// <summary>
        /// Reports whether the file can be opened exclusively for reading and writing. Only
        /// IOException counts as locked. Other exceptions, such as a denied access, reach the
        /// caller.
        /// </summary>
        public static bool IsFileLocked(string fileName)
        {
            var file = new FileInfo(fileName);
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                // The probe stream is closed at once, so the check itself does not leave the file
                // locked.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Get text from file
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>File text</returns>
        public static string GetTextFromFile(string path)
        {
            string text = string.Empty;

            try
            {
                // The extension is lower-cased, so ".PDF" and ".pdf" take the same branch. ".htm"
                // matches no case, and the text stays empty.
                switch (Path.GetExtension(path).ToLower())
                {
                    case ".txt":
                        text = File.ReadAllText(path);
                        break;
                    case ".doc":
                        text = GetTextFromDoc(path);
                        break;
                    case ".docx":
                        text = GetTextFromDocx(path);
                        break;
                    case ".rtf":
                        text = GetTextFromRtf(path);
                        break;
                    case ".html":
                        text = GetTextFromHtml(path);
                        break;
                    case ".pdf":
                        text = GetTextFromPdf(path);
                        break;
                }

            }
            catch (Exception)
            {

                throw;
            }

            // Line breaks and tabs become spaces, then every whitespace run collapses, so
            // "a\r\n\tb" ends up as "a b".
            text = Regex.Replace(text, @"\t|\n|\r", " ");
            text = Regex.Replace(text, @"\s+", " ");
            return text;
        }

        private static string GetTextFromRtf(string path)
        {
            // The RichTextBox parses the RTF markup, its Text property gives the plain text, and
            // the using block disposes the control.
            using (RichTextBox rtBox = new RichTextBox())
            {
                string rtf = File.ReadAllText(path);
                rtBox.Rtf = rtf;
                return rtBox.Text;
            }
        }

        private static string GetTextFromDoc(string path)
        {
            // Each call starts its own Word instance, which the finally block below always quits,
            // even when opening the document throws.
            Microsoft.Office.Interop.Word.Application word = new Microsoft.Office.Interop.Word.Application();
            try
            {
                // Missing.Value fills the optional COM parameters of Documents.Open that are left
                // at their defaults, and readOnly opens the file without write access.
                Object missingType = System.Reflection.Missing.Value;
                Object readOnly = true;
                Object documentFormat = path;

                Document doc = word.Documents.Open(documentFormat, missingType, readOnly, missingType, missingType, missingType,
                                                   missingType, missingType, missingType, missingType, missingType, missingType,
                                                   missingType, missingType, missingType, missingType);
                StringBuilder textBuilder = new StringBuilder();
                // Word's Paragraphs collection is 1-based, hence i + 1. Each paragraph's text
                // already ends in a paragraph mark, and AppendLine adds another line break.
                // GetTextFromFile later folds both into spaces.
                for (int i = 0; i < doc.Paragraphs.Count; i++)
                {
                    textBuilder.AppendLine(doc.Paragraphs[i + 1].Range.Text.ToString());
                }

                ((_Document)doc).Close(System.Type.Missing, System.Type.Missing, System.Type.Missing);

                return textBuilder.ToString();
            }
            finally
            {
                ((_Application)word).Quit(System.Type.Missing, System.Type.Missing, System.Type.Missing);
            }
        }

        /// <summary>
        /// Writes the bytes to a temporary file, because Word opens documents from a path. The file
        /// is deleted in finally after Word has quit, so Word no longer holds it.
        /// </summary>
        public static string GetTextFromDocBytes(byte[] bytes)
        {
           
            var path = Path.GetTempFileName();
            var fs = File.OpenWrite(path);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
           
            Microsoft.Office.Interop.Word.Application word = new Microsoft.Office.Interop.Word.Application();
            try
            {
                Microsoft.Office.Interop.Word.Documents wordDocuments =
                    word.Documents;

                Microsoft.Office.Interop.Word.Document doc = wordDocuments.Open(path, System.Type.Missing, System.Type.Missing, 
                    System.Type.Missing, System.Type.Missing, System.Type.Missing, 
                    System.Type.Missing, System.Type.Missing, System.Type.Missing, 
                    System.Type.Missing, System.Type.Missing, System.Type.Missing, 
                    System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                StringBuilder textBuilder = new StringBuilder();
                for (int i = 0; i < doc.Paragraphs.Count; i++)
                {
                    textBuilder.AppendLine(doc.Paragraphs[i + 1].Range.Text.ToString());
                }

                ((_Document)doc).Close(System.Type.Missing, System.Type.Missing, System.Type.Missing);

                return textBuilder.ToString();
            }
            finally
            {
                ((_Application)word).Quit(System.Type.Missing, System.Type.Missing, System.Type.Missing);
                File.Delete(path);
            }
        }

        private static string GetTextFromHtml(string path)
        {
            // The markup is returned as it is, with tags included. Only the whitespace folding in
            // GetTextFromFile is applied to it.
            return File.ReadAllText(path);
        }

        private static string GetTextFromPdf(string fileName)
        {
            StringBuilder text = new StringBuilder();

            // A missing file gives an empty string instead of an exception.
            if (File.Exists(fileName))
            {
                PdfReader pdfReader = new PdfReader(fileName);
                try
                {
                    for (int page = 1; page <= pdfReader.NumberOfPages; page++)
                    {
                        ITextExtractionStrategy strategy = new SimpleTextExtractionStrategy();
                        string currentText = PdfTextExtractor.GetTextFromPage(pdfReader, page, strategy);

                        // The three-character pattern " \n " is replaced first so that its " \n"
                        // is not taken by the second replacement. For example, "x \n y" becomes
                        // "x\n\ny".
                        currentText = currentText.Replace(" \n ", "\n\n").Replace(" \n", "");
                        text.Append(currentText);
                    }
                }
                finally
                {
                    // The reader is closed in finally, so a page that fails to extract still
                    // releases the file.
                    pdfReader.Close();
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// Does the same page-by-page extraction as GetTextFromPdf, but on bytes already in memory.
        /// WebUtils uses it for downloaded PDF addresses.
        /// </summary>
        public static string GetTextFromPdfByteArray(byte[] bytes)
        {
            StringBuilder text = new StringBuilder();

            PdfReader pdfReader = new PdfReader(bytes);

            for (int page = 1; page <= pdfReader.NumberOfPages; page++)
            {
                ITextExtractionStrategy strategy = new SimpleTextExtractionStrategy();
                string currentText = PdfTextExtractor.GetTextFromPage(pdfReader, page, strategy);

                currentText = currentText.Replace(" \n ", "\n\n").Replace(" \n", "");
                text.Append(currentText);
            }
            pdfReader.Close();

            return text.ToString();
        }
        /// <summary>
        /// Gets text from Word 2007+ document.
        /// </summary>
        /// <param name="filePath">File path to docx file.</param>
        /// <returns>Text from docx file.</returns>
        public static string GetTextFromDocx(string filePath)
        {
            string text = "";
            try
            {
                // The converter reads the .docx from its path, and any failure reaches the caller.
                DocxToText converter = new DocxToText(filePath);
                text = converter.ExtractText();
            }
            catch (Exception e)
            {
                throw e;
            }


            return text;
        }

        public static string GetTextFromDocxUrlBytes(byte[] bytes)
        {
            string text = "";
            try
            {
                // The downloaded bytes are wrapped in a MemoryStream, so the document is converted
                // without a temporary file.
                DocxToText converter = new DocxToText(new MemoryStream(bytes));
                text = converter.ExtractText();
              
            }
            catch (Exception e)
            {
                throw e;
            }


            return text;
        }

    }

   

}

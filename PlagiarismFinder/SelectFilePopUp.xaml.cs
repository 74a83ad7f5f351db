/*
 * Offers three ways to pick the text to check, and each button sets only its own result property
 * before closing with true. FileName and FileNames come from the file dialog, Url from a validated
 * address, and ClipboardText from the clipboard. The caller reads whichever property is non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using Microsoft.Win32;

namespace PlagiarismFinder
{
    /// <summary>
    /// Picks the text to check: a file (several when isMultiFile) of the types FileUtils reads, a
    /// web address, or the clipboard's text.
    /// </summary>
    public partial class SelectFilePopUp : MetroWindow
    {
        private readonly bool isMultiFile;

        /// <summary>
        /// Properties of sources that were not chosen stay null.
        /// </summary>
        public string FileName { get; private set; }
        public List<string> FileNames { get; private set; }
        public string Url { get; private set; }
        public string ClipboardText { get; private set; }

        public SelectFilePopUp(bool isMultiFile)
        {
            InitializeComponent();
            this.isMultiFile = isMultiFile;
        }

        private void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            // With Multiselect off, FileNames holds just the one chosen file.
            var dlg = new OpenFileDialog
            {
                Multiselect = isMultiFile,
                Filter = "Documents (*.txt, *.doc, *.docx, *.rtf, *.html, *.pdf)|*.txt;*.doc;*.docx;*.rtf;*.html;*.pdf"
            };
            // ShowDialog returns bool?, so a cancelled or closed dialog is neither true nor an
            // error.
            if (dlg.ShowDialog(this) == true)
            {
                FileName = dlg.FileName;
                FileNames = dlg.FileNames.ToList();
                DialogResult = true;
            }
        }

        private void btnOpenUrl_Click(object sender, RoutedEventArgs e)
        {
            Uri uri;
            if (Uri.TryCreate(tbUrl.Text.Trim(), UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Url = uri.AbsoluteUri;
                DialogResult = true;
            }
            else
            {
                MessageBox.Show(this, "Please enter a web address such as http://example.com/page.html", Title);
            }
        }

        private void btnPasteClipboard_Click(object sender, RoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
            {
                ClipboardText = Clipboard.GetText();
                DialogResult = true;
            }
            else
            {
                // An empty clipboard leaves the window open for another choice.
                MessageBox.Show(this, "The clipboard holds no text.", Title);
            }
        }
    }
}

/*
 * Shows the given hosts one per line, or an empty box for a null list; OK replaces urls with the
 * edited lines and closes with a true result, while any other close keeps the list passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;

namespace PlagiarismFinder
{
    /// <summary>
    /// Edits the hosts the online search skips, one a line.
    /// </summary>
    public partial class SetRestrictedUrlPopup : MetroWindow
    {
        public List<string> urls { get; private set; }

        public SetRestrictedUrlPopup(List<string> urls)
        {
            InitializeComponent();
            this.urls = urls;
            tbUrls.Text = urls == null ? string.Empty : string.Join(Environment.NewLine, urls);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Empty and space-only lines are dropped, so "a.com \r\n\r\n  \r\nb.org" gives [a.com,
            // b.org].
            urls = tbUrls.Text
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(z => z.Trim())
                .Where(z => z.Length > 0)
                .ToList();
            DialogResult = true;
        }
    }
}

using System.Collections.Generic;
using MahApps.Metro.Controls;

namespace PlagiarismFinder
{
    /// <summary>
    /// Lists the document's most frequent words with their counts.
    /// </summary>
    public partial class KeyWordsWindow : MetroWindow
    {
        public KeyWordsWindow(List<KeyValuePair<string, int>> keyWords)
        {
            InitializeComponent();
            lvKeyWords.ItemsSource = keyWords;
        }
    }
}

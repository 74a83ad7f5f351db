/*
 * Holds one text to check with its shingles and scan result, and tells listeners about two state
 * changes: DocumentChecked when a check sets IsChecked to true, and PropertyChanged when
 * IsSelected is set. WordsCount and KeyWords are recomputed from Content through GetWords on every
 * read, so they always follow the current Content and cost a full pass over it each time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Fenvinia.Enums;
using Fenvinia.Interfaces;
using Fenvinia.Utils;

namespace Fenvinia.Entities
{
    /// <summary>
    /// A document opened from a file, a web page or the clipboard. DocumentChecked is raised, with
    /// the document as sender, when a check sets IsChecked to true.
    /// </summary>
    public class Document : IDocument, INotifyPropertyChanged
    {
        /// <summary>
        /// The most pairs KeyWords returns; a text with fewer distinct words gives fewer pairs.
        /// </summary>
        private const int KeyWordsCount = 20;

        private bool isChecked;
        private bool isSelected;

        public event EventHandler DocumentChecked;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Result and Shingles start non-null, so callers can add shingles and read progress before
        /// any check has run.
        /// </summary>
        public Document()
        {
            Result = new ScanResult();
            Shingles = new List<Shingle>();
        }

        public Document(string name, string path, string content, DocumentType type) : this()
        {
            Name = name;
            Path = path;
            Content = content;
            Type = type;
        }

        /// <summary>
        /// The name doubles as the path, for text that has no location of its own.
        /// </summary>
        public Document(string name, string content, DocumentType type) : this(name, name, content, type)
        {
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public string Content { get; set; }
        public DocumentType Type { get; set; }
        public List<Shingle> Shingles { get; set; }
        public ScanResult Result { get; set; }
        public bool IsMarked { get; set; }
        public string HtmlContent { get; set; }

        public bool IsChecked
        {
            get { return isChecked; }
            // The event fires on every set to true, even if the document was already checked;
            // setting false raises nothing.
            set
            {
                isChecked = value;
                if (value && DocumentChecked != null)
                {
                    DocumentChecked(this, EventArgs.Empty);
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            // PropertyChanged fires on every set, even when the value is unchanged.
            set
            {
                isSelected = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        /// <summary>
        /// Counts only tokens with a letter or digit, so for "a, b - c" the tokens "a,", "b", "-"
        /// and "c" give 3, because "-" is dropped.
        /// </summary>
        public int WordsCount
        {
            get { return GetWords().Length; }
        }

        /// <summary>
        /// The most frequent words of the content, lower-cased, with their counts, most frequent
        /// first.
        /// </summary>
        public List<KeyValuePair<string, int>> KeyWords
        {
            // Ties in count are ordered by the word, so with "b b a a c" the result is (a,2),
            // (b,2), (c,1).
            get
            {
                return GetWords()
                    .Select(w => StringUtils.ReplaceAllNonAlphabeticalChars(w).ToLower())
                    .GroupBy(w => w)
                    .Select(g => new KeyValuePair<string, int>(g.Key, g.Count()))
                    .OrderByDescending(p => p.Value)
                    .ThenBy(p => p.Key)
                    .Take(KeyWordsCount)
                    .ToList();
            }
        }

        /// <summary>
        /// The whitespace-separated tokens that hold a letter or a digit.
        /// </summary>
        private string[] GetWords()
        {
            // A null separator array makes Split break on any whitespace, and null Content is read
            // as empty, which gives no words.
            return (Content ?? string.Empty)
                .Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Where(w => w.Any(Char.IsLetterOrDigit))
                .ToArray();
        }
    }
}

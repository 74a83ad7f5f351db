/*
 * Text helpers behind the shingle comparison and the extraction of web pages.
 * GetFragmentsFromString normalizes line breaks through PrepareText, splits on single spaces and
 * builds one Shingle for each window of consecutive words. Each shingle carries the original text,
 * a normalized FormattedText from ReplaceAllNonAlphabeticalChars, a hash and, for source text,
 * character offsets. GetPlainText turns HTML into plain text with HtmlAgilityPack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Fenvinia.Entities;

namespace Fenvinia.Utils
{
    public static class StringUtils
    {
        public static Object lockobj = new object();
        #region Public Methods
        /// <summary>
        /// Replace line breaks with spaces
        /// </summary>
        /// <param name="text">Text to prepare</param>

        /// <returns>Prepared text</returns>
        public static string PrepareText(string text)
        {
            // Environment.NewLine is replaced first, then any remaining "\r\n", "\r" or "\n". Each
            // break becomes one space, so "\r\n" shrinks from two characters to one.
            text = text.Replace(Environment.NewLine, " ");

            const string RegexLineBreak = @"\r\n?|\n";
            text = Regex.Replace(text, RegexLineBreak, " ");

            return text;
        }

        public static List<Shingle> GetFragmentsFromString(string text, int length, bool isSource = false)
        {
            text = PrepareText(text);

            // The split is on single spaces, so "a  b" gives the words "a", "" and "b". The empty
            // entry counts as a word inside a window.
            var words = text.Split(' ');
            List<Shingle> shingles = new List<Shingle>();
            for (int i = 0; i < words.Length; i++)
            {
                try
                {
                    // A window of up to length words starts at word i. With 5 words and a length
                    // of 3, the windows start at i = 0, 1 and 2. The shorter tails at 3 and 4 fail
                    // the check below and are skipped. A length of zero or less yields no shingles
                    // at all.
                    var shingleText = string.Join(" ", words.Skip(i).Take(length));
                    if (string.IsNullOrWhiteSpace(shingleText) || shingleText.Split(' ').Length < length)
                    {
                        continue;
                    }

                    var shingle = new Shingle();
                    if (isSource)
                    {
                        // The start is the character offset of word i in the prepared text: the
                        // length of the words before it, joined by spaces, plus one separator. For
                        // the words "the", "cat", "sat" at i = 2, "the cat" has length 7, so the
                        // start is 8 and the end is 8 + 3 = 11.
                        int startPosition = i == 0 ? 0 : string.Join(" ", words.Take(i)).Length + 1;
                        int endPosition = shingleText.Length;
                        shingle.PositionStart = startPosition;
                        shingle.PositionEnd = startPosition + endPosition;
                    }
                    shingle.OriginalText = shingleText;
                    // The hash is taken from the lower-cased text with its punctuation kept.
                    // FormattedText also drops punctuation and every space: "The Cat, sat" hashes
                    // "the cat, sat" and formats to "thecatsat".
                    var processedText = shingleText.ToLower().Trim();
                    shingle.FormattedText = ReplaceAllNonAlphabeticalChars(processedText).Replace(" ", string.Empty);
                    shingle.Hash = processedText.GetHashCode();
                    lock (lockobj)
                    {
                        shingles.Add(shingle);
                    }
                }
                catch (Exception)
                {
                }
            }

            return shingles;
        }

        

        public static string GetPlainText(string htmlString)
        {
            string plainTextString = string.Empty;
            try
            {
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(htmlString);

                // Script and style elements are removed before the walk, so their code is not
                // emitted as text. ToList is needed because removing nodes while enumerating
                // Descendants would change the sequence being read.
                doc.DocumentNode.Descendants()
                   .Where(n => n.Name == "script" || n.Name == "style")
                   .ToList()
                   .ForEach(n => n.Remove());

                var root = doc.DocumentNode;
                var sb = new StringBuilder();
                foreach (var node in root.DescendantNodesAndSelf())
                {
                    // Only leaf nodes contribute. Otherwise each ancestor's InnerText would repeat
                    // the same words again.
                    if (!node.HasChildNodes)
                    {
                        string text = node.InnerText;
                        if (!string.IsNullOrEmpty(text))
                        {
                            sb.AppendLine(text.Trim());
                        }
                    }
                }

                plainTextString = sb.ToString();
            }
            catch (Exception)
            {
                // Any parse failure yields an empty string instead of an exception.
                return string.Empty;
            }

            // Strips any tag-like text that was left in the leaf text.
            plainTextString = Regex.Replace(plainTextString, @"<[^>]*>", String.Empty, RegexOptions.IgnoreCase);
            plainTextString = plainTextString.Replace("\r\n\r\n", "\r\n");
            // Decoding comes after tag stripping, so an encoded "&lt;b&gt;" survives as literal
            // text instead of being removed as a tag.
            plainTextString = WebUtility.HtmlDecode(plainTextString);
            // The backreference collapses repeats of the same whitespace unit: "a   b" becomes "a
            // b" and "\n\n\n" becomes "\n". A mixed run such as " \n" is left as it is.
            plainTextString = Regex.Replace(plainTextString, @"( |\t|\r?\n)\1+", "$1");

            return plainTextString;
        }

        /// <summary>
        ///     Remove all non-alphabetical symbols
        /// </summary>
        /// <param name="str">String to process</param>
        /// <returns>Processed string</returns>
        public static string ReplaceAllNonAlphabeticalChars(string str)
        {
            // Keeps letters, digits, whitespace and hyphens, so "e-mail: x!" becomes "e-mail x".
            str = new string(Array.FindAll(str.ToCharArray(), (c => (Char.IsLetterOrDigit(c)
                                 || Char.IsWhiteSpace(c) || c == '-'))));

            const string RegexOneOrMoreSpaces = @"\s+";
            str = Regex.Replace(str, RegexOneOrMoreSpaces, " ");

            return str.Replace("\r", " ").Replace("\n", " ")
                      .Replace("\t", " ").Replace("  ", " ").Trim();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Cuts the string into pieces of chunkSize characters, with a shorter last piece:
        /// "abcdefg" with a size of 3 gives "abc", "def" and "g".
        /// </summary>
        private static IEnumerable<String> SplitString(string str, int chunkSize)
        {
            for (int i = 0; i < str.Length; i += chunkSize)
            {
                if (str.Length < (i + chunkSize))
                {
                    chunkSize = str.Length - i;
                }

                yield return str.Substring(i, chunkSize);
            }
        }
        #endregion
    }
}

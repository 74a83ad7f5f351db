/*
 * Checks word counting and key-word ranking on a short pasted text with mixed case and
 * punctuation.
 */
using System.Collections.Generic;
using Fenvinia.Entities;
using Fenvinia.Enums;
using Xunit;

namespace Fenvinia.Tests
{
    public class DocumentTests
    {
        [Fact]
        public void KeyWords_CountWordsWithoutCaseAndPunctuation_MostFrequentFirst()
        {
            var doc = new Document("notes", "Fox, fox - FOX! The dog; the cat. A dog", DocumentType.Text);

            Assert.Equal(9, doc.WordsCount);
            // The lone dash is not a word, leaving 9; ties are expected in alphabetical order, so
            // dog precedes the and a precedes cat.
            Assert.Equal(new[]
            {
                new KeyValuePair<string, int>("fox", 3),
                new KeyValuePair<string, int>("dog", 2),
                new KeyValuePair<string, int>("the", 2),
                new KeyValuePair<string, int>("a", 1),
                new KeyValuePair<string, int>("cat", 1)
            }, doc.KeyWords);
        }
    }
}

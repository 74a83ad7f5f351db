using System.Collections.Generic;
using Fenvinia.Properties;

namespace Fenvinia.Entities
{
    /// <summary>
    /// Reads the result links of Yandex's page for one fragment: each li.serp-item, linked by its h2 heading.
    /// </summary>
    static class YandexSearchProcessor
    {
        public static IEnumerable<string> GetTargetUrls(Shingle shingle, PlagiarismSearchCriteria criteria)
        {
            return SearchResultsParser.GetTargetUrls(Settings.Default.YandexUrl, shingle, criteria, "//li[contains(@class, 'serp-item')]", ".//h2//a");
        }
    }
}

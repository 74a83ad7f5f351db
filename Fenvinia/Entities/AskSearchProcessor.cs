using System.Collections.Generic;
using Fenvinia.Properties;

namespace Fenvinia.Entities
{
    /// <summary>
    /// Reads the result links of Ask's page for one fragment: each result is a div#lindm with its link a.url.txt_lg.
    /// </summary>
    static class AskSearchProcessor
    {
        public static IEnumerable<string> GetTargetUrls(Shingle shingle, PlagiarismSearchCriteria criteria)
        {
            return SearchResultsParser.GetTargetUrls(Settings.Default.AskUrl, shingle, criteria, "//div[@id='lindm']", ".//a[@class='url txt_lg']");
        }
    }
}

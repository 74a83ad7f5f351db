/*
 * Collects candidate web addresses for one shingle by querying every search processor the criteria
 * switch on, in the fixed order Yandex, Ask, Yahoo, Bing and then the Google API, and
 * concatenating what each returns. A processor that returns null adds nothing. Addresses found by
 * more than one engine appear once per engine, because nothing here removes duplicates.
 */
using System;
using System.Collections.Generic;
using Fenvinia.Entities;

namespace Fenvinia
{
    internal static class SearchHub
    {
        public static IEnumerable<String> GetTargetUrlsForShingle(Shingle shingle, PlagiarismSearchCriteria criteria)
        {
            // The result list starts empty, so when no engine is enabled, or every enabled one
            // returns null, the caller gets an empty sequence rather than null.
            List<string> targetUrls = new List<string>();

            if (criteria.IsUsingYandex)
            {
                IEnumerable<String> urls = YandexSearchProcessor.GetTargetUrls(shingle, criteria);

                // A null result is skipped, so one engine that finds nothing does not stop the
                // engines after it from contributing.
                if (urls != null)
                {
                    targetUrls.AddRange(urls);
                }
            }

            if (criteria.IsUsingAsk)
            {
                IEnumerable<String> urls = AskSearchProcessor.GetTargetUrls(shingle, criteria);

                if (urls != null)
                {
                    targetUrls.AddRange(urls);
                }
            }

            if (criteria.IsUsingYahoo)
            {
                IEnumerable<String> urls = YahooSearchProcessor.GetTargetUrls(shingle, criteria);

                if (urls != null)
                {
                    targetUrls.AddRange(urls);
                }
            }

            if (criteria.IsUsingBing)
            {
                IEnumerable<String> urls = BingSearchProcessor.GetTargetUrls(shingle, criteria);

                if (urls != null)
                {
                    targetUrls.AddRange(urls);
                }
            }

            if (criteria.IsUsingGoogle)
            {
                IEnumerable<String> urls = GoogleApiSearchProcessor.GetTargetUrls(shingle, criteria);

                if (urls != null)
                {
                    targetUrls.AddRange(urls);
                }
            }

            // The order of the addresses follows the engine order above, and within each engine
            // the order that processor returned them in.
            return targetUrls;
        }
    }
}

/*
 * Counts "other" matches only if DictionaryData.GetTargetOther returned true; otherwise every call
 * returns an empty result.
 */
using System.Collections.Generic;

namespace ACheckerClientScan.ScanCategories
{
    public class Other : SearchPersonalInfo
    {
        /// <summary>
        /// A static initializer, so it is read once and later changes to the setting are not seen.
        /// </summary>
        static bool IsTargetSearch = DictionaryData.GetTargetOther();

        public static Dictionary<int, int> SearchParam(string Text)
        {
            if (!IsTargetSearch)
            {
                return new Dictionary<int, int>();
            }
            return SearchRegexCount(SearchTarget["other"], Text, SearchNotTarget["other"]);
        }
    }
}

/*
 * Counts person-name matches by passing the person_name pattern and exclusion list to
 * SearchRegexCount.
 */
using System.Collections.Generic;

namespace ACheckerClientScan.ScanCategories
{
    public class PersonName : SearchPersonalInfo
    {
        public static Dictionary<int, int> SearchParam(string Text)
        {

            return SearchRegexCount(SearchTarget["person_name"],Text, SearchNotTarget["person_name"]);
        }
    }
}

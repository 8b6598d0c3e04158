/*
 * Counts postal-code matches. The default pattern is three digits, an AUtil.ConnectionChar, then
 * four digits, bounded by AUtil.NotConnectionChar or the start or end of the text.
 */
using System;
using System.Collections.Generic;

namespace ACheckerClientScan.ScanCategories
{
    public class PostalCode : SearchPersonalInfo
    {
        public static List<String> DefaultRegex = new List<string>()
        {
            "(" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{3}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)"
        };

        public static Dictionary<int, int> SearchParam(string Text)
        {
            return SearchRegexCount(SearchTarget["postal_code"], Text, SearchNotTarget["postal_code"]);
        }
    }
}

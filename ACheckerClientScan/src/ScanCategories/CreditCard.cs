/*
 * Defines the default card-number patterns and counts matches by passing the compiled credit_card
 * pattern and its exclusion list to SearchRegexCount. Each pattern is bounded by
 * AUtil.NotConnectionChar or the start or end of the text.
 */
using System;
using System.Collections.Generic;

namespace ACheckerClientScan.ScanCategories
{
    class CreditCard : SearchPersonalInfo
    {
        /// <summary>
        /// Most patterns come in pairs: one contiguous form and one with AUtil.ConnectionChar
        /// between digit groups. Prefix 4 gives 16 digits in all. 5 then 1–5 gives 16. 3 then 0
        /// with a low digit, or 6 or 8 with any digit, gives 14. 6 then 011 or 5 with two digits
        /// gives 16. The last pattern is contiguous only: 2131 or 1800 plus 11 digits, or 35 plus
        /// three and then 11 digits. The leading prefix may be written in ASCII, full-width or
        /// kanji digits.
        /// </summary>
        public static List<String> DefaultRegex = new List<string>()
        {
            "(" + AUtil.NotConnectionChar + "|^)(4|４|四)" + AUtil.RegexInteger + "{12}(?:" + AUtil.RegexInteger + "{3})(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.NotConnectionChar + "|^)(4|４|四)" + AUtil.RegexInteger + "{3}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.NotConnectionChar + "|^)(5|５|五)([1-5]|[１-５]|[一二三四五])" + AUtil.RegexInteger + "{14}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.NotConnectionChar + "|^)(5|５|五)([1-5]|[１-５]|[一二三四五])" + AUtil.RegexInteger + "{2}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.RegexInteger+ "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.NotConnectionChar + "|^)(3|３|三)(?:0([1-5]|[１-５]|[一二三四五])|([68]|[６８]|[六八])" + AUtil.RegexInteger + ")" + AUtil.RegexInteger + "{11}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.NotConnectionChar + "|^)(3|３|三)(?:0[0-5]|[68]" + AUtil.RegexInteger + ")" + AUtil.RegexInteger + AUtil.ConnectionChar + AUtil.RegexInteger + "{6}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.NotConnectionChar + "|^)(6|６|六)(?:(011|０１１|〇一一)|(5|５|五)" + AUtil.RegexInteger + "{2})" + AUtil.RegexInteger + "{12}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.NotConnectionChar + "|^)(6|６|六)(?:(011|０１１|〇一一)|(5|５|五)" + AUtil.RegexInteger + "{2})" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.NotConnectionChar + "|^)(?:(2131|２１３１|二一三一)|(1800|１８００|一八〇〇)|(35|３５|三五)" + AUtil.RegexInteger + "{3})" + AUtil.RegexInteger + "{11}(" + AUtil.NotConnectionChar + "|$)" 
        };

        /// <summary>
        /// Uses the compiled entry in SearchTarget, not DefaultRegex directly.
        /// </summary>
        public static Dictionary<int,int> SearchParam(string Text)
        {

            return SearchRegexCount(SearchTarget["credit_card"], Text, SearchNotTarget["credit_card"]);
        }
    }
}

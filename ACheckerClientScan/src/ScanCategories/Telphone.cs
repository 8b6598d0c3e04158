/*
 * Counts phone-number matches in text, using a character-run test to rule out text before the full
 * pattern set runs. SearchParam returns an empty result when TelphoneFilterRegex finds no
 * qualifying run. Otherwise it passes the compiled telphone pattern and exclusion list to
 * SearchRegexCount. Each pattern in DefaultRegex allows AUtil.TelHeadStr, AUtil.NotConnectionChar
 * or the text start before the number, and requires AUtil.NotConnectionChar or the text end after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ACheckerClientScan.ScanCategories
{
    public class Telphone : SearchPersonalInfo
    {
        /// <summary>
        /// Matches a run of ten or more characters from one class. The class holds dashes and
        /// long-vowel marks, dots, commas, asterisk, underscore, colons, semicolons, full-width and
        /// other whitespace, ASCII, full-width and kanji digits, several kinds of brackets, and
        /// '|'. The '|' sits inside the brackets, so it is a literal character, not an alternation.
        /// Ten separators with no digits also pass, so this test can only rule text out.
        /// </summary>
        public static Regex TelphoneFilterRegex = new Regex("[‐\\-−ー―－─\\.．\\,，*_＿:;：；　\\s\\d０-９〇一二三四五六七八九\\[" +
                "|\\]|\\(|\\)|（|）|\\{|\\}]{10,}");
        /// <summary>
        /// Twenty-one patterns. First, groups split by AUtil.ConnectionChar in the shapes 2-4-4,
        /// 3-(3 or 4)-4, 4-2-4 and 5-1-4. Then the same shapes with the first group wrapped in
        /// AUtil.Brackets, and again with the middle group wrapped. Next, a bracketed first group
        /// followed directly by the rest: 2+8 or 9, 3+7 or 8, 4+6 or 7, 5+5 or 6. Then the four
        /// shapes with AUtil.Brackets as the separators. The last is 10 or 11 plain digits.
        /// </summary>
        public static List<String> DefaultRegex = new List<string>()
        {
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{2}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{3}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{3,4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{2}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{5}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{1}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.Brackets + AUtil.RegexInteger + "{2}" + AUtil.Brackets + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.Brackets + AUtil.RegexInteger + "{3,4}" + AUtil.Brackets + AUtil.ConnectionChar + AUtil.RegexInteger + "{3,4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.Brackets + AUtil.RegexInteger + "{4}" + AUtil.Brackets + AUtil.ConnectionChar + AUtil.RegexInteger + "{2}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.Brackets + AUtil.RegexInteger + "{5}" + AUtil.Brackets + AUtil.ConnectionChar + AUtil.RegexInteger + "{1}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{2}" + AUtil.ConnectionChar + AUtil.Brackets + AUtil.RegexInteger + "{4}" + AUtil.Brackets + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{3}" + AUtil.ConnectionChar + AUtil.Brackets + AUtil.RegexInteger + "{3,4}" + AUtil.Brackets + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.Brackets + AUtil.RegexInteger + "{2}" + AUtil.Brackets + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{5}" + AUtil.ConnectionChar + AUtil.Brackets + AUtil.RegexInteger + "{1}" + AUtil.Brackets + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.Brackets + AUtil.RegexInteger + "{2}" + AUtil.Brackets + AUtil.RegexInteger + "{8,9}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.Brackets + AUtil.RegexInteger + "{3}" + AUtil.Brackets + AUtil.RegexInteger + "{7,8}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.Brackets + AUtil.RegexInteger + "{4}" + AUtil.Brackets + AUtil.RegexInteger + "{6,7}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.Brackets + AUtil.RegexInteger + "{5}" + AUtil.Brackets + AUtil.RegexInteger + "{5,6}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{2}" + AUtil.Brackets + AUtil.RegexInteger + "{4}" + AUtil.Brackets + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{3}" + AUtil.Brackets + AUtil.RegexInteger + "{3,4}" + AUtil.Brackets + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{4}" + AUtil.Brackets + AUtil.RegexInteger + "{2}" + AUtil.Brackets + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{5}" + AUtil.Brackets + AUtil.RegexInteger + "{1}" + AUtil.Brackets + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.TelHeadStr + "|" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{10,11}(" + AUtil.NotConnectionChar + "|$)"
        };


        public static Dictionary<int, int> SearchParam(string Text)
        {
            // Text without such a run, for example any text shorter than ten characters, never
            // reaches the main pattern set.
            if (!TelphoneFilterRegex.IsMatch(Text))
            {
                return new Dictionary<int, int>();
            }
            return SearchRegexCount(SearchTarget["telphone"], Text, SearchNotTarget["telphone"]);
        }
    }
}

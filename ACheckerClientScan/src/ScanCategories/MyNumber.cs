/*
 * Finds twelve-digit numbers, either plain or split 4-4-4 by AUtil.ConnectionChar. A match is kept
 * only if its last digit equals a mod-11 check digit computed from the other eleven and its exact
 * text is not in the exclusion list. Each kept match is recorded by start index with its length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;

namespace ACheckerClientScan.ScanCategories
{
    public class MyNumber : SearchPersonalInfo
    {
        public static List<String> DefaultRegex = new List<string>()
        {
            "(" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{12}(" + AUtil.NotConnectionChar + "|$)",
            "(" + AUtil.NotConnectionChar + "|^)" + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}" + AUtil.ConnectionChar + AUtil.RegexInteger + "{4}(" + AUtil.NotConnectionChar + "|$)"
        };
        public static Dictionary<int, int> SearchParam(string Text)
        {
            return MyNumberSearchRegexCount(SearchTarget["my_number"], Text, SearchNotTarget["my_number"]);
        }
        public static Dictionary<int, int> MyNumberSearchRegexCount(Regex regex, string Text, List<string> NotTarget)
        {
            Dictionary<int, int> matched1 = new Dictionary<int, int>();

            foreach (Match m1 in regex.Matches(Text))
            {
                if(ValidateMyNumber(m1.Value) && NotTarget.IndexOf(m1.Value) == -1)
                {
                    matched1[m1.Index] = m1.Value.Length;
                }
                // Pauses after every candidate, accepted or not.
                AUtil.WaitForScan(Scan.scanSpeed);
            }

            return matched1;
        }

        private static bool ValidateMyNumber(string mynumber)
        {
            try
            {
                Regex regexSJIS = new Regex(@"[０-９：－　]+");
                var checknum = mynumber;
                // Full-width digits become ASCII here. Only ASCII digits are then kept, so the
                // match's boundary characters and separators drop out; a match with kanji numerals
                // keeps fewer than 12 digits and is invalid.
                checknum = regexSJIS.Replace(checknum, new MatchEvaluator(convertInt));
                checknum = new string(checknum.Where(c => c >= '0' && c <= '9').ToArray());
                // Reversed so the first element is the check digit and the rest run from the
                // eleventh digit back to the first.
                var arrayTmp = checknum.Select(e => e - '0').Reverse();
                Int32 check_code1 = arrayTmp.First();
                // After skipping the check digit, the weights by position are 2,3,4,5,6,7 and then
                // 2,3,4,5,6 (i+2 up to i=5, then i-4).
                Int32 CheckCode = arrayTmp.Skip(1).Select((e, i) => e * ( i > 5? i - 4 : i + 2)).Sum() % 11;
                // A remainder of 0 or 1 gives check digit 0; otherwise, for example, a remainder
                // of 4 gives 7.
                Int32 CheckCode2 = (CheckCode == 0 || CheckCode == 1) ? 0 : 11 - CheckCode;
                // Empty digit input makes First throw, which is caught below. Shorter non-empty
                // input reaches here and fails the length test.
                return checknum.Length == 12 && check_code1 == CheckCode2;
            }
            catch (Exception ex)
            {
                AUtil.Log(ex.ToString(), false);
            }
            return false;
        }

        /// <summary>
        /// Acts as the MatchEvaluator: StrConv with Narrow turns each full-width run into
        /// half-width characters.
        /// </summary>
        private static string convertInt(Match m)
        {
            return Strings.StrConv(m.Value, VbStrConv.Narrow, 0);
        }
    }
}

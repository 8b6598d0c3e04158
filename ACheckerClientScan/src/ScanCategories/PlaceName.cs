/*
 * Counts place-name matches but keeps one match per cluster. A match that starts within threshold
 * characters of the last recorded position is dropped, and kept matches are stored by start index
 * with their length.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ACheckerClientScan.ScanCategories
{
    public class PlaceName : SearchPersonalInfo
    {
        static int threshold = 5;

        public static Dictionary<int, int> SearchParam(string Text)
        {
            return PlaceNameSearchRegexCount(SearchTarget["place_name"], Text, SearchNotTarget["place_name"]);
        }

        public static Dictionary<int, int> PlaceNameSearchRegexCount(Regex regex, string Text, List<string> NotTarget)
        {
            Dictionary<int, int> matched1 = new Dictionary<int, int>();
            MatchCollection match_list1 = regex.Matches(Text);

            int last_match_index = -1;
            foreach (Match m1 in match_list1)
            {
                if (NotTarget.IndexOf(m1.Value) == -1)
                {
                    // For example, with matches at 0, 4 and 8: 4 is within 5 of 0 and is skipped
                    // without moving the mark, so 8 is kept. Excluded matches still move the mark.
                    if (last_match_index != -1 && m1.Index - last_match_index <= threshold)
                    {
                        continue;
                    }
                    matched1[m1.Index] = m1.Value.Length;
                }
                last_match_index = m1.Index;
            }

            return matched1;
        }
    }
}

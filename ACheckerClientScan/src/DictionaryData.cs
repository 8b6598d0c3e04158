/*
 * Turns rows of the dictionary_data table into search rules per category. Words marked 1 are
 * joined with the bundled name lists and each category's default patterns into one alternation
 * regex, and words marked 0 are grouped into exclusion lists. The table is read once, when the
 * class is first used, so rows changed later are not seen. A row whose category is not in
 * categories throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using A_Checker_Client_Scan.Lib;

namespace ACheckerClientScan
{
    public class DictionaryData
    {

        #region Public Fields
        public static string[] columns = { "id", "category", "search_type", "search_word", "is_search_target" };
        public static string[] categories = { "place_name", "credit_card", "mail_address", "my_number", "other", "postal_code", "person_name", "telphone" };

        /// <summary>
        /// Select returns every column value as a string, which is why fields are cast to string
        /// and is_search_target is compared with "0" or "1".
        /// </summary>
        public static List<Dictionary<string, object>> DictionaryDatas = ORMapper.Select("dictionary_data", columns.ToList());
        #endregion

        #region Public Methods
        /// <summary>
        /// Every listed category gets a list, possibly empty, so callers can index any of them.
        /// </summary>
        public static Dictionary<string, List<string>> GetSearchNotTarget()
        {
            Dictionary<string, List<string>> Results = new Dictionary<string, List<string>>();
            foreach (string category in categories)
            {
                Results[category] = new List<string>();
            }
            foreach (Dictionary<string, object> val in DictionaryDatas)
            {
                if (val["is_search_target"].ToString() == "0" && (string)val["search_word"] != null && (string)val["search_word"] != "")
                {
                    Results[(string)val["category"]].Add((string)val["search_word"]);
                }
            }
            return Results;
        }
        public static Dictionary<string, Regex> GetSearchTarget()
        {
            Dictionary<string, Regex> Results = new Dictionary<string, Regex>();
            Dictionary<string, List<string>> workList = new Dictionary<string, List<string>>();
            foreach (string category in categories)
            {
                workList[category] = new List<string>();
            }

            // Every field of the CSV files becomes a separate alternative.
            workList["place_name"].AddRange(AUtil.ReadCsvOrTsv(AUtil.GetPlaceCsvPath()));
            workList["person_name"].AddRange(AUtil.ReadCsvOrTsv(AUtil.GetPersonCsvPath()));
            workList["credit_card"].AddRange(ScanCategories.CreditCard.DefaultRegex);
            workList["mail_address"].AddRange(ScanCategories.MailAddress.DefaultRegex);
            workList["my_number"].AddRange(ScanCategories.MyNumber.DefaultRegex);
            workList["postal_code"].AddRange(ScanCategories.PostalCode.DefaultRegex);
            workList["telphone"].AddRange(ScanCategories.Telphone.DefaultRegex);

            foreach (Dictionary<string, object> dic in DictionaryDatas)
            {
                if (dic["is_search_target"].ToString() == "1" && (string)dic["search_word"] != null && (string)dic["search_word"] != "")
                {
                    workList[(string)dic["category"]].Add((string)dic["search_word"]);
                }
            }
            foreach (string category in categories)
            {
                // Empty alternatives are removed because a branch such as "a||b" matches the empty
                // string at every position. For example, the words "foo" and "bar" give the
                // pattern "foo|bar".
                workList[category].RemoveAll(s => s == "");
                Results[category] = SearchPersonalInfo.GetRegex(String.Join("|",workList[category]));
            }
            return Results;
        }
        /// <summary>
        /// True as soon as one row of category "other" is marked as a search target.
        /// </summary>
        public static bool GetTargetOther()
        {
            foreach ( Dictionary<string, object> dic in DictionaryDatas)
            {
                if(dic["category"].ToString() == "other" && dic["is_search_target"].ToString() == "1"){
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}

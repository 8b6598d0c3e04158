/*
 * Counts e-mail address matches by passing the mail_address pattern and exclusion list to
 * SearchRegexCount.
 */
using System;
using System.Collections.Generic;

namespace ACheckerClientScan.ScanCategories
{
    public class MailAddress : SearchPersonalInfo
    {
        public static List<String> DefaultRegex = new List<string>()
        {
           "[a-zA-Z0-9.!#$%&'*+/=?^_`{|}~-]+@[a-zA-Z0-9-]+(?:\\.[a-zA-Z0-9-]+)"
        };
        public static Dictionary<int, int> SearchParam(string Text)
        {

            return SearchRegexCount(SearchTarget["mail_address"], Text, SearchNotTarget["mail_address"]);
        }
    }
}

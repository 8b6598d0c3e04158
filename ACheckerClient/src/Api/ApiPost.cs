using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace ACheckerClient.Api
{
    /// <summary>
    /// マネージャーの API (http://{ManagerIp}:3031/apis/{name}) に JSON を送信し、
    /// "status"、"message"、"data" を返します。
    /// </summary>
    public class ApiPost
    {
        /// <summary>
        /// The "data" entry becomes a string dictionary. It becomes null when the reply has no JSON
        /// object under "data", which includes every failed call.
        /// </summary>
        public static Dictionary<string, object> GetClientData(string json)
        {
            Dictionary<string, object> result = Post(json, "client_sync");
            result["data"] = ToStringDictionary(result["data"]);
            return result;
        }

        public static Dictionary<string, object> GetDictionaryData(string json, string name)
        {
            Dictionary<string, object> result = Post(json, name);
            // Only an enumerable "data" is converted. Each element must be a JSON object. Any
            // other element throws InvalidCastException out of this method, because the cast runs
            // outside Post's try.
            IEnumerable records = result["data"] as IEnumerable;
            if (records != null)
            {
                List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
                foreach (object record in records)
                {
                    data.Add((Dictionary<string, object>)record);
                }
                result["data"] = data;
            }
            return result;
        }

        public static Dictionary<string, object> GetScanConfData(string json, string name)
        {
            return Post(json, name);
        }

        public static Dictionary<string, object> GetUpdateVersionData(string json, string name)
        {
            Dictionary<string, object> result = Post(json, name);
            result["data"] = ToStringDictionary(result["data"]);
            return result;
        }

        public static Dictionary<string, object> GetScanRegistrationData(string json)
        {
            return Post(json, "scan_registration");
        }

        public static Dictionary<string, object> GetScanRegistrationEndData(string json, string name)
        {
            return Post(json, name);
        }

        /// <summary>
        /// 送信に失敗した場合、status は "error" で、マネージャーが応答しない時の message は
        /// "NotRsponse"、それ以外は例外そのものです。
        /// </summary>
        private static Dictionary<string, object> Post(string json, string name)
        {
            // These defaults let callers index "status", "message" and "data" on every outcome.
            // Keys from the reply overwrite them, and any extra keys are kept.
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["status"] = "error";
            result["message"] = "";
            result["data"] = null;
            try
            {
                string url = "http://" + ACheckerClient.Properties.Settings.Default.ManagerIp + ":3031/apis/" + name;
                // ContentLength takes the byte count, so multi-byte characters in json are counted
                // correctly.
                byte[] postBytes = Encoding.UTF8.GetBytes(json);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postBytes.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(postBytes, 0, postBytes.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    Dictionary<string, object> body = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(reader.ReadToEnd());
                    foreach (KeyValuePair<string, object> item in body)
                    {
                        result[item.Key] = item.Value;
                    }
                }
            }
            catch (WebException e) when (e.Response == null)
            {
                result["message"] = "NotRsponse";
            }
            catch (Exception e)
            {
                // In this case message holds the Exception object, not text.
                result["message"] = e;
            }
            return result;
        }

        /// <summary>
        /// Returns null for null or non-object input. Null values become empty strings.
        /// </summary>
        private static Dictionary<string, string> ToStringDictionary(object data)
        {
            Dictionary<string, object> values = data as Dictionary<string, object>;
            if (values == null)
            {
                return null;
            }
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> item in values)
            {
                result[item.Key] = Convert.ToString(item.Value);
            }
            return result;
        }
    }
}

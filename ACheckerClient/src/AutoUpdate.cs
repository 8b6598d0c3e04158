/*
 * Updates the client itself. FileDownload posts the API key to the manager's download endpoint and
 * streams the installer to AUtil.GetNewMsiPath, deleting a partly written file when it fails.
 * AppUpdate acts only when that file exists: it runs it silently with msiexec and then ends the
 * client's processes. GetJsonClientVersion and GetVersion build and read the version exchange.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ACheckerClient
{
    public class AutoUpdate
    {
        public AutoUpdate()
        {
        }
        /// <summary>
        /// 現在のバージョンと api_key を含む
        /// Json 文字列を返します。
        /// </summary>
        public static string GetJsonClientVersion()
        {
            return "{"
                 + @"""version"":""" + AUtil.GetVersion() +@""",""api_key"":""" + AUtil.GetApiKey() + @"""}";
        }
        /// <summary>
        /// 受信したデータから新しいバージョンを返します。
        /// </summary>
        public static string GetVersion(object data)
        {
            // data must be a Dictionary<string, string> containing new_version: another type makes
            // the cast throw, and a missing key throws KeyNotFoundException. Null returns "".
            if (null != data)
            {
                // 変数に格納
                return ((Dictionary<string, string>)data)["new_version"];
            }
            return "";
        }

        /// <summary>
        /// ダウンロード済みのインストーラで自動アップデートを実行します。
        /// </summary>
        public static void AppUpdate()
        {
            if (File.Exists(AUtil.GetNewMsiPath()))
            {
                try
                {
                    AUtil.Log("msiexec.exe /norestart /quiet /i \"" + AUtil.GetNewMsiPath() + "\"");
                    // The path is quoted because the data folder can contain spaces. CmdStart
                    // waits for msiexec to exit before ProcessStop runs.
                    AUtil.CmdStart("msiexec.exe /norestart /quiet /i \"" + AUtil.GetNewMsiPath() + "\"");
                    // With no argument this ends every process named like the client, which
                    // includes the caller when it is the client.
                    AUtil.ProcessStop();
                }
                catch (Exception e)
                {
                    AUtil.Log(e.ToString());
                }
            }
        }

        /// <summary>
        /// A-Checker Manager から新しいバージョンのインストーラをダウンロードします。
        /// </summary>
        public static void FileDownload()
        {
            string msiPath = AUtil.GetNewMsiPath();
            FileStream fileStream = null;
            try
            {
                // The manager address comes from settings; the port and path are fixed, over plain
                // HTTP.
                string downloadUrl = "http://" + ACheckerClient.Properties.Settings.Default.ManagerIp + ":3031/apis/client_app_download";
                string postData = "{" + @"""api_key"": """ + AUtil.GetApiKey() + @"""}";
                byte[] postBytes = Encoding.ASCII.GetBytes(postData);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(downloadUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // Setting the string length is correct because Encoding.ASCII yields one byte per
                // character.
                request.ContentLength = postData.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(postBytes, 0, postBytes.Length);
                }

                // The old installer is deleted only after the request body is sent, so a failed
                // connection leaves an earlier download in place.
                if (File.Exists(msiPath))
                {
                    File.Delete(msiPath);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                {
                    // Once this field is set, the catch block knows a file has been started and
                    // must be deleted.
                    fileStream = new FileStream(msiPath, FileMode.Create, FileAccess.Write);
                    byte[] buffer = new byte[1024];
                    while (true)
                    {
                        int readSize = responseStream.Read(buffer, 0, buffer.Length);
                        if (readSize == 0)
                        {
                            break;
                        }
                        fileStream.Write(buffer, 0, readSize);
                    }
                    // 通知されたサイズより短く終わった受信は失敗とする
                    if (response.ContentLength >= 0 && fileStream.Length != response.ContentLength)
                    {
                        // ContentLength is -1 when the server sends no length, and then no size
                        // check is made. Throwing here sends control to the catch, which deletes
                        // the partial file.
                        throw new IOException("installer download ended early");
                    }
                    fileStream.Close();
                    responseStream.Close();
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
                // 途中まで書いたインストーラは AppUpdate で実行されないよう削除する
                if (fileStream != null)
                {
                    fileStream.Close();
                    // The handle is closed before Delete, because deleting fails while the stream
                    // is still open.
                    File.Delete(msiPath);
                }
            }
        }
    }
}

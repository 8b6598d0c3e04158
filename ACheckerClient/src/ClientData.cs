/*
 * Gathers identifying data for the manager. GetJsonClientData fills a ClientRequest from saved
 * settings, the OS version and the current scan state. It then serialises that object to JSON with
 * DataContractJsonSerializer, logging and returning "" on any failure.
 */
using System;
using System.Net.NetworkInformation;

using System.IO;
using System.Management;
using System.Runtime.Serialization.Json;

namespace ACheckerClient
{
    public class ClientData
    {
        public ClientData()
        {
        }
        /// <summary>
        /// MacAddressを返します。
        /// </summary>
        public static string GetMacAddress()
        {
            //ネットワークインタフェース
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Takes the first adapter in OS order that is up, without the loopback and tunnel
                // filter AUtil.MacAddressAll applies. If that adapter has no hardware address, the
                // result is "".
                if (ni.OperationalStatus == OperationalStatus.Up) //動作しているものだけ
                {
                    return ni.GetPhysicalAddress().ToString();
                }
            }
            return "";
        }
        /// <summary>
        /// JSONフォーマットのクライアント情報を返します。
        /// </summary>
        public static string GetJsonClientData()
        {
            try
            {
                System.OperatingSystem os = System.Environment.OSVersion;

                ACheckerClient.Api.ClientRequest clientRequest = new ACheckerClient.Api.ClientRequest();
                // client_id, created_at and mac_address are stored setting values, not read live
                // from the adapter.
                clientRequest.client_id = ACheckerClient.Properties.Settings.Default.ClientId;
                clientRequest.created_at = ACheckerClient.Properties.Settings.Default.CreatedAt;
                clientRequest.api_key = AUtil.GetApiKey();
                clientRequest.mac_address = ACheckerClient.Properties.Settings.Default.DefaultMacAddress;
                // Sends the account name of this process's user, not the machine name.
                clientRequest.pc_name = System.Environment.UserName;
                // Major and minor only, e.g. "6.1"; build and revision are dropped.
                clientRequest.os_id = os.Version.Major.ToString() + "." + os.Version.Minor.ToString();
                clientRequest.client_condition = GetClientCondition();

                DataContractJsonSerializer serializerToClient = new DataContractJsonSerializer(
                    clientRequest.GetType()
                    );

                using (MemoryStream ms = new MemoryStream())
                {
                    serializerToClient.WriteObject(ms, clientRequest);
                    // Rewound so the reader starts at the first byte the serializer wrote.
                    ms.Position = 0;

                    return new StreamReader(ms).ReadToEnd();
                }
            }
            catch (Exception e)
            {
                AUtil.Log(e.ToString());
            }
            return "";
        }

        /// <summary>
        /// クライアントのスキャン状態を取得
        /// </summary>
        private static string GetClientCondition()
        {
            // "1" when idle, or "2" when Scan.IsNowScan returns true.
            string client_condition = "1";

            if (Scan.IsNowScan())
            {
                client_condition = "2";
            }

            return client_condition;
        }
    }
}

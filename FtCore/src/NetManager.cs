/*
 * Keeps the device's registration and licence state current from a background thread that runs
 * about once a second. Each pass it reads a disk serial as the device id and checks internet
 * access. It then obtains, in turn, an account stored as REGISTER_INFO and a key stored as
 * REGISTER_KEY from a remote service, using form-encoded POSTs. IsKey becomes true only when the
 * stored key, decoded with the embedded public key, names this machine's id, and the tank manager
 * does no work until then. On every tenth pass with network access it also reports the device
 * online.
 */
using FtData;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace FtCore
{
    public class NetManager
    {
        private const string PUBLIC_KEY = "-----BEGIN PUBLIC KEY-----\r\nMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQC6lV2fQb3d5bbElz89KTITEBhy\r\nvTGc8UabdA6/FsJwXDiQqZWJATG/9HGMEu7bdxDjuWct9XCTx5Up/HeDvJSwocUf\r\naHbahuFS4FiJkBCTBU9XQ1eaTI/rt6Y7kirsf1hdPkwhBJ+0aZ6E2GGAg66cTr2M\r\n0gBqzWjEwNWe1ADRJQIDAQAB\r\n-----END PUBLIC KEY-----";
        private static Thread mThread;
        private static bool mIsRun;
        /// <summary>
        /// Pass counter. Online is sent when it is divisible by 10: on the first pass, then on
        /// every tenth pass, about every 10 s.
        /// </summary>
        private static int mKick;

        public class ResInfo<T>
        {
            public int code { get; set; }

            public T data { get; set; }
        }

        public class AccountInfo
        {
            [JsonProperty("username")]
            public string Username { get; set; }

            [JsonProperty("password")]
            public string Password { get; set; }
        }

        public class KeyInfo
        {
            [JsonProperty("uuid")]
            public string Uuid { get; set; }
        }

        public static bool Accessible { get; set; }

        public static string Uuid { get; set; }

        public static string Account { get; set; }

        public static string Pwd { get; set; }

        public static bool IsRegister { get; set; }

        public static bool IsKey { get; set; }

        private static void task()
        {
            while (mIsRun)
            {
                try
                {
                    Uuid = Utils.GetHddSerial();
                    try
                    {
                        // hasInternet blocks the thread on an HTTP GET, and any failure or
                        // exception counts as no access.
                        Accessible = hasInternet();
                    }
                    catch (Exception)
                    {
                        Accessible = false;
                    }
                    if (!IsRegister)
                    {
                        // A stored account takes priority, and the service is asked only when none
                        // is stored. A fetched account is written to configuration and picked up
                        // on the next pass.
                        string one = ConfigData.GetOne("REGISTER_INFO");
                        if (string.IsNullOrEmpty(one))
                        {
                            if (Accessible)
                                GetAccount(Uuid);
                        }
                        else
                        {
                            AccountInfo accountInfo = JsonConvert.DeserializeObject<AccountInfo>(one);
                            Account = accountInfo.Username;
                            Pwd = accountInfo.Password;
                            IsRegister = true;
                        }
                    }
                    if (IsRegister && !IsKey)
                    {
                        // A key that does not match leaves IsKey false and stays stored, so it is
                        // checked again on every pass and not fetched again.
                        string one = ConfigData.GetOne("REGISTER_KEY");
                        if (string.IsNullOrEmpty(one))
                        {
                            if (Accessible)
                                GetKey(Account, Pwd);
                        }
                        else if (JsonConvert.DeserializeObject<KeyInfo>(Encoding.UTF8.GetString(Utils.decryptByPublicKey(one, PUBLIC_KEY))).Uuid == Uuid)
                            IsKey = true;
                    }
                    // This also runs before registration. string.Format then writes the null
                    // credentials as empty fields.
                    if (Accessible && mKick % 10 == 0)
                        Online(Account, Pwd);
                    ++mKick;
                }
                catch (Exception) { }
                Thread.Sleep(1000);
            }
        }

        public static bool hasInternet()
        {
            using (HttpClient httpClient = new HttpClient())
                return httpClient.GetAsync("https://www.baidu.com").Result.IsSuccessStatusCode;
        }

        public static void Start()
        {
            if (mIsRun)
                return;
            mIsRun = true;
            mThread = new Thread(new ThreadStart(task));
            mThread.Start();
        }

        public static void Stop()
        {
            // There is no IsRun here. The thread exits after its current pass and sleep, and
            // CoreManager.Stop does not wait for it.
            mIsRun = false;
        }

        public static void GetAccount(string uuid)
        {
            WebClient webClient = new WebClient();
            webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            webClient.Encoding = Encoding.UTF8;
            string address = "https://open.devicehub.example/api/open/device/account";
            try
            {
                // A response code of 0 means success, and non-empty data is stored as it is.
                // Network and parse errors are swallowed, so the next pass tries again.
                ResInfo<string> resInfo = JsonConvert.DeserializeObject<ResInfo<string>>(webClient.UploadString(address, string.Format("type=11&sid={0}", uuid)));
                if (resInfo.code != 0)
                    return;
                if (!string.IsNullOrEmpty(resInfo.data))
                    ConfigData.UpdateValue("REGISTER_INFO", resInfo.data);
            }
            catch (Exception) { }
        }

        public static void GetKey(string username, string password)
        {
            WebClient webClient = new WebClient();
            webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            webClient.Encoding = Encoding.UTF8;
            string address = "https://open.devicehub.example/api/open/device/key";
            try
            {
                // Follows the same rules as GetAccount, but the stored value is the encoded key
                // that the worker checks against the device id.
                ResInfo<string> resInfo = JsonConvert.DeserializeObject<ResInfo<string>>(webClient.UploadString(address, string.Format("username={0}&password={1}", username, password)));
                if (resInfo.code != 0)
                    return;
                if (!string.IsNullOrEmpty(resInfo.data))
                    ConfigData.UpdateValue("REGISTER_KEY", resInfo.data);
            }
            catch (Exception) { }
        }

        public static void Online(string username, string password)
        {
            WebClient webClient = new WebClient();
            webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            webClient.Encoding = Encoding.UTF8;
            string address = "https://open.devicehub.example/api/open/device/online";
            try
            {
                // The response is ignored, and errors are swallowed.
                webClient.UploadString(address, string.Format("username={0}&password={1}", username, password));
            }
            catch (Exception) { }
        }

        public static void ClearRegister()
        {
            // With both cleared, the thread asks for a new account and key on later passes once
            // the network is reachable. Tank work halts as soon as IsKey turns false.
            ConfigData.UpdateValue("REGISTER_KEY", "");
            ConfigData.UpdateValue("REGISTER_INFO", "");
            IsRegister = false;
            IsKey = false;
        }
    }
}

/*
 * Wraps HttpWebRequest for blocking POST, GET and download calls, plus a usage recorder and a file
 * logger. Every request starts in CreateRequest, which applies process-wide TLS and certificate
 * settings and fixed timeouts. The public methods then set the method, body and headers, and read
 * the whole response as text or bytes. AddRecord builds a query from culture, screen size, app
 * info and client config, and stores each reply in the static recordId, which the next record
 * sends back. LogUtil records swallowed errors and certificate warnings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
namespace PritaVio.Config.Utils
{
    public class HttpUtil
    {
        /// <summary>
        /// Process-wide fallback identifier for AddRecord, created on first need and then reused;
        /// AddRecord's uuid parameter shadows it, hence the HttpUtil.uuid qualification there.
        /// </summary>
        static string uuid;

        /// <summary>
        /// Sets 30-second connect and read/write timeouts and a fixed user agent; for https it also
        /// forces HTTP/1.1 and closes the connection after each request.
        /// </summary>
        static HttpWebRequest CreateRequest(string url)
        {
            bool isHttps = url.StartsWith("https", System.StringComparison.OrdinalIgnoreCase);

            ConfigureSecurityProtocol();

            if (isHttps)
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.CheckCertificateRevocationList = false;
                ServicePointManager.DefaultConnectionLimit = 100;
                // ServicePointManager settings are global, so this certificate callback and the
                // connection limit of 100 also govern every other HttpWebRequest in the process.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                var request = WebRequest.Create(url) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version11;
                request.KeepAlive = false;
                request.Timeout = 30000;
                request.ReadWriteTimeout = 30000;
                request.UserAgent = "PritaVio-Installer/1.0";
                return request;
            }
            else
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Timeout = 30000;
                request.ReadWriteTimeout = 30000;
                request.UserAgent = "PritaVio-Installer/1.0";
                return request;
            }
        }

        /// <summary>
        /// Tries narrower TLS sets in turn: if assigning TLS 1.1 to 1.3 throws, it tries 1.1 and
        /// 1.2, then 1.2 alone; if all three throw, no error escapes.
        /// </summary>
        private static void ConfigureSecurityProtocol()
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            }
            catch
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                catch
                {
                    try
                    {
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Accepts a certificate only when no SSL policy errors were reported; otherwise it logs
        /// the error flags and the handshake fails, so the request throws a WebException.
        /// </summary>
        private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }
            LogUtil.Log($"SSL证书验证警告: {errors}");

            return false;
        }

        /// <summary>
        /// Reply text of the last AddRecord call, sent as the first query value of the next call;
        /// it starts as "0" and is shared by all threads.
        /// </summary>
        static string recordId = "0";
        public static string PostJson(string url, object json, System.Collections.Generic.Dictionary<string, string> headers = null)
        {
            return Post(url, JsonConvert.SerializeObject(json), "application/json; charset=utf-8", headers);
        }

        public static string PostForm(string url, string data, System.Collections.Generic.Dictionary<string, string> headers = null)
        {
            return Post(url, data, "application/x-www-form-urlencoded", headers);
        }

        /// <summary>
        /// Blocking POST that writes the whole body, then reads the full response as text;
        /// non-success statuses and network errors reach the caller as WebException.
        /// </summary>
        public static string Post(string url, string postData, string contentType, System.Collections.Generic.Dictionary<string, string> headers = null)
        {
            var req = CreateRequest(url);
            // ContentLength counts UTF-8 bytes, not characters: "é" is one char but two bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(postData);

            req.Method = "POST";
            req.ContentType = contentType;
            req.ContentLength = bytes.Length;

            // Headers.Add throws for headers that HttpWebRequest reserves to properties, such as
            // Content-Type.
            if (headers != null && headers.Count > 0)
            {
                foreach (var i in headers.Keys)
                {
                    req.Headers.Add(i, headers[i]);
                }
            }

            using (var stream = req.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            using (var res = req.GetResponse() as HttpWebResponse)
            using (var reader = new StreamReader(res.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Same flow as Post, but the bytes go out unchanged as application/octet-stream.
        /// </summary>
        public static string PostBytes(string url, byte[] postData, System.Collections.Generic.Dictionary<string, string> headers = null)
        {
            var req = CreateRequest(url);

            req.Method = "POST";
            req.ContentType = "application/octet-stream";
            req.ContentLength = postData.Length;

            if (headers != null && headers.Count > 0)
            {
                foreach (var i in headers.Keys)
                {
                    req.Headers.Add(i, headers[i]);
                }
            }

            using (var stream = req.GetRequestStream())
            {
                stream.Write(postData, 0, postData.Length);
            }

            using (var res = req.GetResponse() as HttpWebResponse)
            using (var reader = new StreamReader(res.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        public static string Get(string url)
        {
            var req = CreateRequest(url);
            req.Method = "GET";
            using (var res = req.GetResponse() as HttpWebResponse)
            using (var reader = new StreamReader(res.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Streams the body into savepath in chunks of up to 1 KB; FileMode.Append keeps any
        /// existing content, so an existing file grows instead of being replaced.
        /// </summary>
        public static void Download(string savepath, string url, System.Action<long> sizeChange = null)
        {
            var req = CreateRequest(url);

            var res = req.GetResponse() as HttpWebResponse;
            using (var st = res.GetResponseStream())
            {
                using (var fs = new FileStream(savepath, FileMode.Append, FileAccess.Write))
                {
                    var bytes = new byte[1024];
                    int ret = st.Read(bytes, 0, bytes.Length);
                    while (ret > 0)
                    {
                        fs.Write(bytes, 0, ret);
                        ret = st.Read(bytes, 0, bytes.Length);

                        // Gets the file's total length, earlier content included, after each write
                        // and the next read; if every read fills the buffer, a 2,500-byte body
                        // into a new file reports 1024, 2048 and 2500. Callback exceptions are
                        // discarded.
                        try
                        {
                            if (sizeChange != null)
                            {
                                sizeChange(fs.Length);
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the whole body in memory and returns it; an empty body gives an empty array.
        /// </summary>
        public static byte[] Download(string url)
        {
            var req = CreateRequest(url);

            var res = req.GetResponse() as HttpWebResponse;
            using (var st = res.GetResponseStream())
            {
                using (var ms = new MemoryStream())
                {
                    var bytes = new byte[1024];
                    int ret = st.Read(bytes, 0, bytes.Length);
                    while (ret > 0)
                    {
                        ms.Write(bytes, 0, ret);
                        ret = st.Read(bytes, 0, bytes.Length);
                    }

                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Sends a usage record as GET query parameters and never throws, since every failure is
        /// only logged. A missing member falls back to the config file, then to the uuid argument,
        /// and after that to the process-wide GUID.
        /// </summary>
        public static void AddRecord(string title, string uuid, GarriNiaClientConfig member = null)
        {
            try
            {
                string url = "http://api.vendor.example/recorder/load";

                string lang = Thread.CurrentThread.CurrentCulture.Name;

                // Sent as width x height, e.g. "1920x1080".
                int height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                int width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

                Dictionary<string, string> posts = new Dictionary<string, string>();

                posts.Add("k", recordId);
                posts.Add("ce", "1");
                posts.Add("l", lang);
                posts.Add("ea", width + "x" + height);
                posts.Add("cd", "0");
                posts.Add("cl", "GARRINIA-CAD");
                posts.Add("re", "");
                // For example, title "Open" gives "Open - " followed by the app name, " - V" and
                // the version.
                posts.Add("ti", title + " - " + AppInfo.APPNAME + " - V" + AppInfo.VERSION);
                posts.Add("url", InstallConfig.SiteHomeUrl);
                posts.Add("nn", "1");

                // When a config is found, its own uuid is sent and the uuid argument is ignored.
                if (member == null)
                {
                    member = GarriNiaClientConfig.Read();
                }
                if (member != null)
                {
                    posts.Add("cid", member.MemberCid.ToString());
                    posts.Add("sid", member.MemberSid.ToString());
                    posts.Add("uid", member.MemberUid.ToString());
                    posts.Add("comp", member.MemberCName);
                    posts.Add("un", member.MemberUName);
                    posts.Add("ut", member.MemberType);
                    posts.Add("uuid", member.uuid);
                }
                else
                {
                    if (string.IsNullOrEmpty(uuid))
                    {
                        if (string.IsNullOrEmpty(HttpUtil.uuid))
                        {
                            HttpUtil.uuid = System.Guid.NewGuid().ToString();
                        }
                        uuid = HttpUtil.uuid;
                    }

                    posts.Add("uuid", uuid);
                }

                // Only values are URL-encoded; a null value such as an unset member name encodes
                // to null, which concatenates as empty, giving "un=".
                var query = string.Join("&", posts.Select(i =>
                {
                    return i.Key + "=" + HttpUtility.UrlEncode(i.Value);
                }));

                // KeepAlive is switched off here for http too, while CreateRequest does that only
                // for https.
                var req = CreateRequest(AppInfo.CreateSPMURL(url + "?" + query));
                req.Method = "GET";
                req.KeepAlive = false;
                using (var res = req.GetResponse() as HttpWebResponse)
                using (var reader = new StreamReader(res.GetResponseStream()))
                {
                    recordId = reader.ReadToEnd();
                }
            }
            catch (System.Exception exp)
            {
                LogUtil.Log(exp.ToString());
            }
        }

        /// <summary>
        /// Queues AddRecord on the thread pool and returns at once; the catch covers only the
        /// queuing, since AddRecord logs its own failures. Queued calls can finish in any order, so
        /// recordId holds whichever reply came last.
        /// </summary>
        public static void AddRecordAsnyc(string title, string uuid, GarriNiaClientConfig config = null)
        {
            try
            {
                ThreadPool.QueueUserWorkItem((obj) =>
                {
                    AddRecord(title, uuid, config);
                });
            }
            catch (System.Exception exp)
            {
                LogUtil.Log(exp.ToString());
            }
        }

        /// <summary>
        /// Hands the URL, after AppInfo.CreateSPMURL, to Process.Start.
        /// </summary>
        public static void OpenURL(string url)
        {
            System.Diagnostics.Process.Start(AppInfo.CreateSPMURL(url));
        }
    }

    /// <summary>
    /// Any failure, such as a locked file, is swallowed, so logging never throws into callers.
    /// </summary>
    public static class LogUtil
    {
        public static void Log(string exp)
        {
            try
            {
                // The log lies next to the executing assembly, with one file per local day through
                // the yyyyMMdd pattern.
                var file = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\AutoCAD.GarriNiaTools." + System.DateTime.Now.ToString("yyyyMMdd") + ".log";
                string value = "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + "] " + exp + "\r\n";
                File.AppendAllText(file, value);

            }
            catch (System.Exception) { }
        }
    }
}

/*
 * Holds one user's authorization record, moves it between memory and an XML file, checks its
 * token, and gathers machine details for token requests. Read() looks beside the executing
 * assembly and then in the nearest enclosing .bundle folder, caching the first record Read(path)
 * accepts. Read(path) deserializes with XmlSerializer and keeps the record only when ValidateCode
 * passes. GetToken calls Init, posts the object to URL_TOKEN, and builds a local offline token on
 * any exception. ValidateToken lets offline tokens through by prefix and checks others against the
 * checksum CreateValidate writes.
 */
using PritaVio.Config.Model;
using PritaVio.Config.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PritaVio.Config
{
    /// <summary>
    /// XmlSerializer handles only the public instance properties here, so the static addresses,
    /// fileName and the cached instance never appear in the saved file.
    /// </summary>
    public class GarriNiaClientConfig
    {
        /// <summary>
        /// 图片接口
        /// </summary>
        public static readonly string URL_IMG = "https://vendor.example/cad/Api/Images";
        /// <summary>
        /// 用户登录认证Token
        /// </summary>
        public static readonly string URL_LOGIN = "https://vendor.example/cad/Api/Login";
        /// <summary>
        /// 获取在线授权Token
        /// </summary>
        public static readonly string URL_TOKEN = "https://vendor.example/cad/Api/CreateToken";
        /// <summary>
        /// 插件安装
        /// </summary>
        public static readonly string URL_INSTALL = "https://vendor.example/cad/Api/Install";
        /// <summary>
        /// 插件卸载
        /// </summary>
        public static readonly string URL_UNINSTALL = "https://vendor.example/cad/Api/UnInstall";
        /// <summary>
        /// Token分隔符
        /// </summary>
        public static readonly char SPLIT_TOKEN = '_';
        /// <summary>
        /// 插件启动
        /// </summary>
        public static readonly string URL_MESSAGE = "https://vendor.example/cad/Api/Message";
        /// <summary>
        /// 客户端配置文件名称
        /// </summary>
        public static string fileName = "GarriNiaClient.Config";
        /// <summary>
        /// 程序集所在目录读取授权文件
        /// </summary>
        /// <returns></returns>
        public static GarriNiaClientConfig Read()
        {
            // Only a non-null result is cached; when no file is found or validation fails,
            // instance stays null and the next call searches the disk again.
            if (instance == null)
            {
                var assemblyDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                var file = assemblyDir + "\\" + fileName;
                if (System.IO.File.Exists(file))
                {
                    instance = GarriNiaClientConfig.Read(file);
                }
                else
                {
                    var dir = assemblyDir;
                    // Walks up parent folders until one whose path ends with .bundle, compared
                    // case-sensitively; for C:\P\X.bundle\Contents\Win64 it stops at
                    // C:\P\X.bundle, and GetDirectoryName returning null at the drive root ends
                    // the search with no match.
                    while (dir != null && !dir.EndsWith(".bundle"))
                    {
                        dir = System.IO.Path.GetDirectoryName(dir);
                    }
                    if (dir != null)
                    {
                        file = dir + "\\" + fileName;
                        if (System.IO.File.Exists(file))
                        {
                            instance = GarriNiaClientConfig.Read(file);
                        }
                    }
                }
            }
            return instance;
        }
        private static GarriNiaClientConfig instance;
        /// <summary>
        /// 读取授权文件
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        public static GarriNiaClientConfig Read(string Path)
        {
            // Every failure, from a missing file to malformed XML, is logged and turned into null,
            // so callers cannot tell a bad file from a rejected token.
            try
            {
                var xmlStr = System.IO.File.ReadAllText(Path);

                if (string.IsNullOrEmpty(xmlStr))
                {
                    return null;
                }
                var xmlser = new System.Xml.Serialization.XmlSerializer(typeof(GarriNiaClientConfig));
                var reader = new System.IO.StreamReader(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(xmlStr)), Encoding.UTF8);
                var data = (GarriNiaClientConfig)xmlser.Deserialize(reader);

                // Only records whose token passes the checksum are returned; an offline token
                // splits into OFFLINE and TOKEN as its first two parts, so here it is checked like
                // any other token, unlike in ValidateToken.
                if (data.ValidateCode())
                {
                    return data;
                }
                return null;
            }
            catch (System.IO.FileNotFoundException)
            {
                LogUtil.Log("未找到授权文件");
                return null;
            }
            catch (Exception ex)
            {
                LogUtil.Log("读取授权文件错误：" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 用户UID-唯一标志
        /// </summary>
        public string uuid { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string MemberUName { get; set; }
        /// <summary>
        /// 用户UID
        /// </summary>
        public int MemberUid { get; set; }
        /// <summary>
        /// 用户类型
        /// </summary>
        public string MemberType { get; set; }
        /// <summary>
        /// 用户公司Id
        /// </summary>
        public int MemberCid { get; set; }
        /// <summary>
        /// 用户公司
        /// </summary>
        public string MemberCName { get; set; }
        /// <summary>
        /// 渠道UID
        /// </summary>
        public int MemberSid { get; set; }
        /// <summary>
        /// 授权码
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 首次安装时间
        /// </summary>
        public string InstallDate { get; set; }
        /// <summary>
        /// 产品名
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 最后登录时间
        /// </summary>
        public string LastLoadDate { get; set; }
        /// <summary>
        /// 本机硬件地址
        /// </summary>
        public string[] Macs { get; set; }
        /// <summary>
        /// 保存授权信息
        /// </summary>
        /// <param name="path"></param>
        public void Save(string path)
        {
            // 保存为xml
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                var xmlSer = new System.Xml.Serialization.XmlSerializer(GetType());
                xmlSer.Serialize(ms, this);
                // Rewinds the stream after serializing; otherwise ReadToEnd would start at the end
                // and an empty file would be written.
                ms.Position = 0;
                using (var sr = new System.IO.StreamReader(ms))
                {
                    var str = sr.ReadToEnd();

                    // path is a folder; the record goes to fileName inside it, overwriting any
                    // earlier file, which is the same name Read() looks for.
                    System.IO.File.WriteAllText(path + "\\" + fileName, str);
                }
            }
        }
        /// <summary>
        /// 读取本机硬件信息
        /// </summary>
        /// <returns></returns>
        public void Init(string uuid = null)
        {
            try
            {
                var macs = GetMAC();
                Macs = macs?.ToArray()??new string[] { "00-00-00-00-00-00" };
                
                

                try
                {
                    // AcadConfig.ProductName is null until AcadConfig.Init has read it, and then
                    // AutoCAD is used instead.
                    ProductName = AcadConfig.ProductName ?? "AutoCAD";
                }
                catch (Exception ex)
                {
                    LogUtil.Log("获取产品名称失败，使用默认值：" + ex.Message);
                    ProductName = "AutoCAD";
                }
                
                // An explicit uuid wins, otherwise an existing one is kept, so Init() on a record
                // loaded from the file leaves its uuid alone; a new GUID is made only when both
                // are empty.
                if (!string.IsNullOrEmpty(uuid))
                {
                    this.uuid = uuid;
                }
                else
                {
                    if (string.IsNullOrEmpty(this.uuid))
                    {
                        this.uuid = Guid.NewGuid().ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log("客户端配置初始化失败：" + ex.Message);
                // 设置默认值以确保系统可以继续工作
                Macs = new string[] { "00-00-00-00-00-00" };
                ProductName = "AutoCAD";
                // Unlike the normal path, this fallback looks only at the argument, so with no
                // argument an existing uuid is replaced by a new GUID.
                this.uuid = uuid ?? Guid.NewGuid().ToString();
            }
        }
        /// <summary>
        /// 获取授权Token-网络异常时允许登录 + 允许Token为空的情况，重新获取Token
        /// </summary>
        /// <returns></returns>
        public string GetToken()
        {
            try
            {
                // Refreshes machine details before the post so the request carries the current MAC
                // list, product name and uuid, and the returned string is stored as Token.
                Init();
                var url = HttpUtil.PostJson(URL_TOKEN, this);
                Token = url;
                LogUtil.Log("在线Token获取成功");
                return url;
            }
            catch (Exception ex)
            {
                LogUtil.Log("在线服务不可用，生成离线Token：" + ex.Message);
                // 离线模式：生成临时Token
                Init();
                // For a tick count of 123 this gives OFFLINE_TOKEN_123_OFFLINE_CODE, which
                // ValidateToken accepts by its prefix.
                Token = $"OFFLINE_TOKEN_{DateTime.Now.Ticks}{SPLIT_TOKEN}OFFLINE_CODE";
                return Token;
            }
        }
        /// <summary>
        /// 授权校验
        /// </summary>
        /// <param name="Error"></param>
        /// <returns></returns>
        public bool ValidateToken(out string Error)
        {
            // Error stays empty whenever the method returns true. The checks run in order: missing
            // token, offline prefix, then checksum, so an offline token never reaches
            // ValidateCode.
            Error = string.Empty;
            try
            {
                // 检查Token是否存在
                if (string.IsNullOrEmpty(Token))
                {
                    Error = "Token不存在，请先获取授权";
                    LogUtil.Log("Token验证失败：Token为空");
                    return false;
                }
                
                // 检查是否为离线Token
                if (Token.StartsWith("OFFLINE_TOKEN_"))
                {
                    LogUtil.Log("离线Token验证：跳过在线校验");
                    return true; // 离线模式允许使用，跳过在线校验
                }
                
                // 校验授权码
                if (!ValidateCode())
                {
                    Error = "Token校验码验证失败";
                    LogUtil.Log("Token验证失败：校验码不正确");
                    return false;
                }
                
                LogUtil.Log("Token验证成功");
                return true;
            }
            catch (Exception ex)
            {
                Error = "Token验证异常：" + ex.Message;
                LogUtil.Log(Error);
                return false;
            }
        }
        /// <summary>
        /// 效验授权码
        /// </summary>
        /// <returns></returns>
        private bool ValidateCode()
        {
            try
            {
                if (string.IsNullOrEmpty(Token) || Token.Contains(SPLIT_TOKEN) == false)
                {
                    LogUtil.Log("校验码验证失败：Token格式不正确");
                    return false;
                }
                
                // Only the first two parts matter: abc_XYZ gives r1 abc and r2 XYZ, and
                // abc_XYZ_more validates exactly like abc_XYZ.
                var array = Token.Split(SPLIT_TOKEN);
                if (array.Length < 2)
                {
                    LogUtil.Log("校验码验证失败：Token分段不足");
                    return false;
                }
                
                var r1 = array[0];
                var r2 = array[1];
                
                // 校验码算法 MD5(随机码-盐码)|Base64
                var md5code = Base64Utils.Base64Encode(MD5Util.GetMD5String(r1 + "_YOUR_SALT"));
                // The expected second part is the Base64 of the UTF-8 bytes of the string MD5Util
                // returns for r1 with the fixed suffix, and the match ignores letter case.
                var isValid = string.Equals(r2, md5code, StringComparison.OrdinalIgnoreCase);
                
                if (isValid)
                {
                    LogUtil.Log("校验码验证成功");
                }
                else
                {
                    LogUtil.Log("校验码验证失败：校验码不匹配");
                }
                
                return isValid;
            }
            catch (Exception ex)
            {
                LogUtil.Log("校验码验证异常：" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Rewrites Token into the form ValidateCode accepts: the text before the first underscore
        /// is kept and the checksum replaces the rest, so abc_old becomes abc_ plus the code, and a
        /// token without an underscore is used whole as r1. A null Token throws
        /// NullReferenceException.
        /// </summary>
        public string CreateValidate()
        {
            var r1 = Token.Split(SPLIT_TOKEN).First();
            // 校验码算法 MD5(随机码-盐码)|Base64
            var code = Base64Utils.Base64Encode(MD5Util.GetMD5String(r1 + "_YOUR_SALT"));

            Token = $"{r1}{SPLIT_TOKEN}{code}";

            return code;
        }
        /// <summary>
        /// 获取硬件信息（网卡信息）
        /// </summary>
        /// <returns></returns>
        private static List<string> GetMAC()
        {
            List<string> macs = new List<string>();
            try
            {
                System.Management.ManagementClass mc = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");

                foreach (System.Management.ManagementObject mo in mc.GetInstances())
                {
                    try
                    {
                        var ipenabled = mo["IPEnabled"];
                        var mads = mo["MacAddress"];
                        // Because the second half of the condition admits any adapter with a
                        // MacAddress and the inner check needs a non-empty one, every adapter with
                        // a non-empty address is added whether or not IP is enabled; duplicates
                        // are kept.
                        if ((ipenabled != null && ipenabled.ToString() == "True") || mads != null)
                        {
                            if (mads != null && !string.IsNullOrEmpty(mads.ToString()))
                            {
                                macs.Add(mads.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log("获取单个网卡MAC地址失败：" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log("获取MAC地址失败，使用默认值：" + ex.Message);
                macs.Add("00-00-00-00-00-00");
            }
            
            // 如果没有获取到任何MAC地址，使用默认值
            if (macs.Count == 0)
            {
                // Guarantees at least one entry, so Init always has a MAC to send even when no
                // adapter reports one.
                macs.Add("00-00-00-00-00-00");
            }
            
            return macs;
        }
    }
}

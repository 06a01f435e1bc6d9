/*
 * Runs a WPF setup wizard that installs, updates and removes a plugin bundle for the host CAD
 * application and obtains a user authorization token. The constructor sets process-wide TLS
 * settings, binds handlers, reads host details and any saved token config, then shows the welcome
 * step and checks for a newer version on a background thread. viewStep switches panels by step
 * number, and the button handlers move between steps. Install unpacks a zip into the bundle
 * folder, writes PackageContents.xml and a registry entry, then asks for a login. Login saves the
 * returned or offline config into the bundle folder. The shared fields tokenConfig and uuid are
 * filled by loadClientConfig or a fresh GUID, and worker threads update controls through
 * Dispatcher.Invoke.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using PritaVio.Config;
using PritaVio.Config.Model;
using PritaVio.Config.Utils;

namespace PritaVio.SetupW
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 唯一码（随机数）
        /// </summary>
        private string uuid;
        /// <summary>
        /// 用户token
        /// </summary>
        private GarriNiaClientConfig tokenConfig;
     
        /// <summary>
        /// 当前状态（1.欢迎，2.安装中，3.安装完成，4.卸载中，5.卸载完成，6.登录授权）
        /// </summary>
        private int formStep;

        /// <summary>
        /// Order matters here: TLS settings come before any HTTP call, and InitializeComponent
        /// comes before any control access. initConfig tries to load a saved config before the
        /// fallback below creates one. Any exception is logged, shown in a warning box, and closes
        /// the window.
        /// </summary>
        public MainWindow()
        {
            try
            {
                // 初始化网络安全协议
                InitializeNetworkSecurity();
                
                InitializeComponent();
                
                // 安全地设置事件处理器，防止null引用
                SafeBindEvents();
                
                // 安全地获取配置值并设置标题
                SafeSetTitle();
                
                // The height is set in code after the markup has loaded, so this value replaces
                // any height given there.
                Height = 450;

                // initConfig already calls loadClientConfig, so the call below returns at once
                // when a config was found and reads the disk again only when the first read found
                // nothing.
                initConfig();
                //创建默认配置
                loadClientConfig();
                // When no saved config exists, a new GUID becomes uuid and seeds a fresh config
                // through Init, so records and captcha requests carry an id even before login.
                if (tokenConfig == null)
                {
                    uuid = Guid.NewGuid().ToString();
                    tokenConfig = new GarriNiaClientConfig();
                    tokenConfig.Init(uuid);
                }
                SafeSetLinks();
                // viewStep(1) runs initConfig again, now with tokenConfig set, which fills the
                // token and user name boxes from it.
                viewStep(1);
                // The version check runs on its own thread and does not hold up the window.
                checkUpdates();
            }
            catch (Exception exp)
            {
                log(exp.ToString());
                MessageBox.Show($"初始化失败：{exp.Message}\r\n\r\n详细错误信息请查看日志文件。", "初始化失败", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.Close();
            }
        }

        #region 安全初始化方法

        /// <summary>
        /// 初始化网络安全协议
        /// </summary>
        private void InitializeNetworkSecurity()
        {
            // ServicePointManager settings are process-wide, so every later HttpUtil request uses
            // these protocols, the connection limit of 100 and the callback below; a failure here
            // is only logged.
            try
            {
                // 设置支持的安全协议
                System.Net.ServicePointManager.SecurityProtocol = 
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12 |
                    System.Net.SecurityProtocolType.Tls13;
                
                // 不检查证书吊销列表
                System.Net.ServicePointManager.CheckCertificateRevocationList = false;
                
                // 启用相关设置
                System.Net.ServicePointManager.DefaultConnectionLimit = 100;
                // The callback accepts a server certificate only when SslPolicyErrors is None, so
                // any name, chain or availability error rejects the connection.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = 
                    new System.Net.Security.RemoteCertificateValidationCallback(
                        (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);
                        
                log("网络安全设置初始化完成");
            }
            catch (Exception exp)
            {
                log("网络安全设置初始化失败：" + exp.Message);
            }
        }

        /// <summary>
        /// 安全地绑定事件处理器
        /// </summary>
        private void SafeBindEvents()
        {
            // All bindings share one try, so an exception stops the bindings after it and leaves
            // the later controls without these handlers.
            try
            {
                // 绑定基础按钮事件
                btnInstall.Click += BtnInstall_Click;
                btnCancel.Click += BtnCancel_Click;
                btnCompelete.Click += BtnCompelete_Click;
                btnUnstall.Click += BtnUnstall_Click;
                btnToken.Click += BtnToken_Click;
                imgCode.MouseDown += ImgCode_MouseDown;
                
                // 绑定超链接事件
                lnkHelp.Click += Lnk_Click;
                lnkWebMall.Click += Lnk_Click;
                lnkWebTools.Click += Lnk_Click;
                lnkRegister.Click += Lnk_Click;
                lnkPass.Click += Lnk_Click;
            }
            catch (Exception exp)
            {
                log("绑定事件失败：" + exp.Message);
            }
        }

        /// <summary>
        /// 安全地设置标题
        /// </summary>
        private void SafeSetTitle()
        {
            try
            {
                // Each value goes through GetSafeConfigValue, so an exception from a static config
                // class gives the literal fallback instead of aborting the constructor.
                var productName = GetSafeConfigValue(() => "示例网", "示例网");
                var productTitle = GetSafeConfigValue(() => AppInfo.APPNAME, "料表转化工具");
                var version = GetSafeConfigValue(() => AppInfo.VERSION, "1.0");
                
                // Example: APPNAME X and VERSION 2.1 give 欢迎使用 示例网 X V2.1 安装向导.
                labTitle.Content = $"欢迎使用 {productName} {productTitle} V{version} 安装向导";
            }
            catch (Exception exp)
            {
                log("设置标题失败：" + exp.Message);
                labTitle.Content = "欢迎使用 示例工具 安装向导";
            }
        }

        /// <summary>
        /// 安全地设置超链接
        /// </summary>
        private void SafeSetLinks()
        {
            try
            {
                // Each value comes from a config class, with a literal fallback. Every value is
                // then parsed by new Uri, which throws on a malformed string, so one bad value
                // leaves that link and all later links without a URI.
                var helpUrl = GetSafeConfigValue(() => AppInfo.URL_HELP, "https://vendor.example/cad/Home/Help");
                var mallUrl = GetSafeConfigValue(() => AppInfo.WEBSITEURL, "https://www.vendor.example");
                var centerUrl = GetSafeConfigValue(() => InstallConfig.SiteHomeUrl, "http://vendor.example/cad/");
                var registerUrl = GetSafeConfigValue(() => InstallConfig.RegisterUrl, "https://www.vendor.example/register");
                var passUrl = GetSafeConfigValue(() => InstallConfig.FindPwdUrl, "https://www.vendor.example/find-password");
                
                lnkHelp.NavigateUri = new Uri(helpUrl);
                lnkWebMall.NavigateUri = new Uri(mallUrl);
                lnkWebTools.NavigateUri = new Uri(centerUrl);
                lnkRegister.NavigateUri = new Uri(registerUrl);
                lnkPass.NavigateUri = new Uri(passUrl);
            }
            catch (Exception exp)
            {
                log("设置链接失败：" + exp.Message);
            }
        }

        /// <summary>
        /// 安全地获取配置值，防止静态构造函数异常导致的null引用
        /// </summary>
        private T GetSafeConfigValue<T>(Func<T> getter, T defaultValue)
        {
            try
            {
                // Any exception from the getter, including a type initializer failure, is logged
                // and replaced by defaultValue; the getter runs anew on every call.
                return getter();
            }
            catch (Exception exp)
            {
                log($"获取配置值失败，使用默认值：{exp.Message}");
                return defaultValue;
            }
        }

        #endregion

        #region UI文本
        /// <summary>
        /// 重新获取服务器的图形验证码
        /// </summary>
        private void ImgCode_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the captcha image fetches a new image from the server.
            reloadCode();
        }

        #region 超链接点击
        private void Lnk_Click(object sender, RoutedEventArgs e)
        {
            // All five hyperlinks share this handler and open the NavigateUri set in SafeSetLinks.
            HttpUtil.OpenURL((sender as Hyperlink).NavigateUri.AbsoluteUri);
        } 
        #endregion

        #endregion


        #region 按钮事件

        #region 登录验证处理
        /// <summary>
        /// 授权验证
        /// </summary>
        private void BtnToken_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // loginResult starts as the same object as tokenConfig. The offline branch below
                // therefore edits the held config in place, while a successful online login
                // replaces it with a freshly parsed object.
                var loginResult = tokenConfig;
                bool usedOfflineMode = false;
                
                // A filled token and user name with an empty password means a saved config is
                // reused. It is checked through ValidateToken on tokenConfig, not on the text box,
                // and nothing is written to disk. Any other combination goes through the online
                // login.
                if (!string.IsNullOrEmpty(txtToken.Text)
                    && !string.IsNullOrEmpty(txtUName.Text)
                    && string.IsNullOrEmpty(txtPwd.Password))
                {
                    if (!tokenConfig.ValidateToken(out var errMsg))
                    {
                        txtToken.Text = txtUName.Text = string.Empty;
                        MessageBox.Show($"授权码验证失败，{errMsg}，\r\n请重新登录验证!", "授权失败", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                else
                {
                    try
                    {
                        // These messages match no keyword in IsNetworkRelatedError, so they are
                        // rethrown below and shown by the outer handler, without starting offline
                        // mode.
                        if (string.IsNullOrEmpty(txtUName.Text))
                            throw new Exception("请输入用户名");
                        if (string.IsNullOrEmpty(txtPwd.Password))
                            throw new Exception("请输入密码");
                        if (string.IsNullOrEmpty(txtCode.Text))
                            throw new Exception("请输入验证码");
                            
                        var userName = txtUName.Text;
                        var pwd = txtPwd.Password;
                        var code = txtCode.Text;
                        
                        // Posts the user name, password, captcha text, uuid and the current config
                        // as JSON; a null login URL is sent as an empty string.
                        string loginResultJson = HttpUtil.PostJson(
                            GarriNiaClientConfig.URL_LOGIN ?? "",
                            new { u_name = userName, u_pwd = pwd, code, uuid, client_config = loginResult },
                            null);
                        // A new captcha is fetched right after the post, whatever the outcome, so
                        // a retry starts with a fresh image.
                        reloadCode();
                        
                        // An empty reply, and further down an unparsable or tokenless reply, throw
                        // messages containing 启用离线模式. IsNetworkRelatedError treats those as
                        // network errors, so they lead to offline mode.
                        if (string.IsNullOrEmpty(loginResultJson))
                        {
                            throw new Exception("服务器无响应，启用离线模式");
                        }
                        // A body that does not start with a brace is taken as a plain-text error
                        // from the server; it is shown and the method returns without saving
                        // anything.
                        if (!loginResultJson.StartsWith("{"))
                        {
                            var errorMsg = loginResultJson.Trim();
                            log($"用户验证失败：{errorMsg}");
                            MessageBox.Show($"验证失败：{errorMsg}\r\n\r\n请检查用户名、密码和验证码后重试。", 
                                "验证失败", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        
                        try
                        {
                            // This catch also takes the tokenless exception thrown just above and
                            // rewraps it with another offline-mode message.
                            loginResult = JsonConvert.DeserializeObject<GarriNiaClientConfig>(loginResultJson);
                            if (loginResult == null || string.IsNullOrEmpty(loginResult.Token))
                            {
                                throw new Exception("服务器返回数据格式错误，启用离线模式");
                            }
                        }
                        catch (Exception jsonEx)
                        {
                            log($"解析服务器响应失败：{jsonEx.Message}");
                            throw new Exception("服务器响应格式异常，启用离线模式");
                        }
                    }
                    catch (Exception loginEx)
                    {
                        // 详细的错误日志记录
                        log($"在线验证异常详情：{loginEx.ToString()}");
                        log($"异常类型：{loginEx.GetType().Name}");
                        log($"异常消息：{loginEx.Message}");
                        if (loginEx.InnerException != null)
                        {
                            log($"内层异常：{loginEx.InnerException.ToString()}");
                        }
                        
                        // 判断是否属于网络相关错误
                        var isNetworkError = IsNetworkRelatedError(loginEx);
                        log($"判断为网络错误：{isNetworkError}");
                        
                        // Only failures classed as network errors fall through to offline mode;
                        // anything else is rethrown to the outer catch, which shows its message.
                        if (!isNetworkError)
                        {
                            // 非网络错误，直接抛出
                            throw;
                        }
                        
                        // 网络相关错误，启用离线模式
                        log($"网络连接失败，启用离线模式：{loginEx.Message}");
                        usedOfflineMode = true;
                        // The offline token joins the current tick count and SPLIT_TOKEN, so two
                        // offline logins get different tokens. The member ids are set to 1, the
                        // names to fixed offline labels, and the user name comes from the text
                        // box.
                        loginResult.Token = "OFFLINE_TOKEN_" + DateTime.Now.Ticks + GarriNiaClientConfig.SPLIT_TOKEN + "OFFLINE_CODE";
                        loginResult.MemberUName = txtUName.Text;
                        loginResult.MemberUid = 1;
                        loginResult.MemberType = "离线用户";
                        loginResult.MemberCid = 1;
                        loginResult.MemberCName = "离线公司";
                        loginResult.MemberSid = 1;
                        loginResult.InstallDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        loginResult.LastLoadDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        loginResult.ProductName = AcadConfig.ProductName;
                    }
                    
                    // Both the online and the offline result are saved into the bundle folder,
                    // which is created if missing. They are then read back with force, so
                    // tokenConfig becomes the saved copy when that read succeeds.
                    var pluginDir = getPluginDir();
                    // 确保授权文件目录存在
                    if (!Directory.Exists(pluginDir))
                    {
                        Directory.CreateDirectory(pluginDir);
                        log($"创建授权文件目录: {pluginDir}");
                    }
                    loginResult.Save(pluginDir);
                    loadClientConfig(true);
                }
                
                // Both the saved-token path and the login path reach here. HttpInstall reports
                // tokenConfig, while the record uses loginResult and its uuid, falling back to the
                // field.
                HttpInstall();
                HttpUtil.AddRecord("安装-授权完成(" + AcadConfig.ProductName + ")", loginResult?.uuid ?? uuid, loginResult);
                
                if (usedOfflineMode)
                {
                    MessageBox.Show("离线授权成功！\r\n注意：当前为离线模式，部分在线功能可能不可用。", "授权成功", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("获取授权码成功，\r\n感谢使用本软件，如有任何问题欢登录官网反馈给我们！", "授权成功", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                viewStep(3);
            }
            catch (Exception exp)
            {
                // Rethrown validation and non-network errors end here; the step stays at 6, so the
                // user can correct the input and retry.
                log(exp.ToString());
                MessageBox.Show(exp.Message, "授权错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region 安装完成
        /// <summary>
        /// 安装完成
        /// </summary>
        private void BtnCompelete_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region 取消按钮
        /// <summary>
        /// 取消按钮
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region 安装按钮事件
        /// <summary>
        /// 安装按钮事件
        /// </summary>
        private void BtnInstall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Installing is refused while any process named acad runs.
                if (checkProcess())
                {
                    MessageBox.Show("请先关闭AutoCAD应用程序，再进行本软件安装。", "请关闭AutoCAD应用程序", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                else
                    viewStep(2);
                // The install runs on a new foreground thread, so the process stays alive until
                // the thread finishes even after the window closes. Progress and step changes go
                // back through the dispatcher.
                new Thread(() =>
                {
                    try
                    {
                        setProcess(10, "正在检查安装文件…");
                        
                        // 使用安全的版本文件名获取方法
                        var fileName = GetSafeVersionFileName();
                        log($"检测到版本文件名: {fileName}");
                        
                        // An empty name means no package exists for the detected host version, and
                        // the install stops here.
                        if (string.IsNullOrEmpty(fileName))
                        {
                            throw new Exception("未查找到插件安装包,我们仅支持2012以上版本您的版本可能不支持");
                        }

                        //设置安装路径
                        string pluginDir = getPluginDir();
                        log($"插件安装路径: {pluginDir}");

                        // The zip is looked for under a tools folder of the current working
                        // directory, so the path depends on where the setup was started. Example:
                        // working directory D and name N give D\tools\N.zip.
                        string zipName = fileName + ".zip";
                        //压缩包路径 放到Tools程序下面
                        string zipDir = Environment.CurrentDirectory + "\\tools";
                        string zipPath = zipDir + "\\" + zipName;
                        log($"当前工作目录: {Environment.CurrentDirectory}");
                        log($"期望的ZIP文件路径: {zipPath}");
                        log($"ZIP文件是否存在: {File.Exists(zipPath)}");

                        // There are up to six attempts, with i from 0 to 5. The first attempt uses
                        // an existing zip. Each retry downloads again, since the catch deleted the
                        // file. The sixth failure is rethrown.
                        for (int i = 0; i <= 5; i++)
                        {
                            try
                            {
                                //压缩文件不存在
                                if (!File.Exists(zipPath) || i > 0)
                                {

                                    setProcess(2, "正在下载插件包…");

                                    //创建目录
                                    log($"准备复制文件到: {zipPath}");
                                    if (!Directory.Exists(zipDir))
                                    {
                                        Directory.CreateDirectory(zipDir);
                                    }
                                    //下载文件
                                    downLoadzip(zipPath, zipName);
                                    // downLoadzip reports failure by returning false, not by
                                    // throwing. When no file was written, reading Length throws
                                    // FileNotFoundException, which sends control to the retry
                                    // catch.
                                    log($"文件复制完成，文件大小: {new FileInfo(zipPath).Length} 字节");
                                }
                                Thread.Sleep(500);
                                // 解压文件
                                setProcess(80, "正在解压文件…");
                                // An exception during extraction also leads to deletion of the zip
                                // and a new download on the next pass.
                                unZipFile(zipPath, pluginDir);
                                Thread.Sleep(500);
                                break;

                            }
                            catch (Exception exp)
                            {
                                if (i == 5)
                                {
                                    throw;
                                }

                                //下载失败
                                if (File.Exists(zipPath))
                                {
                                    File.Delete(zipPath);//下载失败则删除文件
                                }
                                log(exp.ToString());
                                setProcess(2, $"{exp.Message},第{i + 1}次下载失败重试中…");
                                Thread.Sleep(1000);
                            }
                        }

                        // The bundle's PackageContents.xml is written here; its presence is what
                        // checkInstall later uses to show the update and uninstall buttons.
                        setProcess(90, "正在创建配置文件…");
                        new InstallConfigFile().CreatePluginConfig(getConfigFilePath(pluginDir), fileName);

                        setProcess(95, "正在创建注册表…");
                        // The registered DLL path is
                        // pluginDir\GarriNiaTools\{fileName}\PritaVio.Tools.dll, which exists only
                        // when the archive unpacks into a folder named after the version file
                        // name.
                        AcadConfig.AddToReg(pluginDir + $"\\GarriNiaTools\\{fileName}\\PritaVio.Tools.dll");

                        setProcess(100, null);
                        Thread.Sleep(1000);
                        //http记录安装行为
                        HttpUtil.AddRecord("安装-安装完成(" + AcadConfig.ProductName + ")", uuid, tokenConfig);
                        HttpInstall();
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // After install the wizard goes to the login step; step 3 is reached
                            // only from BtnToken_Click.
                            viewStep(6);
                        }));
                    }
                    catch (Exception exp)
                    {
                        log(exp.ToString());
                        MessageBox.Show(exp.Message, "安装失败", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.None);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            Close();
                        }));
                    }
                }).Start();
            }
            catch (Exception exp)
            {
                log(exp.ToString());
                MessageBox.Show(exp.Message, "安装失败", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, System.Windows.MessageBoxOptions.None);
                Close();
            }
        }
        #endregion

        #region 卸载按钮
        /// <summary>
        /// 卸载按钮
        /// </summary>
        private void BtnUnstall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkProcess())
                {
                    MessageBox.Show("请先关闭AutoCAD应用程序，再进行本软件安装。", "请关闭AutoCAD应用程序", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                else if (MessageBox.Show("确认卸载本软件吗？", "确认", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;

                // The confirmation above happens on the UI thread before the step changes and the
                // worker starts.
                viewStep(4);
                new Thread(() =>
                {
                    // The worker reloads the config first; loadClientConfig reads the disk only
                    // when no config is held yet.
                    loadClientConfig();
                    var pluginDir = getPluginDir();
                    try
                    {
                        // The registry entry is removed before any folder is deleted, and an
                        // exception here skips all deletion.
                        AcadConfig.DelFromReg();


                        if (Directory.Exists(pluginDir))
                        {//删除插件目录
                            // Every folder beside the bundle whose name starts with GarriNiaTools
                            // is deleted recursively, so bundles of all host versions go. Example:
                            // GarriNiaTools_A.bundle and GarriNiaTools_B.bundle are both removed.
                            // A failed delete stops the loop.
                            var parentDirs = Directory.GetParent(pluginDir).GetDirectories();
                            if (parentDirs.Length > 0)
                            {
                                foreach (var item in parentDirs)
                                {
                                    if (!item.Name.StartsWith("GarriNiaTools")) continue;
                                    try
                                    {
                                        item.Delete(true);
                                        Thread.Sleep(500);

                                    }
                                    catch
                                    {
                                        throw new Exception($"删除目录 {item.FullName} 失败，请稍后重试");
                                    }
                                }
                            }
                        }

                        // With no text, setProcess moves the bar only and leaves the label as it
                        // was.
                        setProcess(80);


                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            viewStep(5);
                        }));
                        // The message box runs on the worker thread; choosing OK opens the site
                        // home page.
                        if (MessageBox.Show("软件已卸载完成，感谢您的使用！", "操作完成", MessageBoxButton.OK, MessageBoxImage.Information) == MessageBoxResult.OK)
                        {
                            HttpUtil.OpenURL(InstallConfig.SiteHomeUrl);
                        }
                    }
                    catch (Exception exp)
                    {
                        log(exp.ToString());
                        MessageBox.Show(exp.Message, "安装失败", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    // The uninstall record and report are sent whether or not the removal
                    // succeeded.
                    HttpUtil.AddRecord("安装-卸载完成(" + AcadConfig.ProductName + ")", uuid, tokenConfig);
                    HttpUnInstall();
                }).Start();
            }
            catch (Exception exp)
            {
                log(exp.ToString());
                MessageBox.Show(exp.Message, "安装失败", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, System.Windows.MessageBoxOptions.None);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// 读取配置到UI
        /// </summary>
        private bool initConfig()
        {
            // A failed host detection does not fail this method: the labels show unknown values
            // and the OS bitness, so the wizard can go on. False is returned only when something
            // outside the inner try fails, after the error panel is shown.
            try
            {
                // 安全地初始化AutoCAD配置
                try
                {
                    AcadConfig.Init();
                    labVerName.Content = AcadConfig.ProductName;
                    labVerNo.Content = AcadConfig.Release;
                    labVerPath.Content = AcadConfig.AcadLocation;
                    labVerLang.Content = AcadConfig.Language;
                    labVerPlant.Content = AcadConfig.IsX64 ? "64位" : "32位";
                }
                catch (Exception acadEx)
                {
                    log($"AutoCAD检测失败，使用默认配置：{acadEx.Message}");
                    // 设置默认值允许继续安装
                    labVerName.Content = "未检测到AutoCAD（离线模式）";
                    labVerNo.Content = "未知版本";
                    labVerPath.Content = "未知路径";
                    labVerLang.Content = "未知语言";
                    labVerPlant.Content = Environment.Is64BitOperatingSystem ? "64位" : "32位";
                }
                
                // 安全地加载客户端配置
                loadClientConfig();
                // The token and user name boxes are filled from the held config, if any.
                txtToken.Text = tokenConfig?.Token;
                txtUName.Text = tokenConfig?.MemberUName;
                return true;
            }
            catch (Exception exp)
            {
                log(exp.ToString());
                boxError.Visibility = Visibility.Visible;
                labContent.Content = "初始化失败，如有疑问请访问service@vendor.example";
                boxErrorText.Content = "错误信息：" + exp.Message;
                btnCancel.Visibility = Visibility.Visible;
                return false;
            }
        }


        /// <summary>
        /// 检查进程，关闭AutoCAD才能继续操作
        /// </summary>
        private bool checkProcess()
        {
            // GetProcessesByName matches the bare process name, without the .exe extension.
            return System.Diagnostics.Process.GetProcessesByName("acad").FirstOrDefault() != null;
        }

        /// <summary>
        /// 检查是否已经安装
        /// </summary>
        private bool checkInstall()
        {
            // The product counts as installed when PackageContents.xml exists in the bundle folder
            // of the detected version.
            return File.Exists(getConfigFilePath());
        }


        /// <summary>
        /// 输出日志
        /// </summary>
        public static void Log(string exp)
        {
            // This public static logger calls LogUtil directly, without the temp-file fallback of
            // log.
            LogUtil.Log(exp);
        }

        /// <summary>
        /// 检查是否有最新版
        /// </summary>
        private void checkUpdates()
        {
            new Thread(() =>
            {
                // Waits 500 ms before reading the config and querying the version URL.
                Thread.Sleep(500);
                loadClientConfig();
                try
                {
                    // A remote Index above the built-in one shows the info panel and offers the
                    // update page. A null or malformed reply throws and is only logged.
                    VersionInfo remoteVerInfo = JsonConvert.DeserializeObject<VersionInfo>(HttpUtil.Get(InstallConfig.VersionUrl));
                    if (remoteVerInfo.Index > AppInfo.VERSIONINFO.Index)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            boxInfo.Visibility = Visibility.Visible;
                            boxInfoText.Content = "本软件有新版本，下载最新版安装";
                        }));
                        if (MessageBox.Show("本软件有新版本，建议下载最新版本安装！", "软件更新", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            HttpUtil.OpenURL(AppInfo.URL_UPDATE);
                        }
                    }
                }
                catch (Exception exp)
                {
                    log(exp.ToString());
                }
            }).Start();
        }

        /// <summary>
        /// 解压文件到目录
        /// </summary>
        /// <param name="zipPath">压缩包路径</param>
        /// <param name="pluginDir">目标目录</param>
        private void unZipFile(string zipPath, string pluginDir)
        {
            log($"开始解压文件: {zipPath}");
            log($"解压目标目录: {pluginDir}");
            
            // The zip must exist, and so must the parent of pluginDir, the ApplicationPlugins root
            // from getPluginDir. The bundle folder itself need not exist, since CreateDirectory
            // makes it together with its GarriNiaTools child.
            if (!File.Exists(zipPath))
            {
                throw new Exception($"插件包不存在，您可以下载完整安装包进行安装");
            }
            if (Directory.Exists(Directory.GetParent(pluginDir).FullName))
            {
                var saveDir = pluginDir + "\\GarriNiaTools";
                log($"创建插件目录: {saveDir}");
                Directory.CreateDirectory(saveDir);//创建插件目录
                
                log($"正在解压 {zipPath} 到 {saveDir}");
                ZipUtil.ZipToDir(saveDir, zipPath, null); //将程序包解压到指定目录
                log($"解压完成");
            }
            else
            {
                throw new Exception("AutoCAD插件目录不存在");
            }
        }

        /// <summary>
        /// 重新获取验证码
        /// </summary>
        private void reloadCode()
        {
            try
            {
                // The random number makes each request URL differ; Next excludes its upper bound,
                // so r lies in 111111 to 999998.
                var r = new Random().Next(111111, 999999);
                // The same uuid goes with the captcha request and the login post.
                var vItems = HttpUtil.Download($"{GarriNiaClientConfig.URL_IMG}/?uuid={uuid}&r={r}");
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(vItems);
                // OnLoad makes EndInit read the whole stream, so the image no longer depends on
                // the MemoryStream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                imgCode.Source = image;
            }
            catch (Exception exp)
            {
                // A failure is only shown, and the old image stays.
                MessageBox.Show("获取验证码失败，" + exp.Message, "网络错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// 显示步骤（界面切换）
        /// </summary>
        /// <param name="step"></param>
        private void viewStep(int step)
        {
            // Every panel and button is hidden first, and each case shows only its own set, so
            // what is visible depends on the step alone.
            formStep = step;

            labContent.Content = "正在检测本机AutoCAD版本…";
            labContent.FontWeight = FontWeights.Normal;

            boxVersion.Visibility = Visibility.Hidden;
            boxError.Visibility = Visibility.Hidden;
            boxInfo.Visibility = Visibility.Hidden;
            labProcess.Visibility = Visibility.Hidden;
            proBar.Visibility = Visibility.Hidden;
            boxLogin.Visibility = Visibility.Hidden;
            btnInstall.Visibility = Visibility.Hidden;
            btnCompelete.Visibility = Visibility.Hidden;
            btnCancel.Visibility = Visibility.Hidden;
            btnUnstall.Visibility = Visibility.Hidden;
            btnToken.Visibility = Visibility.Hidden;

            switch (step)
            {
                //第一步 欢迎页
                case 1:
                    // On failure the error panel and Cancel button set by initConfig stay, and no
                    // other control is shown.
                    if (!initConfig())
                        return;

                    labContent.Content = "AutoCAD版本信息如下";
                    boxVersion.Visibility = Visibility.Visible;

                    btnInstall.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;

                    // While acad runs, a warning replaces the install and version checks. Install
                    // still shows, and BtnInstall_Click repeats the check.
                    if (checkProcess())
                    {
                        boxErrorText.Content = "请先关闭AutoCAD应用程序，再进行本软件安装。";
                        boxError.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // When PackageContents.xml is present, Install is relabelled 更新 and
                        // Uninstall appears.
                        if (checkInstall())//已经安装，显示卸载按钮
                        {
                            btnUnstall.Visibility = Visibility.Visible;
                            btnInstall.Content = "更新";

                            boxInfo.Visibility = Visibility.Visible;
                        }
                        // 检查版本支持
                        var versionFileName = GetSafeVersionFileName();
                        // When no package exists for the detected version, Install is disabled.
                        if (string.IsNullOrEmpty(versionFileName))
                        {
                            boxErrorText.Content = $"本插件暂不支持您的AutoCAD版本({AcadConfig.ProductNameGlob})，您可发送反馈邮件至：service@vendor.example";
                            boxError.Visibility = Visibility.Visible;
                            btnInstall.IsEnabled = false;
                        }
                    }
                    // The start record is sent each time step 1 gets past initConfig.
                    HttpUtil.AddRecord("安装-程序启动(" + AcadConfig.ProductName + ")", uuid, tokenConfig);
                    break;

                //第二步 正在安装
                case 2:
                    labContent.Content = "正在安装 料表转化工具";
                    // Finish is shown but disabled during install and uninstall, and it is enabled
                    // in steps 3 and 5.
                    btnCompelete.IsEnabled = false;
                    btnCompelete.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    labProcess.Visibility = Visibility.Visible;
                    proBar.Visibility = Visibility.Visible;

                    break;

                //第三步 安装完成
                case 3:
                    labContent.Content = "料表转化工具 安装完成，感谢您的支持！";
                    btnCompelete.Visibility = Visibility.Visible;
                    btnCompelete.IsEnabled = true;

                    break;

                //第四步 正在卸载
                case 4:
                    labContent.Content = "正在卸载 料表转化工具";
                    btnCompelete.IsEnabled = false;
                    btnCompelete.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    labProcess.Visibility = Visibility.Visible;
                    proBar.Visibility = Visibility.Visible;

                    break;

                //第五步 卸载完成
                case 5:
                    labContent.Content = "料表转化工具 卸载完成，感谢您的支持！";
                    btnCompelete.Visibility = Visibility.Visible;
                    btnCompelete.IsEnabled = true;

                    break;


                //第六步 登录授权
                case 6:
                    labContent.Content = "请登录示例网用户密码";
                    labContent.FontWeight = FontWeights.Bold;

                    btnToken.Visibility = Visibility.Visible;
                    boxLogin.Visibility = Visibility.Visible;
                    // Entering the login step fetches a captcha; after install this case runs
                    // through Dispatcher.Invoke from the worker thread.
                    reloadCode();

                    break;

                default: break;
            }
        }

        /// <summary>
        /// 进度栏百分比更新
        /// </summary>
        /// <param name="percent">0-100</param>
        /// <param name="text">提示文字</param>
        private void setProcess(double percent, string text = null)
        {
            // Each update goes through Dispatcher.Invoke, which waits for the UI thread, so this
            // method can be called from workers; null or empty text leaves the label unchanged.
            proBar.Dispatcher.Invoke(new Action(() => { proBar.Value = percent; }));
            if (!string.IsNullOrEmpty(text))
            {
                labProcess.Dispatcher.Invoke(new Action(() => { labProcess.Content = text; }));
            }
        }

        /// <summary>
        /// 获取配置文件路径
        /// </summary>
        /// <returns></returns>
        private string getConfigFilePath(string pluginDir = "")
        {
            // An empty argument means the bundle folder of the detected version. Example: P gives
            // P\PackageContents.xml.
            if (string.IsNullOrEmpty(pluginDir))
                pluginDir = getPluginDir();

            return pluginDir + "\\PackageContents.xml";
        }

        /// <summary>
        /// 获取安装目录
        /// </summary>
        /// <returns></returns>
        private string getPluginDir()
        {
            var acadLocation = AcadConfig.AcadLocation;
            // This tries %ProgramFiles%, then Program Files on the system drive, then Program
            // Files (x86), each with the ApplicationPlugins subpath. If none exists, the last path
            // is created. Example: system directory C:\Windows\system32 gives root C:\.
            var rootPath = Environment.GetEnvironmentVariable("ProgramFiles") + @"\Autodesk\ApplicationPlugins";
            if (!Directory.Exists(rootPath))
            {
                rootPath = Directory.GetDirectoryRoot(Environment.SystemDirectory) + @"Program Files\Autodesk\ApplicationPlugins";
            }
            if (!Directory.Exists(rootPath))
            {
                rootPath = Directory.GetDirectoryRoot(Environment.SystemDirectory) + @"Program Files (x86)\Autodesk\ApplicationPlugins";
            }
            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }
            if (!Directory.Exists(rootPath))
            {
                throw new Exception("应用程序安装目录不存在：" + rootPath);
            }
            
            var fileName = GetSafeVersionFileName();
            // Example: version file name N gives root\GarriNiaTools_N.bundle, and an empty name
            // gives GarriNiaTools_.bundle.
            return rootPath + $"\\GarriNiaTools_{fileName}.bundle";
        }


        /// <summary>
        /// 下载插件包
        /// </summary>
        private bool downLoadzip(string saveFilePath, string zipFileName)
        {
            try
            {
                // 首先检查当前目录是否有对应的安装包
                string currentDirZip = Environment.CurrentDirectory + "\\" + zipFileName;
                // Local copies are tried before the network: a zip of the same name in the working
                // directory, then one in its tools folder, each copied over saveFilePath.
                if (File.Exists(currentDirZip))
                {
                    log($"使用本地安装包：{currentDirZip}");
                    File.Copy(currentDirZip, saveFilePath, true);
                    return true;
                }
                
                // 检查tools目录下是否有对应版本包
                string toolsDirZip = Environment.CurrentDirectory + "\\tools\\" + zipFileName;
                if (File.Exists(toolsDirZip))
                {
                    log($"使用tools目录安装包：{toolsDirZip}");
                    File.Copy(toolsDirZip, saveFilePath, true);
                    return true;
                }
                
                // 尝试在线下载
                string downloadUrl = $"{InstallConfig.DownLoadBaseUrl}/tools_V{AppInfo.VERSION}/{zipFileName}";
                log($"尝试在线下载：{downloadUrl}");
                
                HttpUtil.Download(saveFilePath, downloadUrl, (size) =>
                {
                    // The percentage is size*100/8388608, with size in bytes. Example: 4194304
                    // bytes received shows 50 and 4096KB.
                    setProcess(size * 100 / 8388608, $"正在下载文件…（{size / 1024}KB）");
                });
                return true;
            }
            catch (Exception exp)
            {
                log($"下载失败：{exp.Message}");
                // The exception is not rethrown; the box is shown and false is returned, so the
                // caller learns of the failure only through the missing file.
                MessageBox.Show($"下载文件错误，请确保：\r\n1. 网络连接正常\r\n2. 或将安装包 {zipFileName} 放在安装程序同目录下\r\n\r\n错误原因：{exp.Message}", "下载错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        /// <summary>
        /// 安装或重新加载用户授权配置
        /// </summary>
        private void loadClientConfig(bool force = false)
        {
            try
            {
                //没有登录的情况下加载
                if (tokenConfig != null && !force)
                {
                    return;
                }
                
                // 安全地加载配置
                try
                {
                    var rootDir = getPluginDir();
                    var fileName = GetSafeVersionFileName();
                    
                    // 只有在有有效版本信息时才尝试加载
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // The file is read only when a version file name exists. A null result
                        // keeps the current config and uuid; a loaded config replaces both.
                        var config = GarriNiaClientConfig.Read(rootDir + "\\" + GarriNiaClientConfig.fileName);
                        if (config != null)
                        {
                            tokenConfig = config;
                            uuid = config.uuid;
                        }
                    }
                }
                catch (Exception configEx)
                {
                    log($"加载客户端配置失败，将使用默认配置：{configEx.Message}");
                    // 不阻断安装流程，使用默认配置
                }
            }
            catch (Exception exp)
            {
                log($"loadClientConfig异常：{exp.ToString()}");
                // 不重新抛出异常，允许程序继续运行
            }
        }

        /// <summary>
        /// 安全的日志输出方法，避免日志系统失败时影响主流程
        /// </summary>
        private void log(string exp)
        {
            try
            {
                // If LogUtil fails, a timestamped line is appended to PritaVio_Install.log in the
                // temp folder; a second failure is ignored, so log never throws.
                LogUtil.Log(exp);
            }
            catch
            {
                // LogUtil失败时忽略，防止影响主流程
                try
                {
                    // 备用日志方案：直接写入文件
                    var logPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PritaVio_Install.log");
                    System.IO.File.AppendAllText(logPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {exp}\r\n");
                }
                catch
                {
                    // 完全忽略日志错误
                }
            }
        }

        /// <summary>
        /// 安全获取版本文件名，防止静态构造函数异常
        /// </summary>
        private string GetSafeVersionFileName()
        {
            // An empty result, meaning unsupported, is returned as is. Only an exception reaches
            // the fallback below, whose call sits outside any try, so its own exception reaches
            // the caller.
            try
            {
                // 无对应安装包时返回空，由调用方提示版本不支持
                return InstallConfig.GetVersionFileName(AcadConfig.ProductNameGlob, AcadConfig.IsX64);
            }
            catch (Exception exp)
            {
                log($"获取版本文件名失败：{exp.Message}");
            }
            
            // 如果获取异常，使用默认配置
            var defaultVersion = "AutoCAD 2020";
            // The OS bitness is used because the host's bitness could not be read.
            var defaultIsX64 = Environment.Is64BitOperatingSystem;
            
            log($"使用默认版本配置：{defaultVersion}, 64位: {defaultIsX64}");
            return InstallConfig.GetVersionFileName(defaultVersion, defaultIsX64);
        }


        /// <summary>
        /// 上报安装软件数据
        /// </summary>
        private void HttpInstall()
        {
            try
            {
                // The query carries the held config's id, member id, product, token and MAC list.
                // Example: MACs A and B give macs=A,B, and a null list gives macs=.
                string result = HttpUtil.Get($"{GarriNiaClientConfig.URL_INSTALL}?client_id={tokenConfig.uuid}" +
                    $"&member_id={tokenConfig.MemberUid}&product_name={tokenConfig.ProductName}" +
                    $"&macs={(tokenConfig.Macs == null ? "" : String.Join(",", tokenConfig.Macs))}" +
                    $"&token={tokenConfig.Token}");
                // Any failure, including a null tokenConfig, is logged and skipped.
                log("安装软件记录：" + result);
            }
            catch (Exception exp)
            {
                log("在线服务不可用，跳过安装记录：" + exp.ToString());
                // 不影响主安装流程
            }
        }


        /// <summary>
        /// 上报软件卸载
        /// </summary>
        private void HttpUnInstall()
        {
            try
            {
                // Only the client id is reported; failures are logged and skipped.
                string result = HttpUtil.Get($"{GarriNiaClientConfig.URL_UNINSTALL}?client_id={tokenConfig.uuid}");
                log("卸载软件记录：" + result);
            }
            catch (Exception exp)
            {
                log("在线服务不可用，跳过卸载记录：" + exp.ToString());
                // 不影响主安装流程
            }
        }

        #region 辅助方法

        /// <summary>
        /// 判断异常是否属于网络相关错误
        /// </summary>
        /// <param name="exp">异常对象</param>
        /// <returns>true表示网络相关错误</returns>
        private bool IsNetworkRelatedError(Exception exp)
        {
            // 检查异常类型
            if (exp is System.Net.WebException || 
                exp is System.Net.Sockets.SocketException ||
                exp is System.TimeoutException)
            {
                // A WebException, SocketException or TimeoutException at this level counts at
                // once.
                return true;
            }
            
            // 检查错误消息中的关键词
            var message = exp.Message;
            // The keywords cover the offline-mode messages thrown in BtnToken_Click and several
            // Chinese connection-failure phrases, so localized system messages can also match.
            if (message.Contains("启用离线模式") ||
                message.Contains("服务器无响应") ||
                message.Contains("服务器返回数据格式错误") ||
                message.Contains("服务器响应格式异常") ||
                message.Contains("SSL/TLS安全通道") ||
                message.Contains("基础连接已经关闭") ||
                message.Contains("连接超时") ||
                message.Contains("无法连接到远程服务器"))
            {
                return true;
            }
            
            // 递归检查内层异常
            if (exp.InnerException != null)
            {
                // Otherwise the inner exception is checked the same way, so a network exception
                // wrapped at any depth still counts; the walk ends at the first exception without
                // an inner one.
                return IsNetworkRelatedError(exp.InnerException);
            }
            
            return false;
        }

        #endregion
    }
}

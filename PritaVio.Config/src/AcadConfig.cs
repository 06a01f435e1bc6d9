/*
 * Reads the settings of the AutoCAD release selected for the current user from the Windows
 * registry into static properties, and adds or removes a plugin loader entry under that release.
 * Init must run first: it tries the 64-bit registry view and repeats the read with the 32-bit view
 * on any exception. _init finds the release path through two CurVer values under HKEY_CURRENT_USER
 * and keeps it in _regPath. It then reads the release details from that path under
 * HKEY_LOCAL_MACHINE, and AddToReg and DelFromReg reuse the same path.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Collections.Generic;

namespace PritaVio.Config
{
    public static class AcadConfig
    {
        /// <summary>
        /// 操作系统位数
        /// </summary>
        public static bool IsX64 { get; private set; } = false;
        private static string _regPath;
        /// <summary>
        /// AutoCAD注册版本，如 R21.0
        /// </summary>
        public static string RVersion { get; private set; }
        /// <summary>
        /// AutoCAD运行进程名称，如 acad.exe
        /// </summary>
        public static string AcadLocation { get; private set; }
        /// <summary>
        /// AutoCAD发行版本语言，如 CHS
        /// </summary>
        public static string Language { get; private set; }
        /// <summary>
        /// 软件名称
        /// </summary>
        public static string ProductName { get; private set; }
        /// <summary>
        /// 软件注册码
        /// </summary>
        public static string ProductCode { get; private set; }
        /// <summary>
        /// 产品名称
        /// </summary>
        public static string ProductNameGlob { get; private set; }
        /// <summary>
        /// 发行版本
        /// </summary>
        public static string Release { get; private set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public static string SerialNumber { get; private set; }
        /// <summary>
        /// 初始化AutoCAD平台配置
        /// </summary>
        public static void Init()
        {
            IsX64 = false;
            try
            {
                _init(RegistryView.Registry64);
                IsX64 = Environment.Is64BitOperatingSystem;
            }
            catch (Exception)
            {
                // Not wrapped in a try, so a second failure leaves Init with its exception, and
                // properties the earlier attempt already set, such as RVersion, stay set.
                _init(RegistryView.Registry32);
                IsX64 = false;
            }
        }
        private static void _init(RegistryView registryView)
        {
            #region AutoCAD
            // 建立基路径
            var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, registryView).OpenSubKey("SOFTWARE\\Autodesk\\AutoCAD", false);
            if (null == baseKey)
            {
                throw new KeyNotFoundException("查找AutoCAD注册表配置失败");
            }
            var CurVer = baseKey.GetValue("CurVer") as string;

            if (!string.IsNullOrEmpty(CurVer))
            {
                RVersion = CurVer;

                var ACVerKey = baseKey.OpenSubKey(CurVer);

                var CurVer2 = ACVerKey?.GetValue("CurVer") as string;
                ACVerKey?.Close();
                if (!string.IsNullOrEmpty(CurVer2))
                {
                    // Set only when both levels exist: the top CurVer, such as R21.0, names the
                    // release subkey, and that subkey's own CurVer, say A, names one more level,
                    // giving \R21.0\A.
                    _regPath = "\\" + CurVer + "\\" + CurVer2;
                }
            }
            baseKey.Close();
            if (string.IsNullOrEmpty(_regPath))
            {
                throw new KeyNotFoundException("查找AutoCAD注册表配置路径失败");
            }

            string CADKeyName = "SOFTWARE\\Autodesk\\AutoCAD" + _regPath;
            // 在公共项里，取得AutoCAD的安装位置
            var CurVerKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView).OpenSubKey(CADKeyName, false);
            if (CurVerKey == null)
            {
                throw new KeyNotFoundException("查找AutoCAD版本详细信息失败");
            }

            // Each value is read with as string, so a missing value or one of another registry
            // type becomes null instead of throwing.
            AcadLocation = CurVerKey.GetValue("AcadLocation") as string;
            Language = CurVerKey.GetValue("Language") as string;
            ProductName = CurVerKey.GetValue("ProductName") as string;
            ProductCode = CurVerKey.GetValue("ProductCode") as string;
            ProductNameGlob = CurVerKey.GetValue("ProductNameGlob") as string;
            Release = CurVerKey.GetValue("Release") as string;
            SerialNumber = CurVerKey.GetValue("SerialNumber") as string;
            CurVerKey.Close();

            // When ProductNameGlob is absent, the last path segment of AcadLocation stands in; for
            // C:\Apps\AutoCAD 2020 that is AutoCAD 2020, and a location ending in a backslash
            // gives an empty string.
            if (string.IsNullOrEmpty(ProductNameGlob) && !string.IsNullOrEmpty(AcadLocation))
            {
                var cadLocationArray = AcadLocation.Split('\\');
                ProductNameGlob = cadLocationArray.Last();
            }



            #endregion


        }

        /// <summary>
        /// Depends on _regPath from Init; without it the null concatenates away and the path
        /// becomes SOFTWARE\Autodesk\AutoCAD\Applications. CreateSubKey opens GarriNiaTools if it
        /// already exists. If the Applications key is missing, OpenSubKey returns null and the next
        /// call throws, which the catch rewraps.
        /// </summary>
        public static void AddToReg(string filePath)
        {
            try
            {
                var key = Registry.LocalMachine
                  .OpenSubKey("SOFTWARE\\Autodesk\\AutoCAD" + _regPath + "\\Applications", true);

                var key2 = key.CreateSubKey("GarriNiaTools");

                key2.SetValue("DESCRIPTION", AppInfo.APPNAME, RegistryValueKind.String);
                // The three flags are combined with bitwise OR into 14 and stored as a DWORD.
                key2.SetValue("LOADCTRLS", 2 | 4 | 8, RegistryValueKind.DWord);
                key2.SetValue("LOADER", filePath, RegistryValueKind.String);
                key2.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                key2.Close();
                key.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("创建注册表失败：" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Every failure is swallowed, so a missing entry, a missing Applications key or a denied
        /// write all return silently.
        /// </summary>
        public static void DelFromReg()
        {
            try
            {
                var name = "GarriNiaTools";

                var key = Registry.LocalMachine
                  .OpenSubKey("SOFTWARE\\Autodesk\\AutoCAD" + _regPath + "\\Applications", true);
                key.DeleteSubKeyTree(name);
            }
            catch
            {
            }
        }


        private static Dictionary<string, string> _SpecialCharacter;
        /// <summary>
        /// Built once on first read and then shared. Dictionary string keys compare
        /// case-sensitively by default, which is why each percent code is listed in both lower and
        /// upper case with the same symbol.
        /// </summary>
        public static Dictionary<string, string> SpecialCharacter
        {
            get
            {
                if (_SpecialCharacter == null)
                {
                    _SpecialCharacter = new Dictionary<string, string>();
                    _SpecialCharacter.Add("%%d", "°");// °
                    _SpecialCharacter.Add("%%p", "±");
                    _SpecialCharacter.Add("%%c", "∅");//Φ   %%c  ⌀
                    _SpecialCharacter.Add("%%D", "°");
                    _SpecialCharacter.Add("%%P", "±");
                    _SpecialCharacter.Add("%%C", "∅");
                }
                return _SpecialCharacter;
            }
        }
    }
}

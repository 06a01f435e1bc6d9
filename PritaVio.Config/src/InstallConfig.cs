/*
 * Maps an AutoCAD product name to the short version tag used to name an install package, next to
 * fixed addresses for version checks, downloads and accounts. GetVersionFileName fills its lookup
 * table on first call and keeps only the text before the first hyphen. It appends _32 for 32-bit
 * systems and then the optional extension, and returns null for names it does not know.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PritaVio.Config
{
    public class InstallConfig
    {

        /// <summary>
        /// Filled once by GetVersionFileName; Mechanical and plain names of the same year map to
        /// the same tag.
        /// </summary>
        private static Dictionary<string, string> versions;
        /// <summary>
        /// 官网获取最新版本接口
        /// </summary>
        public const string VersionUrl = "http://vendor.example/cad/home/version";

        /// <summary>
        /// 官网获取最早版本接口
        /// </summary>
        public const string VersionFirstUrl = "http://vendor.example/cad/home/versionfirst";
        /// <summary>
        /// 官网首页
        /// </summary>
        public const string SiteHomeUrl = "http://vendor.example/cad/";
        /// <summary>
        /// 官网历史软件下载
        /// </summary>
        public const string SiteHistoryUrl = "http://vendor.example/cad/Home/Versions";
        /// <summary>
        /// 官网帮助文档
        /// </summary>
        public const string SiteHelpUrl = "https://vendor.example/cad/Home/Help";

        /// <summary>
        /// 安装包下载目录
        /// </summary>
        public const string DownLoadBaseUrl = "http://vendor.example/cad/files";

        /// <summary>
        /// 统计
        /// </summary>
        public const string WebStaisticsUrl = "http://api-base-mall.vendor.example/recorder/load";

        public const string RegisterUrl = "https://www.vendor.example/register";

        public const string FindPwdUrl = "https://www.vendor.example/find-password";

        public static string GetVersionFileName(string shortName, bool isX64, string ext =null)
        {
            #region 版本列表
            if (versions == null)
            {
                versions = new Dictionary<string, string>();
                versions.Add("AutoCAD Mechanical 2012", "v2012");
                versions.Add("AutoCAD Mechanical 2013", "v2013");
                versions.Add("AutoCAD Mechanical 2014", "v2014");
                versions.Add("AutoCAD Mechanical 2015", "v2015");
                versions.Add("AutoCAD Mechanical 2016", "v2016");
                versions.Add("AutoCAD Mechanical 2017", "v2017");
                versions.Add("AutoCAD Mechanical 2018", "v2018");
                versions.Add("AutoCAD Mechanical 2019", "v2019");
                versions.Add("AutoCAD Mechanical 2020", "v2020");
                versions.Add("AutoCAD Mechanical 2021", "v2021");
                versions.Add("AutoCAD Mechanical 2022", "v2022");
                versions.Add("AutoCAD Mechanical 2023", "v2023");
                versions.Add("AutoCAD Mechanical 2024", "v2024");
                versions.Add("AutoCAD Mechanical 2025", "v2025");
                versions.Add("AutoCAD 2012", "v2012");
                versions.Add("AutoCAD 2013", "v2013");
                versions.Add("AutoCAD 2014", "v2014");
                versions.Add("AutoCAD 2015", "v2015");
                versions.Add("AutoCAD 2016", "v2016");
                versions.Add("AutoCAD 2017", "v2017");
                versions.Add("AutoCAD 2018", "v2018");
                versions.Add("AutoCAD 2019", "v2019");
                versions.Add("AutoCAD 2020", "v2020");
                versions.Add("AutoCAD 2021", "v2021");
                versions.Add("AutoCAD 2022", "v2022");
                versions.Add("AutoCAD 2023", "v2023");
                versions.Add("AutoCAD 2024", "v2024");
                versions.Add("AutoCAD 2025", "v2025");
            }
            #endregion
            // Null or empty names throw before any lookup, while unknown names only give null.
            if (string.IsNullOrEmpty(shortName))
            {
                throw new Exception("查找安装包名称失败，版本名称为空");
            }
            // Split always yields at least one element, so FirstOrDefault never returns null here;
            // AutoCAD 2020 - Simplified Chinese becomes AutoCAD 2020 after trimming.
            shortName = shortName.Split('-').FirstOrDefault().Trim();
            // Keys must match exactly, including case, so AutoCAD 2026 or autocad 2020 gives null.
            if (versions.ContainsKey(shortName))
            {
                var v = versions[shortName];
                if(!isX64)
                {
                    v += "_32";
                }
                // Concatenating a null ext adds nothing, so v2020 stays v2020, while isX64 false
                // with ext .zip gives v2020_32.zip.
                return v + ext;
            }

            return null;
        }
    }
}

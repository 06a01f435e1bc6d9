/*
 * Holds the plugin's display name, contact details and site addresses, derives its version text
 * from the release list in AppVersions, and appends a tracking query parameter to links. VERSION,
 * VERSIONDATE and both VersionInfo properties read AppVersions.Versions on every call. URL_SPM is
 * computed only once, from VERSION, when the type is initialized. CreateSPMURL chooses between ?
 * and & depending on whether the address already carries a query.
 */
using PritaVio.Config.Model;
using System;
using System.Linq;

namespace PritaVio.Config
{
    /// <summary>
    /// Because URL_SPM has an initializer, initializing this type builds AppVersions.Versions if
    /// nothing else has, and the spm value then stays fixed for the rest of the run.
    /// </summary>
    public static class AppInfo
    {
        /// <summary>
        /// 软件名称
        /// </summary>
        public const string APPNAME = "料表转化工具";
        /// <summary>
        /// 公司网站名称
        /// </summary>
        public const string WEBSITENAME = "样板商城";
        /// <summary>
        /// 版本更新时，此处升级
        /// </summary>
        public static string VERSION
        {
            get
            {
                // Read through VERSIONINFO, so it changes only when the list's last entry changes.
                return VERSIONINFO.Version;
            }
        }
        /// <summary>
        /// 最早版本
        /// </summary>
        public static VersionInfo VERSIONINFOFIRST
        {
            get
            {
                // First() relies on the list being non-empty and returns the entry added first in
                // AppVersions, not the lowest version number.
                return AppVersions.Versions.First();
            }
        }
        /// <summary>
        /// 最新版本
        /// </summary>
        public static VersionInfo VERSIONINFO
        {
            get
            {
                // The current version is whatever was appended last, so a new release entry has to
                // go at the end of the AppVersions list.
                return AppVersions.Versions.Last();
            }
        }
        /// <summary>
        /// 版本日期
        /// </summary>
        public static string VERSIONDATE
        {
            get
            {
                return VERSIONINFO.VersionDate;
            }
        }
        public static string URL_UPDATE
        {
            get
            {
                return "http://vendor.example/cad/";
            }

        }
        /// <summary>
        /// 帮助QQ
        /// </summary>
        public static string[] QQ_HELP = new string[] { "1000000001" };
        /// <summary>
        /// 公司网站
        /// </summary>
        public const string WEBSITEURL = "https://www.vendor.example";
        /// <summary>
        /// 公司名称
        /// </summary>
        public const string COMPANYNAME = "样例软件公司";
        /// <summary>
        /// 联系邮箱
        /// </summary>
        public const string CONTACTEMAIL = "service@vendor.example";
        /// <summary>
        /// 插件帮助文档地址
        /// </summary>
        public static string URL_HELP
        {
            get
            {
                return "https://vendor.example/cad/Home/Help";
            }
        }
        /// <summary>
        /// 插件版权声明
        /// </summary>
        public const string APP_WARNING = "本计算机程序受著作权法和国际公约的保护，未经授权擅自复制或传播本程序的部分或全部，可能受到严厉的民事及刑事制裁，并将在法律许可的范围内受到最大可能的起诉。";

        /// <summary>
        /// Url统计Key
        /// </summary>
        public static string URL_SPM { get; } = "AUTO_CAD_V" + VERSION;
        /// <summary>
        /// 网站首页
        /// </summary>
        public const string URL_INDEX = AppInfo.WEBSITEURL;
        /// <summary>
        /// 网站首页
        /// </summary>
        public const string URL_GCSBW = "https://vendor.example";

        #region 应用页面
        /// <summary>
        /// 材料价格
        /// </summary>
        public const string URL_METERIAL = AppInfo.WEBSITEURL + "/materials-price";
        /// <summary>
        /// 设备价格
        /// </summary>
        public const string URL_EQUIPS = AppInfo.WEBSITEURL + "/equipment-price";
        /// <summary>
        /// 综合平台
        /// </summary>
        public const string URL_MARKET = AppInfo.WEBSITEURL + "/supermarket";
        /// <summary>
        /// 现货市场
        /// </summary>
        public const string URL_SPOT = AppInfo.WEBSITEURL + "/spot";
        /// <summary>
        /// 定制厂家
        /// </summary>
        public const string URL_SHOP = AppInfo.WEBSITEURL + "/shop";
        /// <summary>
        /// 询价采购
        /// </summary>
        public const string URL_ENQUIRY = AppInfo.WEBSITEURL + "/enquiry";
        /// <summary>
        /// 仓库市场
        /// </summary>
        public const string URL_STORAGE = AppInfo.WEBSITEURL + "/act";
        /// <summary>
        /// 企业采购-集采清单
        /// </summary>
        public const string URL_BULK_PURCHASE = AppInfo.WEBSITEURL + "/bulk-purchase";
        /// <summary>
        /// 公开采购-集采清单
        /// </summary>
        public const string URL_COMBINED_PURCHASE = AppInfo.WEBSITEURL + "/combined";
        /// <summary>
        /// 公开采购-采购清单
        /// </summary>
        public const string URL_PUB_PURCHASE = AppInfo.WEBSITEURL + "/enquiry/inquiryList";

        /// <summary>
        /// 采购平台
        /// </summary>
        public const string URL_PURCHASE = "https://cg.vendor.example";

        /// <summary>
        /// 设计工具
        /// </summary>
        public const string URL_DESIGN_TOOL = AppInfo.WEBSITEURL + "/baotools-sheji";
        /// <summary>
        /// 快速选型
        /// </summary>
        public const string URL_RAPID_QUOTATION = AppInfo.WEBSITEURL + "/rapid_quotation";
        /// <summary>
        /// 要料
        /// </summary>
        public const string URL_METAL = AppInfo.WEBSITEURL + "/metal";
        #endregion

        #region 快捷入口
        /// <summary>
        /// 下载图纸
        /// </summary>
        public const string URL_TOOLS = "";
        #endregion


        /// <summary>
        /// Tags a link with the version-based URL_SPM; a null url throws NullReferenceException
        /// from the Contains call below.
        /// </summary>
        public static string CreateSPMURL(string url)
        {
            return CreateSPMURL(url, URL_SPM);
        }
        public static string CreateSPMURL(string url, string spm)
        {
            // A url that already has a query gets &spm= instead of a second ?; with the current
            // list a?id=1 becomes a?id=1&spm=AUTO_CAD_V2.5.2, while URL_SHOP, which has no ?, gets
            // ?spm= appended.
            if (url.Contains("?"))
            {
                return url + "&spm=" + spm;
            }
            return url + "?spm=" + spm;
        }
    }
}

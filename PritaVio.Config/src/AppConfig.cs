using System;
using System.IO;
using PritaVio.Config.Model;

namespace PritaVio.Config
{
    public static class AppConfig
    {
#if DEBUG
        public const bool IsDebug = false;
#else
        public const bool IsDebug = false;
#endif
        /// <summary>
        /// 表格识别中横竖线方向斜率比值
        /// </summary>
        public const double LineDirectionX2Y = 10;
        /// <summary>
        /// 表格内文字距离表格边界的最小文字高度比例
        /// </summary>
        public const double LineMerge2TextHeight = 0.5;
        /// <summary>
        /// 点匹配精度
        /// </summary>
        public const int PointAccuracy = 2;
        /// <summary>
        /// 文档最大线数量
        /// </summary>
        public const int MaxLines = 8000;
        /// <summary>
        /// 解析表格最大线数量-竖线
        /// </summary>
        public const int MaxLinesV = 5000;
        /// <summary>
        /// 解析表格最大线数量-横线
        /// </summary>
        public const int MaxLinesH = 5000;
        /// <summary>
        /// 最小表格宽度比例最小值，过小为噪声
        /// </summary>
        public const double MinBorderPercent = 0.2;

        /// <summary>
        /// 推送采购-采购单接口
        /// </summary>
        public const string URL_PostShopingList = "https://api-buyer-mall.vendor.example/goods/shoping-list/updata?uid={0}&uname={1}&filename={2}";
        /// <summary>
        /// 推送采购-采购单详情接口
        /// </summary>
        public const string URL_ViewShopingList = "https://www.vendor.example/bulk-purchase/list?id={0}";
        /// <summary>
        /// 推送Excel识别结果到官网
        /// </summary>
        public const string URL_PostExcelList = "https://api-base-mall.vendor.example/aliOcr/saveAutoCadExcel";
        public const string URL_PostExcelListPro = "https://api-base-mall.vendor.example/aliOcr/saveAutoCadExcelPro?uid={0}&uname={1}";//含图片版

        public const string URL_EditExcelList = "https://www.vendor.example/autocad-excel-edit?id={0}&uid={1}";//GetIntText_Id

        public const string URL_PostBomExcelList = "https://api-base-mall.vendor.example/aliOcr/saveAutoCadBomExcel?uid={0}&uname={1}&rownum={2}&colnum={3}";//含图片版
        public const string URL_DownBomExcelList = "https://www.vendor.example/bom-excel-download?id={0}";

        /// <summary>
        /// 获取客户端ID
        /// </summary>
        public static string ClientID
        {
            get
            {
                if (!string.IsNullOrEmpty(AcadConfig.ProductCode))
                {
                    return AcadConfig.ProductCode;
                }
                var currDir = Environment.CurrentDirectory;
                var cfgFile = currDir + "/GarriNiaClient.config";
                if (System.IO.File.Exists(cfgFile))
                {
                    return System.IO.File.ReadAllText(cfgFile);
                }
                else
                {
                    var uuid = Guid.NewGuid().ToString().ToUpper();
                    System.IO.File.WriteAllText(cfgFile, uuid);
                    return uuid;
                }
            }
        }
        /// <summary>
        /// 自动合并相邻和同值的单元格
        /// </summary>
        public static bool AutoMergeCells = true;
        /// <summary>
        /// 自动更新的阈值
        /// </summary>
        public static int UpdatePercent = 5;

    }
}

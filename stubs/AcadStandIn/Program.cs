// Stand-in for an AutoCAD install, which can't be had here. It writes the registry entries that
// an install leaves and that PritaVio.Config.AcadConfig reads; it is not AutoCAD and does nothing more.
using System;
using Microsoft.Win32;

namespace AcadStandIn
{
    public static class Program
    {
        public const string ReleaseKey = "R23.1";
        public const string ProductKey = "ACAD-3001:804";

        /// <summary>
        /// Usage: AcadStandIn.exe ["AutoCAD 2020"]
        /// </summary>
        public static void Main(string[] args)
        {
            var productName = args.Length > 0 ? args[0] : "AutoCAD 2020";
            Register(productName);
            Console.WriteLine("Registered " + productName + " as " + ReleaseKey + "\\" + ProductKey);
        }

        /// <summary>
        /// Lays out the keys as an install of productName leaves them.
        /// </summary>
        public static void Register(string productName)
        {
            using (var user = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Autodesk\\AutoCAD"))
            using (var release = user.CreateSubKey(ReleaseKey))
            {
                user.SetValue("CurVer", ReleaseKey);
                release.SetValue("CurVer", ProductKey);
            }
            using (var product = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Autodesk\\AutoCAD\\" + ReleaseKey + "\\" + ProductKey))
            {
                product.SetValue("AcadLocation", "C:\\Program Files\\Autodesk\\" + productName);
                product.SetValue("Language", "简体中文 (Simplified Chinese)");
                product.SetValue("ProductName", productName + " - 简体中文 (Simplified Chinese)");
                product.SetValue("ProductCode", "{00000000-3001-0000-0000-000000000804}");
                product.SetValue("Release", "23.1.47.0");
                product.SetValue("SerialNumber", "000-00000000");
                product.CreateSubKey("Applications").Close();
            }
        }
    }
}

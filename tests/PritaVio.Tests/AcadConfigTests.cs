/*
 * Checks AcadConfig, InstallConfig, AppConfig and InstallConfigFile against the registry values
 * that AcadStandIn.Program.Register writes for "AutoCAD 2020" under the current-user and
 * local-machine hives. The constructor wipes both AutoCAD trees and registers again before every
 * test, so a test may edit or delete values freely. Because AcadConfig keeps what it reads in
 * static properties, each test changes the registry first and only then calls AcadConfig.Init.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using PritaVio.Config;
using PritaVio.SetupW;
using Xunit;

namespace PritaVio.Tests
{
    /// <summary>
    /// AcadConfig is static, so every test that touches it stays in this one class (one collection).
    /// Each test starts from the keys that the AutoCAD stand-in lays out.
    /// </summary>
    public class AcadConfigTests
    {
        /// <summary>
        /// Local-machine path of the product key, built from the same constants Register uses, so
        /// the path and the written keys always agree.
        /// </summary>
        const string ProductPath = "SOFTWARE\\Autodesk\\AutoCAD\\" + AcadStandIn.Program.ReleaseKey + "\\" + AcadStandIn.Program.ProductKey;

        public AcadConfigTests()
        {
            // xUnit makes a new instance for each test, so this runs before every test; clearing
            // first keeps values from an earlier test, such as a deleted ProductCode, an added
            // ProductNameGlob or an Applications entry, from leaking in.
            DeleteAutoCadKeys();
            AcadStandIn.Program.Register("AutoCAD 2020");
        }

        static void DeleteAutoCadKeys()
        {
            // Passing false makes a missing tree a no-op instead of an ArgumentException, so the
            // first test on a clean machine still runs.
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Autodesk\\AutoCAD", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Autodesk\\AutoCAD", false);
        }

        static void SetProductValue(string name, string value)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ProductPath, true))
            {
                // A null value removes the named value instead of writing one; the key is opened
                // writable, and it exists only because the constructor's Register made it.
                if (value == null) key.DeleteValue(name);
                else key.SetValue(name, value);
            }
        }

        [Fact]
        public void Init_ReadsTheInstalledRelease()
        {
            AcadConfig.Init();

            Assert.Equal("R23.1", AcadConfig.RVersion);
            Assert.Equal("AutoCAD 2020 - 简体中文 (Simplified Chinese)", AcadConfig.ProductName);
            Assert.Equal("简体中文 (Simplified Chinese)", AcadConfig.Language);
            Assert.Equal("C:\\Program Files\\Autodesk\\AutoCAD 2020", AcadConfig.AcadLocation);
            Assert.Equal("{00000000-3001-0000-0000-000000000804}", AcadConfig.ProductCode);
            // No ProductNameGlob value is registered here, and the expected name matches the last
            // folder of AcadLocation.
            Assert.Equal("AutoCAD 2020", AcadConfig.ProductNameGlob);
            Assert.Equal("v2020", InstallConfig.GetVersionFileName(AcadConfig.ProductNameGlob, AcadConfig.IsX64));
        }

        [Fact]
        public void Init_PrefersTheProductNameGlobValueToTheLocation()
        {
            // Register writes no ProductNameGlob value, so adding one here shows that a stored
            // value wins over the name taken from the location.
            SetProductValue("ProductNameGlob", "AutoCAD Mechanical 2020");

            AcadConfig.Init();

            Assert.Equal("AutoCAD Mechanical 2020", AcadConfig.ProductNameGlob);
        }

        [Fact]
        public void Init_WithoutAutoCadKeys_Throws()
        {
            DeleteAutoCadKeys();

            // With both trees gone, Init is expected to throw KeyNotFoundException; the example
            // program reports any such exception as AutoCAD not detected.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => AcadConfig.Init());
        }

        [Fact]
        public void AddToReg_WritesTheLoaderKey_AndDelFromRegRemovesIt()
        {
            AcadConfig.Init();
            // The add-in entry is expected under the product's Applications subkey, which Register
            // creates empty.
            var appKey = ProductPath + "\\Applications\\GarriNiaTools";

            AcadConfig.AddToReg("C:\\Plugins\\PritaVio.Tools.dll");
            using (var key = Registry.LocalMachine.OpenSubKey(appKey))
            {
                Assert.Equal("料表转化工具", key.GetValue("DESCRIPTION"));
                // The integers come back from GetValue as boxed ints, so they compare equal to the
                // literals 14 and 1.
                Assert.Equal(14, key.GetValue("LOADCTRLS"));
                Assert.Equal("C:\\Plugins\\PritaVio.Tools.dll", key.GetValue("LOADER"));
                Assert.Equal(1, key.GetValue("MANAGED"));
            }

            AcadConfig.DelFromReg();
            Assert.Null(Registry.LocalMachine.OpenSubKey(appKey));
        }

        [Fact]
        public void ClientID_IsTheProductCode_ElseAStoredUuid()
        {
            AcadConfig.Init();
            Assert.Equal(AcadConfig.ProductCode, AppConfig.ClientID);

            // Removing ProductCode and running Init again sends ClientID to its fallback, a GUID
            // kept in GarriNiaClient.config in the current directory.
            SetProductValue("ProductCode", null);
            AcadConfig.Init();
            var cfgFile = Path.Combine(Environment.CurrentDirectory, "GarriNiaClient.config");
            // Deleting the file first keeps an id left by an earlier run from being picked up.
            File.Delete(cfgFile);
            try
            {
                var id = AppConfig.ClientID;
                Assert.True(Guid.TryParse(id, out _));
                // A second read giving the same id shows the GUID is stored and reused, not made
                // anew on each read.
                Assert.Equal(id, AppConfig.ClientID);
            }
            finally
            {
                File.Delete(cfgFile);
            }
        }

        [Fact]
        public void CreatePluginConfig_WritesTheBundleManifestForTheRelease()
        {
            AcadConfig.Init();
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                new InstallConfigFile().CreatePluginConfig(file, "v2020");

                var doc = new XmlDocument();
                doc.Load(file);
                var runtime = doc.SelectSingleNode("/ApplicationPackage/Components/RuntimeRequirements");
                Assert.Equal(AcadConfig.IsX64 ? "Win64" : "Win32", runtime.Attributes["OS"].Value);
                // Both series bounds are expected to equal RVersion, here R23.1.
                Assert.Equal("R23.1", runtime.Attributes["SeriesMin"].Value);
                Assert.Equal("R23.1", runtime.Attributes["SeriesMax"].Value);
                var entry = doc.SelectSingleNode("/ApplicationPackage/Components/ComponentEntry");
                // The module path joins the fixed folder GarriNiaTools, the package name passed in
                // and the dll name.
                Assert.Equal("./GarriNiaTools/v2020/PritaVio.Tools.dll", entry.Attributes["ModuleName"].Value);
            }
            finally
            {
                File.Delete(file);
            }

            // The target sits in a folder that was never created, so the write fails; the
            // IOException is expected back wrapped in a plain Exception with a fixed message.
            var ex = Assert.Throws<Exception>(() => new InstallConfigFile().CreatePluginConfig(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "PackageContents.xml"), "v2020"));
            Assert.Equal("创建配置文件出错", ex.Message);
            Assert.IsAssignableFrom<IOException>(ex.InnerException);
        }
    }
}

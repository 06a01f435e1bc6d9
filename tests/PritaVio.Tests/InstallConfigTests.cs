/*
 * Checks how GetVersionFileName maps a product name, bitness and optional extension to a package
 * name, and how it fails on an empty name.
 */
using System;
using PritaVio.Config;
using Xunit;

namespace PritaVio.Tests
{
    public class InstallConfigTests
    {
        /// <summary>
        /// Only the part before " - " counts; 32-bit adds _32, an extension is appended as given,
        /// and a release without a package gives null.
        /// </summary>
        [Theory]
        [InlineData("AutoCAD 2020 - 简体中文 (Simplified Chinese)", true, null, "v2020")]
        [InlineData("AutoCAD Mechanical 2018", false, null, "v2018_32")]
        [InlineData("AutoCAD 2025", true, ".zip", "v2025.zip")]
        [InlineData("AutoCAD 2010", true, ".zip", null)]
        public void GetVersionFileName_LooksUpTheReleaseBeforeTheDash(string name, bool isX64, string ext, string expected)
        {
            Assert.Equal(expected, InstallConfig.GetVersionFileName(name, isX64, ext));
        }

        [Fact]
        public void GetVersionFileName_WithoutAName_Throws()
        {
            // An empty name throws a plain Exception with a fixed message instead of giving null.
            var ex = Assert.Throws<Exception>(() => InstallConfig.GetVersionFileName("", true));
            Assert.Equal("查找安装包名称失败，版本名称为空", ex.Message);
        }
    }
}

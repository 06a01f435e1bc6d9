/*
 * Covers the small helpers: the daily log file, the version list and current version, SPM tagging
 * of links, MD5 hex strings and UTF-8 Base64.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using PritaVio.Config;
using PritaVio.Config.Utils;
using Xunit;

namespace PritaVio.Tests
{
    public class UtilTests
    {
        [Fact]
        public void Log_AppendsATimeStampedLineToTheDaysFile()
        {
            var marker = Guid.NewGuid().ToString();

            LogUtil.Log(marker);

            // The log file is expected next to the assembly, one file per local date.
            var file = Path.Combine(Path.GetDirectoryName(typeof(LogUtil).Assembly.Location), "AutoCAD.GarriNiaTools." + DateTime.Now.ToString("yyyyMMdd") + ".log");
            var line = File.ReadAllLines(file).Single(l => l.EndsWith("] " + marker));
            // Each line opens with '[' and a 23-character stamp: 19 characters for date and time,
            // a space, then 3 for milliseconds.
            Assert.True(DateTime.TryParseExact(line.Substring(1, 23), "yyyy-MM-dd HH:mm:ss fff", null, System.Globalization.DateTimeStyles.None, out _));
        }

        [Fact]
        public void Versions_NewestIsTheVersion_AndIndexesRunFromOne()
        {
            var versions = AppVersions.Versions;

            // Indexes must run 1, 2, … Count in list order, and the last entry is the current
            // version.
            Assert.Equal(Enumerable.Range(1, versions.Count), versions.Select(v => v.Index));
            Assert.Same(versions.Last(), AppInfo.VERSIONINFO);
            Assert.Equal(versions.Last().Version, AppInfo.VERSION);
        }

        [Fact]
        public void CreateSPMURL_AddsTheKeyAsQueryOrParameter()
        {
            // Without a key, spm is AUTO_CAD_V plus the version; when the URL already has a query,
            // the parameter is joined with & instead of ?.
            Assert.Equal("http://host/a?spm=AUTO_CAD_V" + AppInfo.VERSION, AppInfo.CreateSPMURL("http://host/a"));
            Assert.Equal("http://host/a?b=1&spm=k", AppInfo.CreateSPMURL("http://host/a?b=1", "k"));
        }

        [Fact]
        public void GetMD5String_IsUpperCaseHex_AndEmptyForNoText()
        {
            // "abc" gives the standard MD5 test value in upper-case hex, while empty and null give
            // an empty string instead of a hash.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Util.GetMD5String("abc"));
            Assert.Equal("", MD5Util.GetMD5String(""));
            Assert.Equal("", MD5Util.GetMD5String(null));
        }

        [Fact]
        public void Base64_EncodesUtf8_AndDecodesBack()
        {
            // The two Chinese characters are six UTF-8 bytes, which encode to eight Base64
            // characters with no padding.
            Assert.Equal("5paZ6KGo", Base64Utils.Base64Encode("料表"));
            Assert.Equal("料表", Base64Utils.Base64Decode(Encoding.UTF8, "5paZ6KGo"));
            Assert.Equal("料表", new Base64Utils().Base64Decode(new Base64Utils().Base64Code("料表")));
        }
    }
}

/*
 * Tests ZipUtil with SharpZipLib archives. A folder packed with a password unpacks intact, Chinese
 * text included, and packing one file adds just that entry, even when similar names lie beside it.
 */
using System;
using System.IO;
using System.Linq;
using PritaVio.SetupW;
using Xunit;

namespace PritaVio.Tests
{
    public class ZipUtilTests
    {
        [Fact]
        public void ZipToDir_UnpacksAPackageIntoAFolder()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var source = Directory.CreateDirectory(Path.Combine(root, "source")).FullName;
            // target is never created here, so ZipToDir itself has to make it.
            var target = Path.Combine(root, "target");
            var zip = Path.Combine(root, "v2020.zip");
            try
            {
                File.WriteAllText(Path.Combine(source, "PritaVio.Tools.dll"), "tools");
                File.WriteAllText(Path.Combine(source, "readme.txt"), "说明");
                // The archive is written beside source, not inside the folder being packed, and
                // the same password is used for packing and unpacking.
                ZipUtil.DirToZip(source, zip, "secret");

                ZipUtil.ZipToDir(target, zip, "secret");

                Assert.Equal("tools", File.ReadAllText(Path.Combine(target, "PritaVio.Tools.dll")));
                // WriteAllText and ReadAllText both default to UTF-8, so this checks that the
                // Chinese text survives byte for byte.
                Assert.Equal("说明", File.ReadAllText(Path.Combine(target, "readme.txt")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void FileToZip_PacksOnlyTheNamedFile()
        {
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var zip = Path.Combine(root, "out.zip");
            try
            {
                // The decoys contain the target name with a prefix or suffix, and all names have
                // parentheses, so a substring or pattern match would also pick them up.
                File.WriteAllText(Path.Combine(root, "plan (1).txt"), "1");
                File.WriteAllText(Path.Combine(root, "old plan (1).txt"), "0");
                File.WriteAllText(Path.Combine(root, "plan (1).txt.bak"), "0");
                ZipUtil.FileToZip(zip, Path.Combine(root, "plan (1).txt"), null);

                using (var file = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip))
                {
                    // Exactly one entry is expected, named by the file name alone without its
                    // folder.
                    Assert.Equal(new[] { "plan (1).txt" }, file.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name));
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}

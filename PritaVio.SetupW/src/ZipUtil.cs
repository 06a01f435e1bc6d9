using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Text.RegularExpressions;

namespace PritaVio.SetupW
{
   class ZipUtil
   {
      /// <summary>
      /// recurse is false and the filter matches the escaped file name alone, so only that one
      /// file is packed.
      /// </summary>
      public static void FileToZip(string zipFilePath,string FilePath, string ZipPWD)
      {
         FileInfo fi = new FileInfo(FilePath);
         string FileName = fi.Name;
         string FileDir = fi.DirectoryName;

         FastZip fs = new FastZip();

         fs.Password = ZipPWD;
         fs.CreateZip(zipFilePath, FileDir, false, @"(^|[\\/])" + Regex.Escape(FileName).Replace(";", @"\;") + "$");
      }

      public static void DirToZip(string DirPath,string ZipPath, string ZipPWD)
      {
         FastZip fs = new FastZip();

         fs.Password = ZipPWD;
         // A null filter packs every top-level file of DirPath. Subfolders are skipped because
         // recurse is false.
         fs.CreateZip(ZipPath, DirPath, false, null);

      }

      public static void ZipToDir(string DirPath,string ZipPath,string ZipPWD)
      {

         FastZip fs = new FastZip();

         fs.Password = ZipPWD;
         fs.ExtractZip(ZipPath, DirPath, null);
      }
   }
}

using System;

namespace PritaVio.Config.Example
{
    /// <summary>
    /// Detects AutoCAD as the installer does, names the add-in package for it and, given a
    /// licence file, tells whether it holds a valid licence.
    /// Usage: PritaVio.Config.Example.exe [licence file]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                AcadConfig.Init();
            }
            catch (Exception ex)
            {
                Console.WriteLine("AutoCAD not detected: " + ex.Message);
                return 1;
            }
            Console.WriteLine("Product:  " + AcadConfig.ProductName);
            Console.WriteLine("Release:  " + AcadConfig.RVersion + " (" + AcadConfig.Release + ")");
            Console.WriteLine("Language: " + AcadConfig.Language);
            Console.WriteLine("Location: " + AcadConfig.AcadLocation);
            Console.WriteLine("Platform: " + (AcadConfig.IsX64 ? "64-bit" : "32-bit"));

            var package = InstallConfig.GetVersionFileName(AcadConfig.ProductNameGlob, AcadConfig.IsX64);
            Console.WriteLine("Package:  " + (package ?? "none, this release is not supported"));

            if (args.Length > 0)
            {
                var licence = GarriNiaClientConfig.Read(args[0]);
                Console.WriteLine("Licence:  " + (licence == null ? "not valid" : "valid, for " + licence.MemberUName));
            }
            return 0;
        }
    }
}

/*
 * Describes one release: its version text, date, a visibility flag that defaults to true, change
 * notes and three download paths. The parameterless constructor leaves version and paths null so
 * they can be filled property by property. The other constructor derives all three paths from the
 * version string.
 */
using System;
using System.Collections.Generic;
namespace PritaVio.Config.Model
{
    public class VersionInfo
    {
        public int Index { get; set; }

        public string Version { get; set; }
        public string VersionDate { get; set; }
        public bool Show { get; set; } = true;
        public string DownloadDir { get; set; }
        public string DownloadDirOnline { get; set; }
        public string DownloadDirTools { get; set; }
         

        /// <summary>
        /// Starts as an empty list, so notes can be added without a null check.
        /// </summary>
        public List<string> Detials { get; set; } = new List<string>();

        public VersionInfo() { }

        /// <summary>
        /// Builds the download paths from the version, for example "2.1" gives
        /// "files/GarriNiaTools_V2.1.zip", "files/GarriNiaTools_V2.1_online.zip" and
        /// "files/tools_V2.1".
        /// </summary>
        public VersionInfo(string version, string verDate, bool show = true)
        {
            this.Version = version;
            this.DownloadDir = "files/GarriNiaTools_V" + version + ".zip";
            this.DownloadDirOnline = "files/GarriNiaTools_V" + version + "_online.zip";
            this.DownloadDirTools = "files/tools_V" + version;

            this.VersionDate = verDate;
            this.Show = show;
        }
    }
}

// Stand-in for the maker's Licensing and ampLicensing libraries: it always refuses (no licence is active, no feature is supported), written from src/'s callers.
using System;
using System.Globalization;
using System.IO;
using ILStandardLIB;

namespace Licensing
{
    /// <summary>
    /// The licence state. Nothing is licensed: IsActive and FeatureSupported are false and there is
    /// no product information.
    /// </summary>
    public class LicenseController
    {
        public const string dwg = "dwg";

        public static LicenseController LicCtrl { get; } = new LicenseController();
        public static bool IsActive { get { return false; } }
        public static bool FeatureSupported(string feature) { return false; }

        public ProductInfo PrdctInfo { get { return null; } }
        public bool IsAMPProduct { get { return false; } }
        public bool IsTrial { get { return false; } }
    }

    public class ProductInfo
    {
        public string SerialNumber { get; set; }
        public ServerMachineLicensing ServerMachineLicensing { get; set; }
    }

    /// <summary>
    /// A licence held on a server machine through a lock file.
    /// </summary>
    public class ServerMachineLicensing
    {
        public string LockFileName { get; set; }
        public bool IsLockFileActive() { return File.Exists(LockFileName); }
        public void RemoveLockFile() { if (File.Exists(LockFileName)) File.Delete(LockFileName); }
    }

    /// <summary>
    /// Usage log: one line per call appended to LogFileName.
    /// </summary>
    public static class ampLicensing
    {
        static string m_LogFileName;

        public static string LogFileName
        {
            get
            {
                return m_LogFileName ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    ilStandardLIB.ApplicationName, "amp.log");
            }
            set { m_LogFileName = value; }
        }

        /// <summary>
        /// Appends "time;code;serial number" (and ";machine;user" when withMachine).
        /// </summary>
        public static void StoreLog(string code, string serialNumber, bool withMachine)
        {
            string line = DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + ";" + code + ";" + serialNumber;
            if (withMachine) line += ";" + Environment.MachineName + ";" + Environment.UserName;
            string dir = Path.GetDirectoryName(LogFileName);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.AppendAllText(LogFileName, line + Environment.NewLine);
        }
    }
}

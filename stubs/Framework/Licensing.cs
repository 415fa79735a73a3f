// Stand-in for the maker's Licensing and ampLicensing libraries: it always refuses (no licence is active, no feature is supported), written from src/'s callers.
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
        public string SerialNumber { get; }
        public ServerMachineLicensing ServerMachineLicensing { get; }
    }

    /// <summary>
    /// A licence held on a server machine through a lock file; there is none (PrdctInfo is null).
    /// </summary>
    public class ServerMachineLicensing
    {
        public bool IsLockFileActive() { return false; }
        public void RemoveLockFile() { }
    }

    /// <summary>
    /// Usage log: its only caller passes PrdctInfo's serial number, and there is no PrdctInfo, so nothing is logged.
    /// </summary>
    public static class ampLicensing
    {
        public static void StoreLog(string code, string serialNumber, bool withMachine)
        {
        }
    }
}

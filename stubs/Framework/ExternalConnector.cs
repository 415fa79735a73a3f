// Stand-in for the maker's ExternalConnector library (registry of the application's extensions): plain working replacement, written from src/'s callers.
using ILVSLib;

namespace ExternalConnector
{
    /// <summary>
    /// No extension registers here, so ilLIB.ExtensionServicesCall reaches none.
    /// </summary>
    public static class ExtensionServices
    {
        public static void Call(extCall call, object prms)
        {
        }
    }
}

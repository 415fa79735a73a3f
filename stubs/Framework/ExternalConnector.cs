// Stand-in for the maker's ExternalConnector library (registry of the application's extensions): plain working replacement, written from src/'s callers.
using System;
using ILVSLib;

namespace ExternalConnector
{
    /// <summary>
    /// Extensions register a handler; ilLIB.ExtensionServicesCall calls every handler in turn.
    /// </summary>
    public static class ExtensionServices
    {
        public static event Action<extCall, object> Handlers;

        public static void Call(extCall call, object prms)
        {
            Action<extCall, object> handlers = Handlers;
            if (handlers != null) handlers(call, prms);
        }
    }
}

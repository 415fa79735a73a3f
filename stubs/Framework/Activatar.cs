// Stand-in for the maker's Activatar library (the program's module kinds): plain working replacement, written from src/'s callers.
namespace Activatar
{
    /// <summary>
    /// The program's modules, as its interfaces name them (2d measurements, rebars, IFC models).
    /// </summary>
    public enum lncModules
    {
        lncNone,
        lncMeasurements2d,
        lncRebars,
        lncIfc
    }
}

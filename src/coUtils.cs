using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace valleNia
{
    public static class coUtils
    {
        /// <summary>
        /// A custom figure whose colours and fill may come from a property object.
        /// </summary>
        public interface IcovdObject
        {
            object PropObject { get; set; }
        }
    }

    /// <summary>
    /// A cell of the calculation tables; registered with the documents as a custom type.
    /// </summary>
    public class vdAlcCell : vdPrimary
    {
    }

    /// <summary>
    /// A calculation table figure; registered with the documents as a custom type.
    /// </summary>
    public class vdAlcTable : vdFigure
    {
    }
}

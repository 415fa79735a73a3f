/*
 * Declares drawing template settings, namely text and arrow sizes, named colors, column-width
 * strings, a scale line width and count/length/area/volume display flags. Its methods apply these
 * settings to VectorDraw primaries, reset defaults, copy from another instance and save through
 * HostServices.
 */
using System.Drawing;
using VectorDraw.Professional.vdObjects;

namespace valleNia
{
    public interface ITemplateParams
    {
        /// <summary>
        /// duTextHeight and duArrowSize are read-only, each paired with a settable TextHeight or
        /// ArrowSize.
        /// </summary>
        double duTextHeight { get; }
        double TextHeight { get; set; }
        double duArrowSize { get; }
        double ArrowSize { get; set; }

        Color AreaSegmentsColor { get; set; }
        Color DimensionsColor { get; set; }
        Color ThumbnailFiguresColor { get; set; }
        Color ThumbnailBackgroundFiguresColor { get; set; }
        Color ThumbnailBackgroundFillColor { get; set; }
        Color MeasurementsColor { get; set; }
        int XLSImageHeight { get; set; }

        void DefineTextHeight(vdPrimary prm, double scale);
        void SetTextHeight(vdPrimary prm);
        /// <summary>
        /// DefineColor has two overloads: this one takes separate pen and fill TemplateColors ids,
        /// and the next copies from a source primary.
        /// </summary>
        void DefineColor(vdPrimary prm, TemplateColors penClrId, TemplateColors fillClrId);
        void DefineColor(vdPrimary prm, vdPrimary prmSource);
        void SetColor(vdPrimary prm);

        void SetDefaults();
        void CopyFrom(ITemplateParams source);
        void SaveParams(HostServices.Services services);
        string MeasuremntsTableColumnWidths { get; set; }
        string WPsTableColumnWidths { get; set; }
        double ScaleLineWidth { get; set; }

        bool ShowCount { get; set; }
        bool ShowLength { get; set; }
        bool ShowArea { get; set; }
        bool ShowVolume { get; set; }
    }

}

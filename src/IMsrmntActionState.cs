using System;
using System.Data;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdCommandLine;
using VectorDraw.Professional.vdPrimaries;

namespace valleNia
{
  // Represents and set of a measurement state in 2d-to-db terms and action state (VectorDraw) terms.
  public interface IMsrmntActionState {
    // 2d-to-db
    DataSet MsrmntDataset { get; set; }
    /// <summary>
    /// Id of the measurement row that the dataset describes.
    /// </summary>
    Guid MsrmntId { get; set; }
    // VectorDraw
    vdDocument Doc { get; set; }
    /// <summary>
    /// Layer of the measurement figures in Doc.
    /// </summary>
    vdLayer Layer { get; set; }
    IProjectDomainExt Proj { get; set; }
    /// <summary>
    /// Runtime type used to rebuild the measurement object on undo.
    /// </summary>
    Type MsrmntType { get; set; }
    string MsrmntDescr { get; set; }
  }
}

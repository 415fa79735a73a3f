/*
 * Plain data holder with no behavior, bundling a controller, a sheet document, drawing and sheet
 * ids, and a black-and-white flag.
 */
using System;
using ILVSLib;

namespace valleNia {
  public class SheetSpecNtfMsg {
    public IMainCtrl DocCtrl { get; set; }
    public VectorDraw.Professional.vdObjects.vdDocument SheetDoc { get; set; }
    public Guid DrawingId { get; set; }
    public Guid SheetId { get; set; }
    public bool InBW { get; set; }
  }
}

using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;


namespace valleNia
{
  public static class vdPointExt
  {
    /// <summary>
    /// Gets a temporary point from the user.
    /// </summary>
    /// <param name="doc">The document.</param>
    /// <param name="toolTip">The tool tip (optional).</param>
    /// <returns>The user's point.</returns>
    public static gPoint GetTempPoint(this vdDocument doc, string toolTip = null)
    {
      try
      {
        // The tooltip is cleared in finally only if one was set, so a cancelled pick or an
        // exception also restores it.
        if (!string.IsNullOrEmpty(toolTip)) doc.ToolTipText = toolTip;
        if (doc.CommandAction.CmdPoint("USER"))
        {
          // CmdPoint adds the picked point as the last entity in the active layout; it is read
          // there and then deleted, so only its coordinates remain.
          vdPoint userPoint = (vdPoint)doc.ActiveLayOut.Entities[doc.ActiveLayOut.Entities.Count - 1];
          userPoint.Invalidate();
          userPoint.Deleted = true;
          userPoint.UpdateEx();
          return userPoint.InsertionPoint;
        }
      }
      finally
      {
        if (!string.IsNullOrEmpty(toolTip)) doc.ToolTipText = "";
      }
      return null;
    }
  }
}

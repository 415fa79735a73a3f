using System;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdCommandLine;


namespace valleNia
{
  // Models a pair of a measurement (IMsrmntBase) and an action (IAction) that handles its figures
  //
  // This pair is used to preserve an executable sequence of elements 
  // (e.g. in a stack for function-handled undo)
  public interface IMsrmntActionSet
  {
    /// <summary>
    /// The measurement whose figures Action handles.
    /// </summary>
    IMsrmntBase Msrmnt { get; set; }
    /// <summary>
    /// Replaying the set needs both halves; a set with a null action cannot be executed.
    /// </summary>
    IAction Action { get; set; }
  }
}

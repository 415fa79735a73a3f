using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace valleNia {
  /// <summary>
  /// 2D variant of the tree, bound through MsrmntsTreeNodes.
  /// </summary>
  public interface IMsrmnts2dTree : IMsrmntsTree {
    /// <summary>
    /// Refreshes the node that belongs to the measurement.
    /// </summary>
    void Update(IMsrmntBase msrmnt);
    /// <summary>
    /// Bound list; replacing it rebinds the tree.
    /// </summary>
    BindingList<IMsrmnt2dTreeNode> MsrmntsTreeNodes { get; set; }
    // NB: NOT for Civil Measurements
    List<IMsrmnt2dTreeNode> GetSheetMsrmntsTreeNodes(Guid sheetId);
  }

  // Defines the basic operations that will be supported by any implementation of Measurements Tree,
  // that is the tree that is drawn on the left side of the 2dTo3d window.
  //
  // -Implementations:            List Tree
  // 
  // - Support by VectorDraw:     No
  public interface IMsrmntsTree {
    /// <summary>
    /// clearSheets also empties the loaded sheet list before loading.
    /// </summary>
    void Load(int groupId, bool clearSheets);
    void UpdateDescr<T>(BindingList<T> nodes, Guid id, string descr);
    /// <summary>
    /// Rewrites Pos of the children of parentId to a consecutive order.
    /// </summary>
    void Renumber<T>(BindingList<T> nodes, Guid parentId);
    /// <summary>
    /// Swaps the node with its neighbour; nothing moves at either end of the list.
    /// </summary>
    void Move<T>(BindingList<T> nodes, Guid id, bool moveUp);
    /// <summary>
    /// Appends the node and its descendants to nodesLst and returns that list.
    /// </summary>
    List<IMsrmntTreeNode> GetNodes<T>(BindingList<T> nodes, Guid id, List<IMsrmntTreeNode> nodesLst);
  }
}

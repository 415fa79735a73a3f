using System;
using System.Collections.Generic;
using System.ComponentModel;
using vdIFC;

namespace valleNia {
  public interface IIfcModel {
    // Ifc file root Id
    ulong RootId { get; set; }
    // Model Id in database
    Guid ModelId { get; set; }
    BindingList<IIfcObject> IfcModelTree { get; set; }
    /// <summary>
    /// Builds the tree from the loaded vdIFC component; the tree and type queries below depend on
    /// it having run.
    /// </summary>
    void Load(vdIFCComponent vdIfcComp);
    /// <summary>
    /// visibleNodes holds IFC ids (ulong), the same ids as IIfcObject.Id.
    /// </summary>
    void ApplyFilter(IIfcObject parent, List<ulong> visibleNodes);
    List<IIfcObject> GetIfcElementTypeTree(string ifcType);
    // Tree of the elements that are not decomposed of objects that have a material
    BindingList<IIfcObject> IfcNonElementsTree { get; }
    List<IIfcObjectProp> GetTypeProps(string ifcType);
    List<IIfcObjectProp> GetNumericTypeProps(string ifcType);
    IIfcObjectProp GetProp(string ifcType, string name);

    // Returns true if the Type Property is a calculated one (Supplied or Excavated)
    bool PropIsCalculated(string propName, string ifcType);
    // Returns the value of the Type Property
    string GetPropValue(IIfcObject obj, string grpName, string propName);
    /// <summary>
    /// With elementsOnly set, only objects whose IsElement is true are counted.
    /// </summary>
    BindingList<IIfcObjectType> GroupByType(bool elementsOnly);
    BindingList<IIfcObject> GetIfcTypeTree(string ifcType);
  }
}

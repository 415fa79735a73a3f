using System;

namespace valleNia {
  // Represents the IFC Objects that constitute the IFC Tree
  public interface IIfcObject {
    // Ifc id
    ulong Id { get; set; }
    // Parent id in tree
    ulong ParentId { get; set; }
    // Ifc entity type as declared in database
    string IfcType { get; set; }
    /// <summary>
    /// Name and Description come from the IFC entity and need not be unique.
    /// </summary>
    string Name { get; set; }
    string Description { get; set; }
    // Visibility in IFC tree view
    Nullable<bool> Checked { get; set; }
    // Visibility in IFC model view
    bool IsChecked { get; }
    // True if the object has a material (and not spaces that also pass as elements)
    bool IsElement { get; }
    /// <summary>
    /// Set by filtering; it drives FilteredCount in IIfcObjectType, while Count ignores it.
    /// </summary>
    bool IsFilterHidden { get; set; }
    // External data, e.g. the vdIFC object
    object IfcObjAux { get;  }
    /// <summary>
    /// Returns a separate node, so tree filtering can work on copies without touching the loaded
    /// tree.
    /// </summary>
    IIfcObject Clone();
    /// <summary>
    /// The IFC GlobalId string, as distinct from the numeric Id used for the tree.
    /// </summary>
    string IfcGlobalId { get; }
  }

  // Represents a Property of an object of the IFC tree
  // These properties are usually applied to a whole IFC Type (e.g. IFCBeam)
  public interface IIfcObjectProp {
    // Ifc entity type as declared in database
    string IfcType { get; set; }
    // the name of the property as declared in the excel input
    string Name { get; set; }
    // Settings below determine how the property value is calculated and where it is stored
    // as well as how it is displayed in the  IFC Tree of Materials (right-hand side tn the IFC viewer)

    // STRING, INT, DOUBLE per the declaration in the excel input
    IfcObjectPropType Type { get; set; }
    // INSTANCE - stored with drawing object, TYPE - stored with type property,
    // SUPPLIED, EXCAVATED - calculated rto reinforcement model (1st builds EXCAVATED then SUPPLIED)
    IfcObjectPropSource PropSource { get; set; }

    // Applies to prop value: these values are defined in the excel input and parsed into fields.
    // We don't need to parse it again here, but if the excel is changed we must re-import it
    // to the database and (if needed) adjust the code below

    // AS IS FORMULA
    string PropGroup { get; }
    // AS IS VALUE
    string PropName { get; }
    // STRING NUMBER
    string PropOrder { get; }
  }

  // Used to display a list of ifc types in the left-hand side in the viewer (as opposed to the tree)
  public interface IIfcObjectType {
    /// <summary>
    /// Key for grouping; matches IIfcObject.IfcType.
    /// </summary>
    string IfcType { get; set; }
    // Absolute object count
    int Count { get; set; }
    // Count of visible (as in visible - see IIfcObject::IsFilterHidden) items
    int FilteredCount { get; set; }
    /// <summary>
    /// Selection state in the type list, independent of the per-object Checked flags.
    /// </summary>
    bool IsSelected { get; set; }
  }
}

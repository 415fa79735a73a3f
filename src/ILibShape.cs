using System;
using System.Collections.Generic;
using ILVSLib;
using VectorDraw.Professional.vdObjects;

namespace valleNia {
  // Interface to handle the information that is relevant to the parametric library shapes
  public interface ILibShape {
    // Shape Id, as it appears in the SQLite db
    Guid ShpId { get; set; }
    // Description
    string ShpDescr { get; set; }

    // Parameter Id, Code & Value
    List<ILibShapeParameter> Parameters { get; set; }
    // Formulae Code, Descr & Value
    List<ILibShapeFormula> Formulae { get; set; }

    /// <summary>
    /// Short code of the shape, as opposed to the Guid ShpId.
    /// </summary>
    string ShpCode { get; set; }
    // for instance from palete units to document units
    void AdjustParamsValues(string unit);
    /// <summary>
    /// Parameters as name/value pairs; StoreParamValues takes the same form back.
    /// </summary>
    List<ilNameValue> GetParams();
    System.Drawing.Image GetImage();
    void StoreParamValues(List<ilNameValue> prms);
    /// <summary>
    /// VectorDraw document holding the shape geometry.
    /// </summary>
    vdDocument LibShpDoc { get; set; }
  }

  // Interface to handle the information that is relevant to the parametric library shape formulae
  public interface ILibShapeFormula {
    // Code, e.g.  R2_X0 
    string Code { get; set; }
    // Description, e.g. Horizontal Semi Axes
    string Descr { get; set; }
    // Formula, e.g. =R2_XO
    string Formula { get; set; }
  }

  // Interface to handle the information that is relevant to the parametric library shape inputs
  public interface ILibShapeParameter {
    /// <summary>
    /// Database id of the parameter row.
    /// </summary>
    Guid Id { get; set; }

    // ILVS variable name - arbitrary, e.g. S1_Fi
    string Code { get; set; }
    /// <summary>
    /// Numeric type code of the parameter.
    /// </summary>
    int Type { get; set; }
    double Value { get; set; }
  }
}

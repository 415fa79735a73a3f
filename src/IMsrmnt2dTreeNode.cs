/*
 * Declares the data of one node in the 2D measurements tree: Guid links to parent, sheet, owner,
 * category and custom measurement, display and line-style settings, and 2D quantities such as
 * count, length, area and coefficient. It exposes a PropertyChanged event, and UpdateNode takes a
 * measurement plus its data row to refresh the node.
 */
using System;
using System.ComponentModel;
using System.Data;

namespace valleNia {
  public interface IMsrmnt2dTreeNode {
    event PropertyChangedEventHandler PropertyChanged;
    Guid Id { get; set; }
    Guid ParentId { get; set; }
    Guid SheetId { get; set; }
    Guid OwnerId { get; set; }
    string Descr { get; set; }
    string Code { get; set; }
    int Pos { get; set; }
    int NodeType { get; set; }
    int Clr { get; set; }
    /// <summary>
    /// Visible is an int, unlike Locked, which is a bool.
    /// </summary>
    int Visible { get; set; }
    double Value { get; set; }
    int MsrmntType { get; set; }
    Guid CategId { get; set; }
    Guid CustomMsrmntId { get; set; }
    string Comments { get; set; }
    bool Locked { get; set; }
    int LineWeight { get; set; }
    int LineMode { get; set; }
    double LineWidth { get; set; }
    int LinePosition { get; set; }
    int LineColorTransparency { get; set; }

    void UpdateNode(IMsrmntBase msrmnt, DataRow drMsrmnt);

    // 2D-specific props - start

    string Label { get; set; }

    string Unit { get; set; }

    double Count { get; set; }
    double Length { get; set; }
    double Area { get; set; }
    string Expression { get; set; }
    double Coef { get; set; }

    // 2D-specific props - end
  }
}

using System;
using System.Collections.Generic;
using System.Linq;
using VectorDraw.Professional.vdObjects;

namespace valleNia
{
  /// <summary>
  /// A master figure and a figure that depends on it, by handle, with the data the dependant takes
  /// from the master.
  /// </summary>
  public class DocRelationship
  {
    public ulong MasterHandle { get; set; }
    public ulong DependantHandle { get; set; }
    public Dictionary<RelationshipDataCode, string> Data { get; } = new Dictionary<RelationshipDataCode, string>();
  }

  /// <summary>
  /// The master/dependant figure relationships of a drawing, kept in the document's model XProperties.
  /// </summary>
  public class DocRelationships
  {
    const string xpropName = "DocRelationships";

    public List<DocRelationship> Items { get; } = new List<DocRelationship>();

    /// <summary>
    /// One line a relationship: "master;dependant;code=value;…".
    /// </summary>
    public static DocRelationships Load(vdDocument doc)
    {
      DocRelationships rels = new DocRelationships();
      foreach (string line in doc.Model.GetXPropStr(xpropName).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
      {
        string[] parts = line.Split(';');
        DocRelationship rel = new DocRelationship() { MasterHandle = ulong.Parse(parts[0]), DependantHandle = ulong.Parse(parts[1]) };
        for (int i = 2; i < parts.Length; i++)
        {
          int eq = parts[i].IndexOf('=');
          rel.Data[(RelationshipDataCode)Enum.Parse(typeof(RelationshipDataCode), parts[i].Substring(0, eq))] = Uri.UnescapeDataString(parts[i].Substring(eq + 1));
        }
        rels.Items.Add(rel);
      }
      return rels;
    }

    public void Store(vdDocument doc)
    {
      doc.Model.SetXProp(xpropName, string.Join("\n", Items.Select(r => r.MasterHandle + ";" + r.DependantHandle +
        string.Concat(r.Data.Select(d => ";" + d.Key + "=" + Uri.EscapeDataString(d.Value))))));
    }
  }
}

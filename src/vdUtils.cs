/*
 * Registers three custom table types with a VectorDraw document, adding each to both the activator
 * and the proxy classes; a null document is ignored.
 */
namespace valleNia
{
	using System;

	using VectorDraw.Geometry;
	using VectorDraw.Professional.vdFigures;
	using VectorDraw.Professional.vdObjects; 

	public static class vdUtils
	{
		public static void UpdateCustomObjectsNamespaces(this vdDocument doc)
		{
			if (doc == null)
				return;
			
			doc.Activator.AddType(typeof(vdAlcCell));
			doc.ProxyClasses.Add(typeof(vdAlcCell));
			doc.Activator.AddType(typeof(vdAlcTable));
			doc.ProxyClasses.Add(typeof(vdAlcTable));
			doc.Activator.AddType(typeof(TableCellID));
			doc.ProxyClasses.Add(typeof(TableCellID));
		}
	}
}

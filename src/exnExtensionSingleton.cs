/*
 * Holds default appearance settings for a fixed set of special layers as three parallel arrays,
 * where the same index in each gives one layer's color, linetype name and line weight.
 */
namespace valleNia
{
	using System.Drawing;
	using VectorDraw.Geometry;
	using VectorDraw.Professional.Constants;
	using VectorDraw.Professional.vdFigures;
	using VectorDraw.Professional.vdObjects;
	using VectorDraw.Professional.vdLinetypes;
	using VectorDraw.Professional.CommandLines;
	using VectorDraw.Professional.ArgumentTypes;
	using VectorDraw.Professional.vdTables.LegacyGraphicTables;

	public class exnExtensionSingleton
	{
		/// <summary>
		/// All three arrays have twelve entries, so adding or removing a layer means changing each
		/// array at the same index.
		/// </summary>
		public Color[] SpecialLayerDefaultColor = new Color[] { Color.Empty, Color.Empty, Color.White, Color.Red, Color.White, Color.Blue, Color.Red, Color.Empty, Color.Empty, Color.Empty, Color.Red, Color.Empty };
		public string[] SpecialLayerDefaultLineType = new string[] { "", "", "", "DASHED0", "", "", "", "", "", "DASHED", "", "" };

		/// <summary>
		/// Only index 3 has its own weight, alongside its DASHED0 linetype and red color; every
		/// other entry follows its layer.
		/// </summary>
		public VdConstLineWeight[] SpecialLayerDefaultLineWeight = new VdConstLineWeight[] {	VdConstLineWeight.LW_BYLAYER, 
																							VdConstLineWeight.LW_BYLAYER,
																							VdConstLineWeight.LW_BYLAYER,
																							VdConstLineWeight.LW_100,
																							VdConstLineWeight.LW_BYLAYER,
																							VdConstLineWeight.LW_BYLAYER,
																							VdConstLineWeight.LW_BYLAYER,
																							VdConstLineWeight.LW_BYLAYER,
																							VdConstLineWeight.LW_BYLAYER,
																							VdConstLineWeight.LW_BYLAYER,
																							VdConstLineWeight.LW_BYLAYER,
																							VdConstLineWeight.LW_BYLAYER};
	}
}

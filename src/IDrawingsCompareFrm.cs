/*
 * Declares the three documents a drawings comparison form holds: overlay, original and modified.
 */
namespace valleNia
{
	public interface IDrawingsCompareFrm
	{
		VectorDraw.Professional.vdObjects.vdDocument Overlay { get; set; }
		VectorDraw.Professional.vdObjects.vdDocument Original { get; set; }
		VectorDraw.Professional.vdObjects.vdDocument Modified { get; set; }
	}
}

/*
 * Builds and maintains helper figures that draw a measurement-layer figure as a band of the
 * layer's line width, with arrowheads showing its direction. Execute turns the main figure into a
 * temporary polyline and offsets it by the layer width according to the layer's line position (1
 * left, 2 right, 3 middle). It adds closed band polylines and arrowhead polylines and links them
 * both ways: each helper stores the main figure's layer id, and the main figure collects helper
 * ids in a ';'-separated list. The static helpers follow that link to find, rebuild, delete, move
 * or reverse figures, and call AlcMultilineAction.DoExpand when measurement settings change;
 * temporary polylines are released in finally blocks through ClearTempPolyline.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VectorDraw.Professional.ACAD;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdSelections;

using HostServices;
using ILVSLib;
using System.Data;

namespace valleNia
{
	public class AlcMultiline
	{
		#region private variables
		/// <summary>
		/// Line position codes, compared with MSRMNTLinePosition on the measurement and on the
		/// layer; left bands use a negative offset, right bands a positive one.
		/// </summary>
		private static int xpropMainPlPositionLeft = 1;
		private static int xpropMainPlPositionRight = 2;
		private static int xpropMainPlPositionMiddle = 3;

		/// <summary>
		/// Helper figure kinds stored in amAuxFigType; GetAuxPolylines only picks up kind 1
		/// (bands), so arrowheads (kind 2) are ignored there.
		/// </summary>
		private static int xpropAuxFigTypeLine = 1;
		private static int xpropAuxFigTypeDirection = 2;

		/// <summary>
		/// Arrow legs sit 30 degrees either side of the segment; leg length is 20 percent of the
		/// line width, e.g. width 0.5 gives legs of 0.1.
		/// </summary>
		private static double ArrowAngle = Globals.DegreesToRadians(30.0);
		private static double ArrowLengthToWidth = 20;

		/// <summary>
		/// Set by Execute from the temporary polyline, and used by DrawDirection, AddDirection and
		/// DrawAuxPolyline, so those only work after Execute has set it.
		/// </summary>
		private vdDocument m_Doc;
		private IProjectDomainExt m_Proj;

		private vdFigure m_MainFig;
		#endregion

		#region private methods

		/// <summary>
		/// Reads the main-figure id that helper figures carry; a null figure gives 0, and FigIsAux
		/// treats any nonzero value as a helper.
		/// </summary>
		private static ulong MainPlAlcId(vdFigure fig)
		{
			return fig != null ? MsrmntXProps.GetMsrmntXPropLong(fig, MsrmntXPropsEnum.amMainPl) : 0;
		}

		public static bool FigHasAux(vdFigure fig)
		{
			return !string.IsNullOrEmpty(MsrmntXProps.GetMsrmntXPropStr(fig, MsrmntXPropsEnum.amAuxFigs));
		}

		public static bool FigIsAux(vdFigure fig)
		{
			return MainPlAlcId(fig) != 0;
		}

		/// <summary>
		/// Rects, circles, ellipses, lines and arcs are converted to a new polyline, and lrFigId is
		/// removed from the original so only the copy carries it while work is done; polylines come
		/// back as-is and other figures as null. Callers pass the result to ClearTempPolyline
		/// afterwards.
		/// </summary>
		public static vdPolyline GetTempPolyline(vdFigure fig)
		{
			if (fig is vdRect || fig is vdCircle || fig is vdEllipse || fig is vdLine || fig is vdArc)
			{
				vdPolyline tempPl = fig.ToPolyline(true);
				MsrmntXProps.DeleteMsrmntXProp(fig, MsrmntXPropsEnum.lrFigId);
				fig.UpdateEx();
				return tempPl;
			}
			else
				return fig as vdPolyline;
		}

		/// <summary>
		/// Does something only when a conversion happened (tempPl differs from mainFig): mainFig's
		/// extended properties are replaced by the copy's, which now hold the id and helper list,
		/// and the copy is deleted.
		/// </summary>
		public static void ClearTempPolyline(vdFigure mainFig, vdPolyline tempPl)
		{
			if (mainFig != null && tempPl != null && mainFig != tempPl)
			{
				mainFig.XProperties.RemoveAll();
				mainFig.CopyXProps(tempPl, false);
				mainFig.UpdateEx();
				tempPl.Delete();
				mainFig.Document.ClearEraseItems();
			}
		}

		/// <summary>
		/// Resolves a helper to its main figure through the layer; when the lookup yields null, the
		/// figure itself is returned.
		/// </summary>
		public static vdFigure GetMainFig(vdFigure fig)
		{
			if (fig == null)
				return null;

			vdFigure mainFig = fig.Layer.GetFigByLrFigId(MainPlAlcId(fig));
			return mainFig != null ? mainFig : fig;
		}

		/// <summary>
		/// Helpers are deleted before the figure, while it still carries its id and helper list,
		/// and erased items are purged at the end.
		/// </summary>
		public static void DeleteFig(vdFigure fig)
		{
			vdDocument doc = fig.Document;
			fig.ClearFigureLabels(FigDtlType.amFigData);

			DeleteAuxFigures(fig);

			fig.ShowGrips = false;
			fig.Delete();
			doc.ClearEraseItems();
		}

		/// <summary>
		/// Walks the ';' list, e.g. "12;15" yields 12 then 15, and deletes only figures whose
		/// back-link equals this figure's id. The list is then emptied whatever was found.
		/// </summary>
		public static void DeleteAuxFigures(vdFigure fig)
		{
			if (fig == null)
				return;

			string auxIds = MsrmntXProps.GetMsrmntXPropStr(fig, MsrmntXPropsEnum.amAuxFigs);
			while (!string.IsNullOrEmpty(auxIds))
			{
				// auxIds is passed by ref and shortened on each call, which is what ends the loop.
				string auxId = ILStandardLIB.ilStandardLIB.StrUpToToken(ref auxIds, ";");
				if (!string.IsNullOrEmpty(auxId))
				{
					vdFigure auxFig = fig.Layer.GetFigByLrFigId(Convert.ToUInt32(auxId));
					if (auxFig != null && MsrmntXProps.GetMsrmntXPropLong(auxFig, MsrmntXPropsEnum.amMainPl) == fig.LrFigId())
						auxFig.Delete();
				}
			}
			MsrmntXProps.SetMsrmntXProp(fig, MsrmntXPropsEnum.amAuxFigs, string.Empty);

			fig.Document.ClearEraseItems();
		}

		/// <summary>
		/// Deletes every figure on the layer that carries a nonzero main-figure id; the main
		/// figures keep their helper lists.
		/// </summary>
		public static void ClearLayerAuxFigs(vdLayer lr)
		{
			vdEntities ents = lr.GetReferenceObjects();
			foreach (vdFigure fig in ents)
			if (FigIsAux(fig))
				fig.Delete();

			lr.Document.ClearEraseItems();
		}

		/// <summary>
		/// Returns 2 figures.
		/// </summary>
		public static vdPolyline[] GetAuxPolylines(int mainLinePos, vdFigure mainFig)
		{
			// Returns two slots of new polylines, each holding the offset side of a band, with
			// vertexes that lie on the main curve dropped. Middle position orders the two bands by
			// angle; left fills only slot 1 and right only slot 0, leaving the other null. Null
			// comes back when the figure has no helper list.
			vdPolyline mainPl = null;
			try
			{
				mainPl = GetTempPolyline(mainFig);
				if (mainPl == null)
					return null;

				string auxIds = MsrmntXProps.GetMsrmntXPropStr(mainPl, MsrmntXPropsEnum.amAuxFigs);
				if (string.IsNullOrEmpty(auxIds))
					return null;

				vdPolyline[] auxPls = new vdPolyline[2];
				double angle1 = 0;
				int nAdded = 0;

				while (!string.IsNullOrEmpty(auxIds))
				{
					string auxId = ILStandardLIB.ilStandardLIB.StrUpToToken(ref auxIds, ";");
					vdFigure fig = mainPl.Layer.GetFigByLrFigId(Convert.ToUInt32(auxId));
					// Only band polylines linked back to this main figure count, and a band needs
					// at least two vertexes.
					if (fig is vdPolyline && MsrmntXProps.GetMsrmntXPropInt(fig, MsrmntXPropsEnum.amAuxFigType) == xpropAuxFigTypeLine && MsrmntXProps.GetMsrmntXPropLong(fig, MsrmntXPropsEnum.amMainPl) == mainPl.LrFigId())
					{
						vdPolyline auxPl = fig as vdPolyline;
						if (auxPl == null || auxPl.VertexList.Count < 2)
							continue;

						Vertexes auxPlVxs = new Vertexes(auxPl.VertexList);
						// For an open main the band runs along the main line and then back along
						// the reversed offset, so the reversed copy starts at the offset point
						// nearest the main start.
						ReversePolylineVertexes(auxPlVxs, false);
						
						// The angle at main vertex 0 between vertex 1 and that offset start is
						// only compared between bands, so the side with the smaller angle lands in
						// slot 0.
						double angle2 = Globals.RadiansToDegrees(Globals.FixAngle(Globals.IncludedAngle(mainPl.VertexList[1], mainPl.VertexList[0], auxPlVxs[0])));

						Vertexes vxs = new Vertexes();
						// A closed band keeps its stored order, while an open one uses the
						// reversed copy.
						Vertexes bandVxs = (mainPl.Flag == VdConstPlineFlag.PlFlagCLOSE) ? auxPl.VertexList : auxPlVxs;
						foreach (Vertex vx in bandVxs)
						if (!mainPl.PointOnCurve(vx, true))
							vxs.Add(new Vertex(vx));
						if (vxs.Count > 0)
						{
							vdPolyline newAuxPl = new vdPolyline(mainPl.Document);
							newAuxPl.setDocumentDefaults();
							newAuxPl.VertexList.AddRange(vxs);
							newAuxPl.Flag = mainPl.Flag;
							MsrmntXProps.SetMsrmntXProp(newAuxPl, MsrmntXPropsEnum.amMainPl, mainPl.LrFigId());
							MsrmntXProps.SetMsrmntXProp(newAuxPl, MsrmntXPropsEnum.amAuxFigOffset, MsrmntXProps.GetMsrmntXPropStr(auxPl, MsrmntXPropsEnum.amAuxFigOffset));

							// The copy is closed and its repeated end vertex dropped when its ends
							// coincide.
							CheckFirstLastNodes(newAuxPl);

							if (mainLinePos == xpropMainPlPositionMiddle)
							{
								nAdded++;
								if (nAdded == 1)
								{
									auxPls[0] = newAuxPl;
									angle1 = angle2;
								}
								else
								{
									// Example: first band at 270 degrees, second at 90; the second
									// is smaller, so it goes to slot 0 and the first moves to slot
									// 1.
									if (angle2 > angle1)
										auxPls[1] = newAuxPl;
									else
									{
										auxPls[1] = auxPls[0];
										auxPls[0] = newAuxPl;
									}
								}
								if (nAdded == 2)
									break;
							}
							else
							{
								if (mainLinePos == xpropMainPlPositionLeft)
									auxPls[1] = newAuxPl;
								else
									auxPls[0] = newAuxPl;
							}
						}
					}
				}
				return auxPls;
			}
			finally
			{
				// Runs on every return path, so the source figure gets its properties back even
				// when null is returned.
				ClearTempPolyline(mainFig, mainPl);
			}
		}

		/// <summary>
		/// Re-expands only figures that already have helpers.
		/// </summary>
		public static void DoSelection(IProjectDomainExt proj, vdSelection sel)
		{
			foreach (vdFigure fig in sel)
			if (FigHasAux(fig))
				AlcMultilineAction.DoExpand(proj, null, fig);
		}

		/// <summary>
		/// The figure must be in the layout before expansion.
		/// </summary>
		public static void AddFigure(IProjectDomainExt proj, vdDocument doc, vdFigure fig)
		{
			doc.ActiveLayOut.Entities.Add(fig);
			AlcMultilineAction.DoExpand(proj, null, fig);
		}

		/// <summary>
		/// An offset can split into several curves; with more than one, the polyline with the most
		/// vertexes wins. Non-polyline pieces are ignored, so null is possible.
		/// </summary>
		private static vdCurve GetOffsetPl(vdCurve mainCurve, double offset)
		{
			vdCurves offs = mainCurve.getOffsetCurve(offset);
			if (offs.Count == 0)
				return null;
			if (offs.Count == 1)
				return offs[0];

			vdPolyline offsPl = null;
			foreach (vdCurve curve in offs)
			{
				vdPolyline pl1 = curve as vdPolyline;
				if (pl1 != null)
				{
					if (offsPl == null)
						offsPl = pl1;
					else
					if (offsPl.VertexList.Count < pl1.VertexList.Count)
						offsPl = pl1;
				}
			}
			return offsPl;
		}

		/// <summary>
		/// Rotates pl's vertex order so it starts at the vertex nearest the main start, skipping
		/// vertexes whose joining segment crosses either polyline. Example: A,B,C,D with C nearest
		/// becomes C,D,A,B. With no candidate, or when vertex 0 is already nearest, the order
		/// stays. Open mains are handled only when handleOpen is set.
		/// </summary>
		private static void RearrangeVertexList(vdPolyline mainPl, vdPolyline pl, bool handleOpen)
		{
			if (mainPl.Flag == VdConstPlineFlag.PlFlagOPEN && !handleOpen)
				return;

			int nrToShift = -1;
			double minDist = -1;
			gPoint startPt = mainPl.VertexList[0];
			for (int i = 0; i < pl.VertexList.Count; i++)
			{
				if (ThereIsIntersection(mainPl, pl, pl.VertexList[i]))
					continue;

				double dist = Math.Abs(pl.VertexList[i].Distance2D(startPt));
				if (nrToShift == -1 || dist < minDist)
				{
					nrToShift = i;
					minDist = dist;
				}
			}

			if (nrToShift > 0)
			{
				Vertexes newVxs = new Vertexes(pl.VertexList.Count);
				for (int i = nrToShift; i < pl.VertexList.Count; i++)
					newVxs.Add(pl.VertexList[i]);
				for (int i = 0; i < nrToShift; i++)
					newVxs.Add(pl.VertexList[i]);
				pl.VertexList.RemoveAll();
				pl.VertexList.AddRange(newVxs);
			}
		}

		/// <summary>
		/// Draws a segment from the main start to pt; for closed mains, more than one hit on the
		/// main polyline, or failing that on pl, counts as a crossing. Open mains never count.
		/// </summary>
		private static bool ThereIsIntersection(vdPolyline mainPl, vdPolyline pl, gPoint pt)
		{
			if (mainPl.Flag == VdConstPlineFlag.PlFlagOPEN)
				return false;

			vdLine ln = new vdLine(mainPl.Document, new gPoint(mainPl.VertexList[0]), new gPoint(pt));
			gPoints pts = new gPoints();
			mainPl.IntersectWith(ln, VdConstInters.VdIntOnBothOperands, pts);
			// The segment starts on the main polyline, so a single hit there is expected and not
			// treated as a crossing.
			if (pts.Count <= 1)
			{
				pts.RemoveAll();
				pl.IntersectWith(ln, VdConstInters.VdIntOnBothOperands, pts);
			}

			return pts.Count > 1;
		}

		/// <summary>
		/// Replaces the figure with an offset copy that keeps its extended properties, and for
		/// polylines its start vertex. DeleteFig then removes the original together with its
		/// helpers.
		/// </summary>
		private static void MovePolyline(vdCurve mainFig, double offset)
		{
			vdCurve newFig = GetOffsetPl(mainFig, offset);
			newFig.SetUnRegisterDocument(mainFig.Document);
			newFig.setDocumentDefaults();
			newFig.Layer = mainFig.Layer;

			newFig.CopyXProps(mainFig, false);
			if (mainFig is vdPolyline)
			{
				RearrangeVertexList(mainFig as vdPolyline, newFig as vdPolyline, true);
				newFig.UpdateEx();
			}
			mainFig.Document.ActiveLayOut.Entities.Add(newFig);

			DeleteFig(mainFig);
		}

		/// <summary>
		/// The layer properties hold the current position and width, and the measurement holds the
		/// requested position. Main figures are shifted so the band side matches. Example with
		/// width 2: layer middle to left gives +1, layer left to right gives -2, layer right to
		/// middle gives +1.
		/// </summary>
		private static bool MoveMsrmntPolylines(IMsrmnt2d msrmnt)
		{
			int layPos = MsrmntXProps.GetMsrmntXPropInt(msrmnt.MSRMNTLayer, MsrmntXPropsEnum.MSRMNTLinePosition);
			if (msrmnt.MSRMNTLinePosition == layPos)
				return false;

			double dist = MsrmntXProps.GetMsrmntXPropDouble(msrmnt.MSRMNTLayer, MsrmntXPropsEnum.MSRMNTLineWidth);

			double offset = 0;
			if (layPos == xpropMainPlPositionMiddle)
			{
				if (msrmnt.MSRMNTLinePosition == xpropMainPlPositionLeft)
					offset = dist/2.0;
				else
					offset = -dist/2.0;
			}
			else
			if (layPos == xpropMainPlPositionLeft)
			{
				if (msrmnt.MSRMNTLinePosition == xpropMainPlPositionMiddle)
					offset = -dist/2.0;
				else
					offset = -dist;
			}
			else
			if (layPos == xpropMainPlPositionRight)
			{
				if (msrmnt.MSRMNTLinePosition == xpropMainPlPositionMiddle)
					offset = dist/2.0;
				else
					offset = dist;
			}

			// Returns false when no shift is needed, e.g. a zero width.
			if (offset.IsZero())
				return false;

			// The figures are collected first because MovePolyline adds and deletes entities on
			// this layer.
			vdEntities ents = msrmnt.MSRMNTLayer.GetReferenceObjects();
			List<vdFigure> figs = new List<vdFigure>();
			foreach (vdFigure fig in ents)
			if (!FigIsAux(fig))
				figs.Add(fig);

			foreach (vdFigure fig in figs)
			if (fig is vdCurve)
				MovePolyline(fig as vdCurve, offset);

			return true;
		}

		/// <summary>
		/// Acts only on live, non-fixed measurements that have a layer, and only when width,
		/// position or transparency changed in the data row. It moves the figures and then
		/// re-expands every main figure, returning true if anything moved or expanded.
		/// </summary>
		public static bool AdjustMsrmntFigures(IMsrmnt2d msrmnt)
		{
			if (msrmnt.MsrmntRowState == DataRowState.Deleted)
				return false;
			if (msrmnt.MSRMNTLineMode == LineMode.PredefinedFixed)
				return false;
			if (msrmnt.MSRMNTLayer == null)
				return false;

			bool handled = false;
			DataRow uRow = msrmnt.MsrmntRow;
			if (uRow.ValueModified(MsrmntFields.MSRMNTLineWidth.ToString()) ||
				uRow.ValueModified(MsrmntFields.MSRMNTLinePosition.ToString())||
				uRow.ValueModified(MsrmntFields.MSRMNTLineColorTransparency.ToString()))
			{
				handled = MoveMsrmntPolylines(msrmnt);

				// The list is fetched again because moving replaced the figures.
				vdEntities ents = msrmnt.MSRMNTLayer.GetReferenceObjects();
				foreach (vdFigure fig in ents)
				if (!FigIsAux(fig))
				if (AlcMultilineAction.DoExpand(msrmnt.Proj, msrmnt, fig))
					handled = true;
			}

			return handled;
		}
		/// <summary>
		/// Reverses polyline vertexes.
		/// </summary>
		/// <param name="isClosed">
		/// If the polyline is closed, then when reversing polyline
		/// vertexes the startPt is kept the same.
		/// </param>
		public static void ReversePolylineVertexes(Vertexes vxs, bool isClosed)
		{
			// A closed list first moves its start vertex to the end, so reversal brings it back
			// first: A,B,C becomes B,C,A, then A,C,B.
			if (isClosed)
			{
				vxs.Add(new Vertex(vxs[0]));
				vxs.RemoveAt(0);
			}

			gPoint[] newPts = new gPoint[vxs.Count];
			double[] newBulge = new double[vxs.Count];
			for (int i = 0; i < newPts.Length; i++)
			{
				newPts[newPts.Length - 1 - i] = new gPoint(vxs[i]);
				newBulge[newPts.Length - 1 - i] = vxs[i].Bulge;
			}

			// A vertex's bulge shapes the segment it starts, so after reversal each vertex takes
			// the negated bulge of its new successor. Example: A(b0),B(b1),C reversed gives
			// C(-b1),B(-b0),A. For closed lists the last vertex takes the closing segment's bulge.
			for (int i = 0; i < newPts.Length; i++)
			{
				vxs[i] = new Vertex(new gPoint(newPts[i]));
				if (i < newPts.Length - 1)
					vxs[i].Bulge = -newBulge[i + 1];
				else if (isClosed)
					vxs[i].Bulge = -newBulge[0];
			}
		}

		/// <summary>
		/// Returns null unless the figure sits on a measurement layer; the measurement is fetched
		/// through the project's mediator call.
		/// </summary>
		private static IMsrmnt2d MsrmntFromFig(IProjectDomainExt proj, vdFigure mainFig)
		{
			if (GetMainFig(mainFig) == null)
				return null;

			vdLayer measLayer = mainFig.Layer;
			if (!measLayer.IsMeasurementLayer())
				return null;

			return proj.MdtrExec(ProjMdtrActions.maMbGetMsrmnt, measLayer) as IMsrmnt2d;
		}

        /// <summary>
        /// Swaps left and right (middle is ignored), expands every main figure once with width 0,
        /// then restores the width, expands again and recalculates the measurement.
        /// </summary>
        public static void ChangeOffsetSide(IProjectDomainExt proj, vdFigure mainFig)
        {
			IMsrmnt2d msrmnt = MsrmntFromFig(proj, mainFig);
            if (msrmnt == null)
                return;

			if (msrmnt.MSRMNTLinePosition == xpropMainPlPositionMiddle)
                return;

            double oldLnWidth = msrmnt.MSRMNTLineWidth;
            msrmnt.MSRMNTLineWidth = 0;            
            if (msrmnt.MSRMNTLinePosition == xpropMainPlPositionLeft)
                msrmnt.MSRMNTLinePosition = xpropMainPlPositionRight;
            else
                msrmnt.MSRMNTLinePosition = xpropMainPlPositionLeft;

            vdEntities ents = mainFig.Layer.GetReferenceObjects();
            foreach (vdFigure fig in ents)
            if (!FigIsAux(fig))
            {
                AlcMultilineAction.DoExpand(proj, msrmnt, fig);
            }
            msrmnt.MSRMNTLineWidth = oldLnWidth;
            ents = mainFig.Layer.GetReferenceObjects();
            foreach (vdFigure fig in ents)
            if (!FigIsAux(fig))
            {
                AlcMultilineAction.DoExpand(proj, msrmnt, fig);
            }
            msrmnt.Calculate();
        }

		/// <summary>
		/// Swaps left and right, stores the new position on the layer, then reverses each main
		/// figure's vertex order and node data and re-expands it. Deleted figures, helpers, circles
		/// and ellipses are skipped.
		/// </summary>
		public static void ChangeDirection(IProjectDomainExt proj, vdFigure mainFig)
		{
			IMsrmnt2d msrmnt = MsrmntFromFig(proj, mainFig);
			if (msrmnt == null)
				return;

			if (msrmnt.MSRMNTLinePosition == xpropMainPlPositionLeft)
				msrmnt.MSRMNTLinePosition = xpropMainPlPositionRight;
			else
			if (msrmnt.MSRMNTLinePosition == xpropMainPlPositionRight)
				msrmnt.MSRMNTLinePosition = xpropMainPlPositionLeft;
			MsrmntXProps.SetMsrmntXProp(msrmnt.MSRMNTLayer, MsrmntXPropsEnum.MSRMNTLinePosition, msrmnt.MSRMNTLinePosition);

			vdEntities ents = mainFig.Layer.GetReferenceObjects();
			foreach (vdFigure fig in ents)
			{
				if (fig.Deleted)
					continue;
				if (FigIsAux(fig))
					continue;
				if (fig is vdCircle || fig is vdEllipse)
					continue;

				vdPolyline tempFig = null;
				try
				{
					tempFig = GetTempPolyline(fig);
					// Circles and ellipses are skipped above; rects, lines and arcs go through
					// GetTempPolyline and come out as a polyline here, other figures as null.
					if (tempFig == null)
						continue;
					ReversePolylineVertexes(tempFig.VertexList, tempFig.Flag == VdConstPlineFlag.PlFlagCLOSE);
					// A line or rect is reversed itself too, so its geometry follows its node data.
					if (fig is vdLine)
					{
						gPoint sp = (fig as vdLine).StartPoint;
						(fig as vdLine).StartPoint = (fig as vdLine).EndPoint;
						(fig as vdLine).EndPoint = sp;
					}
					else if (fig is vdRect)
					{
						vdRect rc = fig as vdRect;
						double w = rc.Width, h = rc.Height;
						// A quarter turn toward the sign of Height, with the sizes swapped: w=4,
						// h=3 becomes rotation +90 degrees, Width 3, Height -4.
						rc.Rotation += h < 0 ? -Math.PI / 2 : Math.PI / 2;
						rc.Width = Math.Abs(h);
						rc.Height = h < 0 ? w : -w;
					}
					tempFig.UpdateEx();
					string fldNm = null;
					bool hasDot = true;
					string[] ssData = tempFig.GetFigureData(ref fldNm, ref hasDot);
					if (ssData != null)
					{
						// A closed figure with dots keeps its first node entry in front, matching
						// the vertex reversal: a/b/c/d becomes d,c,b,a, then a,d,c,b,a, then
						// a,d,c,b. Otherwise the entries are simply reversed.
						if (hasDot && (tempFig.Flag == VdConstPlineFlag.PlFlagCLOSE))
						{
							List<string> newSs = ssData.Reverse().ToList();
							newSs.Insert(0, ssData[0]);
							newSs.RemoveAt(newSs.Count - 1);
							ssData = newSs.ToArray();
						}
						else
							ssData = ssData.Reverse().ToArray();

						string tmp = "";
						for (int i = 0; i < ssData.Length; i++)
							tmp += (string.IsNullOrEmpty(tmp) ? string.Empty : "/") + ssData[i];
						// Written back as "name=a/d/c/b", joined with '/'.
						tempFig.SetXProp("FigData", fldNm + "="+tmp);
					}

					AlcMultilineAction.DoExpand(proj, null, tempFig);
				}
				finally
				{
					// Copies the reversed properties back onto the original figure and deletes the
					// copy.
					ClearTempPolyline(fig, tempFig);
				}
			}

			msrmnt.Calculate();
		}

		/// <summary>
		/// Helpers are cleared first; the main figures keep their helper lists, so FigHasAux still
		/// selects them for rebuilding.
		/// </summary>
		public static void UpdateMsrmnt(IMsrmntBase msrmntBase)
		{
			IMsrmnt2d msrmnt = msrmntBase as IMsrmnt2d;
			if (msrmnt == null)
				return;

			if (msrmnt.MSRMNTLayer == null || msrmnt.MSRMNTLineMode == LineMode.PredefinedFixed)
				return;

			ClearLayerAuxFigs(msrmnt.MSRMNTLayer);
			vdEntities ents = msrmnt.MSRMNTLayer.GetReferenceObjects();
			foreach (vdFigure fig in ents)
			if (FigHasAux(fig))
				AlcMultilineAction.DoExpand(msrmnt.Proj, msrmnt, fig);
		}

		/// <summary>
		/// Drops one '/'-separated node entry by index, e.g. removing index 2 from a/b/c gives a/b;
		/// nothing changes when there is no dot data.
		/// </summary>
		private static void RemoveNodeFigData(vdPolyline pl, int nodeToRemove)
		{
			string fldNm = null;
			bool hasDot = true;
			string[] ssData = pl.GetFigureData(ref fldNm, ref hasDot);
			if (hasDot && (ssData != null))
			{
				string tmp = "";
				for (int i = 0; i < ssData.Length; i++)
				if (i != nodeToRemove)
					tmp += (string.IsNullOrEmpty(tmp) ? string.Empty : "/") + ssData[i];
				pl.SetXProp("FigData", fldNm + "=" + tmp);
			}
		}

		/// <summary>
		/// Closes a polyline whose last vertex repeats its first and drops that vertex and its node
		/// entry. Open figures count as closed when their ends lie within the layer line width,
		/// closed ones only when the ends are equal. Polylines with fewer than three vertexes and
		/// circles are left alone, and a three-vertex one only closes when all bulges are zero. The
		/// width is taken from mainPl's layer.
		/// </summary>
		private static void CheckFirstLastNodes(vdPolyline mainPl, vdPolyline pl2Adjust)
		{
			//Try to optimize when flag is closed and first and last points are equal, remove the repeated
			if (pl2Adjust.VertexList.Count > 2 && !pl2Adjust.IsCircle())
			{
				//If it's not circle, but first and last bulges are zero, try to close the figure
				if (pl2Adjust.VertexList.Count == 3 && (!(pl2Adjust.VertexList[0].Bulge.IsZero() && pl2Adjust.VertexList[1].Bulge.IsZero()) ||
						    !pl2Adjust.VertexList[2].Bulge.IsZero()))
					return;

				double lnWd = MsrmntXProps.GetMsrmntXPropDouble(mainPl.Layer, MsrmntXPropsEnum.MSRMNTLineWidth);
				bool flagToClose = 
					(
						pl2Adjust.Flag == VdConstPlineFlag.PlFlagOPEN && 
						pl2Adjust.VertexList[0].Distance2D(pl2Adjust.VertexList[pl2Adjust.VertexList.Count - 1]).IsZero(lnWd)
					)              ||
						    
					(
						pl2Adjust.Flag == VdConstPlineFlag.PlFlagCLOSE && 
						pl2Adjust.VertexList[0].Distance2D(pl2Adjust.VertexList[pl2Adjust.VertexList.Count - 1]).IsZero()
					);

				if (flagToClose)
				{
					RemoveNodeFigData(pl2Adjust, pl2Adjust.VertexList.Count - 1);
					pl2Adjust.VertexList.RemoveAt(pl2Adjust.VertexList.Count - 1);
					pl2Adjust.Flag = VdConstPlineFlag.PlFlagCLOSE;
					pl2Adjust.Update();
				}
			}
		}

		/// <summary>
		/// Same as the overload above, but the width comes from the adjusted polyline's own layer.
		/// </summary>
		private static void CheckFirstLastNodes(vdPolyline pl2Adjust)
		{
			//Try to optimize when flag is closed and first and last points are equal, remove the repeated
			if (pl2Adjust.VertexList.Count > 2 && !pl2Adjust.IsCircle())
			{
				//If it's not circle, but first and last bulges are zero, try to close the figure
				if (pl2Adjust.VertexList.Count == 3 && (!(pl2Adjust.VertexList[0].Bulge.IsZero() && pl2Adjust.VertexList[1].Bulge.IsZero()) ||
							!pl2Adjust.VertexList[2].Bulge.IsZero()))
					return;

				double lnWd = MsrmntXProps.GetMsrmntXPropDouble(pl2Adjust.Layer, MsrmntXPropsEnum.MSRMNTLineWidth);
				bool flagToClose =
					(
						pl2Adjust.Flag == VdConstPlineFlag.PlFlagOPEN &&
						pl2Adjust.VertexList[0].Distance2D(pl2Adjust.VertexList[pl2Adjust.VertexList.Count - 1]).IsZero(lnWd)
					) ||

					(
						pl2Adjust.Flag == VdConstPlineFlag.PlFlagCLOSE &&
						pl2Adjust.VertexList[0].Distance2D(pl2Adjust.VertexList[pl2Adjust.VertexList.Count - 1]).IsZero()
					);

				if (flagToClose)
				{
					RemoveNodeFigData(pl2Adjust, pl2Adjust.VertexList.Count - 1);
					pl2Adjust.VertexList.RemoveAt(pl2Adjust.VertexList.Count - 1);
					pl2Adjust.Flag = VdConstPlineFlag.PlFlagCLOSE;
					pl2Adjust.Update();
				}
			}
		}

		/// <summary>
		/// Removes the helper list and lrFigId from the figure only; the helper figures themselves
		/// are not deleted.
		/// </summary>
		public static void ClearFig(vdFigure fig)
		{
			if (FigHasAux(fig))
			{
				MsrmntXProps.DeleteMsrmntXProp(fig, MsrmntXPropsEnum.amAuxFigs);
				MsrmntXProps.DeleteMsrmntXProp(fig, MsrmntXPropsEnum.lrFigId);
			}
		}
		#endregion

		#region ---- expand main polyline --------
		/// <summary>
		/// Only stores the arguments; the work is done in Execute.
		/// </summary>
		public AlcMultiline(IProjectDomainExt proj, vdFigure mainFig)
		{
			m_Proj = proj;
			m_MainFig = mainFig;
		}

		/// <summary>
		/// Helpers are refused. The figure needs at least two vertexes, old helpers are removed,
		/// and bands are drawn by position: middle with width 2 gives offsets +1 and -1, left gives
		/// -2, right +2. Arrows are added last.
		/// </summary>
		public bool Execute()
		{
			if (FigIsAux(m_MainFig))
				return false;

			vdPolyline mainPl = null;
			try
			{
				mainPl = GetTempPolyline(m_MainFig);
				if (mainPl == null || mainPl.VertexList.Count < 2)
					return false;

				m_Doc = mainPl.Document;
				double lnWd = MsrmntXProps.GetMsrmntXPropDouble(mainPl.Layer, MsrmntXPropsEnum.MSRMNTLineWidth);
				int lnPos = MsrmntXProps.GetMsrmntXPropInt(mainPl.Layer, MsrmntXPropsEnum.MSRMNTLinePosition);

				CheckFirstLastNodes(mainPl, mainPl);
				DeleteAuxFigures(mainPl);
				if (lnPos == xpropMainPlPositionMiddle)
				{
					DrawAuxLines(mainPl, lnWd/2);
					DrawAuxLines(mainPl, -lnWd/2);
				}
				else
				if (lnPos == xpropMainPlPositionLeft)
					DrawAuxLines(mainPl, -lnWd);
				else
				if (lnPos == xpropMainPlPositionRight)
					DrawAuxLines(mainPl, lnWd);
				DrawDirection(mainPl, lnWd);

				return true;
			}
			finally
			{
				ClearTempPolyline(m_MainFig, mainPl);
			}
		}

		/// <summary>
		/// Adds one arrow per segment at its later vertex, including the closing segment of closed
		/// polylines: an open three-vertex line gets 2 arrows, a closed one 3.
		/// </summary>
		private void DrawDirection(vdPolyline mainPl, double lnWd)
		{
			int nVertexes = mainPl.Flag == VdConstPlineFlag.PlFlagOPEN ? 
					mainPl.VertexList.Count : mainPl.VertexList.Count + 1;
			for (int i = 1; i < nVertexes; i++)
			{
				Vertex vx1, vx2;
				if (i < mainPl.VertexList.Count)
				{
					vx1 = mainPl.VertexList[i];
					vx2 = mainPl.VertexList[i - 1];
				}
				else
				{
					vx1 = mainPl.VertexList[0];
					vx2 = mainPl.VertexList[mainPl.VertexList.Count - 1];
				}

				gPoint startPt = vx1.AsgPoint();
				gPoint endPt = vx2.AsgPoint();
				gPoint centerP;
				double radius, startAng, sweepAng;
				// For arc segments, the arrow tip is moved to the sample point nearest the segment
				// end and aimed from its neighbour, so it follows the curve.
				bool isArc = Globals.Bulge2Arc(vx2, vx1, out centerP, out radius, out startAng, out sweepAng);
				if (isArc)
				{
					vdArc arc = new vdArc(m_Doc, centerP, radius, startAng, sweepAng);
					gPoints Points = arc.GetSamplePoints(0, 0);
					if (Points.Count < 2)
						continue;

					arc.ECSMatrix.Transform(Points);
					int pos = 0;
					double minDist = -1;
					for (int j = 0; j < Points.Count; j++)
					{
						double dist = Math.Abs(startPt.Distance2D(Points[j]));
						if (j == 0)
							minDist = dist;
						else
						if (dist < minDist)
						{
							pos = j;
							minDist = dist;
						}
					}
					startPt = Points[pos];
					// When the nearest sample is the first one, the second sample stands in as the
					// preceding point.
					endPt = Points[pos == 0 ? 1 : pos - 1];
				}
                // This points back along the segment, turned by -30 degrees; AddDirection adds 60
                // degrees for the second leg, so the legs sit 30 degrees either side.
                double angle = 
                    endPt.GetAngle(startPt) +
                    Globals.DegreesToRadians(180) - 
                    ArrowAngle;
				AddDirection(mainPl, startPt, angle, lnWd*ArrowLengthToWidth/100);
			}
		}

		private void AddDirection(vdPolyline mainPl, gPoint ptCurrent, double angle, double len)
		{
			// Three vertexes make an open V: one leg end, the tip, then the other leg end.
			vdPolyline direcPl = new vdPolyline();
			direcPl.SetUnRegisterDocument(m_Doc);
			direcPl.setDocumentDefaults();
			direcPl.VertexList.Add(
				ptCurrent.Polar(
					Globals.FixAngle(angle),
					len));
			direcPl.VertexList.Add(ptCurrent);			

			angle += 2 * ArrowAngle;
			direcPl.VertexList.Add(
				ptCurrent.Polar(
					Globals.FixAngle(angle),
					len));
			direcPl.Layer = mainPl.Layer;
			m_Doc.ActiveLayOut.Entities.Add(direcPl);

			// Marked as an arrow and linked to the main figure, then listed on the main figure's
			// helper list.
			MsrmntXProps.SetMsrmntXProp(direcPl, MsrmntXPropsEnum.amAuxFigType, xpropAuxFigTypeDirection);
			MsrmntXProps.SetMsrmntXProp(direcPl, MsrmntXPropsEnum.amMainPl, mainPl.LrFigId());
			direcPl.Update();

			AddAuxHandle(mainPl, direcPl);
		}

		private void DrawAuxLines(vdPolyline mainPl, double offset)
		{
			// Builds one closed band outline. For an open main it runs forward along the main line
			// and back along the reversed offset. For a closed main it goes round the main loop
			// and back to its start, then round the offset loop from the offset point nearest that
			// start and back to it.
			if (mainPl == null || mainPl.VertexList.Count == 0)
				return;

			VdConstPlineFlag origFlag = mainPl.Flag;
			try
			{
				gPoint initPt = new gPoint(mainPl.VertexList[0]);
				// An open polyline with more than two vertexes whose ends coincide is treated as
				// closed here; the finally block restores the flag.
				if (mainPl.Flag == VdConstPlineFlag.PlFlagOPEN)
				{
					gPoint lastPt = (mainPl.VertexList.Count > 2) ? new gPoint(mainPl.VertexList[mainPl.VertexList.Count - 1]) : null;
					if (lastPt != null && initPt.IsEqual(lastPt))
						mainPl.Flag = VdConstPlineFlag.PlFlagCLOSE;
				}

				// Nothing is drawn when the offset yields no polyline.
				vdPolyline offsPl = GetOffsetPl(mainPl, offset) as vdPolyline;
				if (offsPl == null)
					return;

				offsPl.Flag = mainPl.Flag;
				Vertexes vxs = new Vertexes();
				vxs.AddRange(mainPl.VertexList);

				if (mainPl.Flag == VdConstPlineFlag.PlFlagCLOSE)
				{
					RearrangeVertexList(mainPl, offsPl, false);
					vxs.Add(initPt);
				}
				else
					ReversePolylineVertexes(offsPl.VertexList, false);
				vxs.AddRange(offsPl.VertexList);
				if (mainPl.Flag == VdConstPlineFlag.PlFlagCLOSE)
					vxs.Add(offsPl.VertexList[0]);

				DrawAuxPolyline(mainPl, vxs, offset);
			}
			finally
			{
				if (mainPl.Flag != origFlag)
				{
					mainPl.Flag = origFlag;
					mainPl.Update();
				}
			}
		}

		private void DrawAuxPolyline(vdPolyline mainPl, Vertexes vxs, double offset)
		{
			vdPolyline auxPl = new vdPolyline();
			auxPl.SetUnRegisterDocument(m_Doc);
			auxPl.setDocumentDefaults();
			auxPl.VertexList.AddRange(vxs);
			// The last bulge is zeroed so the closing segment of the band is straight.
			auxPl.VertexList[auxPl.VertexList.Count - 1].Bulge = 0;
			auxPl.Flag = VdConstPlineFlag.PlFlagCLOSE;
			auxPl.Layer = mainPl.Layer;
			auxPl.LineWeight = VdConstLineWeight.LW_15;
			auxPl.LineType = mainPl.LineType;
            int opQty = MsrmntXProps.GetMsrmntXPropInt(mainPl.Layer, MsrmntXPropsEnum.MSRMNTLineColorTransparency);
            if (MsrmntXProps.FigType(mainPl) == (int)FigType.Filled)
            {
				auxPl.HatchProperties = new vdHatchProperties(VdConstFill.VdFillModeSolid);
				// Layer transparency is a percentage: 80 gives round(255 * 20 / 100) = 51.
				// Unfilled figures get a solid frame with transparency 0.
				auxPl.HatchProperties.Solid2dTransparency = (byte)Math.Round(255.0 * (100-opQty) / 100);
			}
			else
			{
				auxPl.HatchProperties = new vdHatchProperties(VdConstFill.VdFillModeSolidFrame);
                auxPl.HatchProperties.Solid2dTransparency = 0;
            }
			m_Doc.ActiveLayOut.Entities.Add(auxPl);

			MsrmntXProps.SetMsrmntXProp(auxPl, MsrmntXPropsEnum.amAuxFigType, xpropAuxFigTypeLine);
			MsrmntXProps.SetMsrmntXProp(auxPl, MsrmntXPropsEnum.amMainPl, mainPl.LrFigId());
			// The offset is stored as a string so GetAuxPolylines can copy it onto the bands it
			// returns.
			MsrmntXProps.SetMsrmntXProp(auxPl, MsrmntXPropsEnum.amAuxFigOffset, ILVSLib.ilLIB.Func2Store(offset.ToString()));

			auxPl.Invalidate();
			auxPl.Update();

			AddAuxHandle(mainPl, auxPl);
		}

		private void AddAuxHandle(vdPolyline mainPl, vdFigure fig)
		{
			// Appends the id with ';' only between entries: "" becomes "12", then "12;15".
			string tmp = MsrmntXProps.GetMsrmntXPropStr(mainPl, MsrmntXPropsEnum.amAuxFigs);
			tmp += (tmp == string.Empty) ? "" : ";";
			tmp += fig.LrFigId().ToString();
			MsrmntXProps.SetMsrmntXProp(mainPl, MsrmntXPropsEnum.amAuxFigs, tmp);
		}
		#endregion
	}
}

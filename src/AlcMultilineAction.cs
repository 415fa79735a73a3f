using VectorDraw.Professional.vdPrimaries;

namespace valleNia
{
	public static class AlcMultilineAction
	{
		/// <summary>
		/// Redraws the bands and direction arrows of one figure. A measurement, when given, hands its
		/// line width and position to its layer first, since AlcMultiline reads them from there.
		/// Returns false for no figure or an auxiliary one.
		/// </summary>
		public static bool DoExpand(IProjectDomainExt proj, IMsrmnt2d msrmnt, vdFigure fig)
		{
			if (fig == null || fig.Deleted)
				return false;
			if (msrmnt != null && msrmnt.MSRMNTLayer != null)
			{
				MsrmntXProps.SetMsrmntXProp(msrmnt.MSRMNTLayer, MsrmntXPropsEnum.MSRMNTLineWidth, msrmnt.MSRMNTLineWidth);
				MsrmntXProps.SetMsrmntXProp(msrmnt.MSRMNTLayer, MsrmntXPropsEnum.MSRMNTLinePosition, msrmnt.MSRMNTLinePosition);
			}
			return new AlcMultiline(proj, fig).Execute();
		}
	}
}

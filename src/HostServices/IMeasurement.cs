using System;

namespace HostServices
{
	/// <summary>
	/// A measurement as the host services see it; IMsrmntBase and its kinds build on it.
	/// </summary>
	public interface IMeasurement
	{
		Guid MSRMNTGID { get; }
		/// <summary>
		/// 1 keeps one set of parameters for all its instances.
		/// </summary>
		int MSRMNTType { get; }
		string MSRMNTDescr { get; }
		/// <summary>
		/// Recalculates and saves the row, without notification, labelling or saving the document.
		/// </summary>
		object Calculate();
	}

	/// <summary>
	/// Columns of alcPMMeasurements; the names are the column names (and the layers' XProperty names).
	/// </summary>
	public enum MsrmntFields
	{
		MSRMNTGID, MSRMNTProjGID, MSRMNTDRNGGID, MSRMNTOwnerGID, MSRMNTMCGID, MSRMNTType, MSRMNTDescr,
		MSRMNTColor, MSRMNTLineWidth, MSRMNTLineMode, MSRMNTLineColorTransparency, MSRMNTLinePosition,
		MSRMNTComments, MSRMNTLabel, MSRMNTCoef, MSRMNTParamsDef, MSRMNTExpr, MSRMNTAnalysisInTriangles,
		MSRMNTCustomMeasurementGID, MSRMNTNonDrngValue, MSRMNTCount, MSRMNTLength, MSRMNTArea, MSRMNTValue,
		MSRMNTLengthL, MSRMNTAreaL, MSRMNTValueL, MSRMNTLengthR, MSRMNTAreaR, MSRMNTValueR, MSRMNTUpdateDateTime
	}

	/// <summary>
	/// Columns of alcPMMeasurementInstances, the instances of a measurement.
	/// </summary>
	public enum MsrmntInstncFields
	{
		MIMsrmntGID, MINo, MIJobType, MISign, MIData, MIParams, MIDescr
	}
}

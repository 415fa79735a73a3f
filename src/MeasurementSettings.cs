namespace valleNia
{
	/// <summary>
	/// The measurement settings of the application.
	/// </summary>
	public class MeasurementSettings
	{
		private static MeasurementSettings m_MsrmntSettings = null;
		public static MeasurementSettings MsrmntSettings
		{
			get
			{
				if (m_MsrmntSettings == null)
					m_MsrmntSettings = new MeasurementSettings();
				return m_MsrmntSettings;
			}
		}

		/// <summary>
		/// The units system of the measurements (UnitsLIB.Metric or UnitsLIB.Imperial).
		/// </summary>
		public int UnitsType { get; set; } = ILStandardLIB.UnitsLIB.Metric;
	}
}

/*
 * Holds process-wide application settings and a connection to the Exn service, both created lazily
 * on first access through static properties. AppSpecFlags carries UI visibility switches, drawing
 * options and a units-system string, with defaults set in its constructor. Messages to the service
 * go through ExnServiceSendMessage, which does nothing when no client could be created.
 */
namespace valleNia
{
	using System;
	using System.Collections.Generic; 

	public static class AppSpec
	{
		private static AppSpecFlags m_Flags = null;
		public static AppSpecFlags Flags
		{
			get
			{
				if (m_Flags == null)
					m_Flags = new AppSpecFlags();
				return m_Flags;
			}
		}

		#region "ExnService"

		private static ExnServiceClient m_ExnServiceClient = null;
		public static ExnServiceClient exnServiceClient
		{
			get
			{
				// CreateExnServiceClient returns null when the connection fails, so the field
				// stays null and every later access tries to connect again.
				if (m_ExnServiceClient == null)
					m_ExnServiceClient = ExnServiceClient.CreateExnServiceClient();
				return m_ExnServiceClient;
			}
		}

		public static void ExnServiceSendMessage(int msgId, string message)
		{
			// Reading the property here may itself attempt the connection; a null result drops the
			// message without notice.
			if (exnServiceClient != null)
				exnServiceClient.ExnService.SendMessage(msgId, message);
		}

		#endregion
	}

	public class AppSpecFlags
	{
		public AppSpecFlags()
		{
			MessageToCancelDocActions = 0;
			HideDBOps = false;
			HideSelectLanguage = false;
			DrawingBackgroundColorIsBlack = true;
			Preserve3dRotateAction = false;
			HideHelp = false;
			HideManual = false;
			AllowResetUnitsSystem = true;
			HideWPsEdit = false;
			HideWPsEditInselection = false;
			HideNewProject = false;
			HideOpenProject = false;
			HideEditProjectInfo = false;
			HideMeasurementFactor = false;
			ProjectCode = "";
			DockPanelText = null;
			SelectWBSItemsText = "";

			EnableMeasurementFigureAnalysis = false;

			WBSHyperlinkAvailable = true;

			// Must run after AllowResetUnitsSystem is set to true above, otherwise UnitsSystem
			// would be left null.
			ResetUnitsSystem();
		}

		public void ResetUnitsSystem()
		{
			if (AllowResetUnitsSystem)
				UnitsSystem = ILStandardLIB.UnitsLIB.UnitsSystemStr(MeasurementSettings.MsrmntSettings.UnitsType);
		}

		public int MessageToCancelDocActions { get; set; }

		/// <summary>
		/// Converts the units-system string back to the integer form that UnitsSystemStr produced
		/// it from.
		/// </summary>
		public int GetUnitsSystem()
		{
			return ILStandardLIB.UnitsLIB.UnitsSystemInt(UnitsSystem);
		}

		public string UnitsSystem { get; set; }
		public bool HideEditProjectInfo { get; set; }
		public bool HideNewProject { get; set; }
		public bool HideOpenProject { get; set; }
		public bool HideWPsEdit { get; set; }
		public bool HideWPsEditInselection { get; set; }
		public bool HideDBOps { get; set; }
		public bool HideSelectLanguage { get; set; }
		public bool DrawingBackgroundColorIsBlack { get; set; }
		public bool Preserve3dRotateAction { get; set; }
		public bool HideHelp { get; set; }
		public bool HideManual { get; set; }
		public bool AllowResetUnitsSystem { get; set; }
		public bool HideMeasurementFactor { get; set; }

		public bool EnableMeasurementFigureAnalysis { get; set; }

		public string ProjectCode { get; set; }
		public string SelectWBSItemsText { get; set; }

		public Dictionary<string, string> DockPanelText { get; set; }
		public bool WBSHyperlinkAvailable { get; set; }
	}
}

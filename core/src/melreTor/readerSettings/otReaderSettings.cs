// The reader settings class is melreTorSettings; callers across the core name it otReaderSettings.
global using otReaderSettings = core.melreTor.readerSettings.melreTorSettings;

using core.deprecated.dortaRia.common;
using core.talleVia;

namespace core.melreTor.readerSettings
{
	internal partial class melreTorSettings
	{
		/// <summary>
		/// Setting ids of values the app stores itself.
		/// </summary>
		internal enum ReadOnlyInt64
		{
			LAST_USER_QUERY_SUCCESSFUL_TIMESTAMP = otConstValues.OT_DATA_otDisplaySettings_LastSuccessfulSyncPingTime,
		}

		/// <summary>
		/// Setting ids of switches the user sets.
		/// </summary>
		internal enum ReadWriteBool
		{
			AUTO_SYNC_ENABLED = otConstValues.OT_DATA_otDisplaySettings_AutomaticSync,
			/// <summary>
			/// No id of the settings table holds this switch, so it takes the first free one.
			/// </summary>
			ONLY_SYNC_OVER_WIFI = otConstValues.OT_DATA_otDisplaySettings_UseCompactGridInBrowse + 1,
		}

		internal enum CommonReaderSettingsKeys
		{
			kAutoDownloadNonOwnedDocuments = otConstValues.OT_DATA_otDisplaySettings_mAutoDownloadBooksInLibrary,
			kAutoUpdateOnCellular = otConstValues.OT_DATA_otDisplaySettings_AutomaticDownloadOverCellularData,
		}
	}

	/// <summary>
	/// Setting ids named by the part of the app they style.
	/// </summary>
	internal enum otReaderSettingIdKeys
	{
		background_color_front_matter = CoreConst.OT_DATA_otColorValues_mainBackColor,
		background_color_new_testament = CoreConst.OT_DATA_otColorValues_win2BackColor,
		background_color_study_tools = CoreConst.OT_DATA_otColorValues_popupBackColor,
		annotation_font_front_matter_1 = CoreConst.OT_DATA_otDisplaySettings_mFont_StudyGuide,
		annotation_font_study_tools_1 = CoreConst.OT_DATA_otDisplaySettings_NotesFont,
		annotation_color_fore_front_matter_1 = CoreConst.OT_DATA_otColorValues_resourceGuideForeColor,
		annotation_color_fore_front_matter_3 = CoreConst.OT_DATA_otColorValues_notesForeColor,
	}
}

namespace core.melreTor.readerSettings
{
	/// <summary>
	/// Reader setting ids the app reads by name.
	/// </summary>
	public static class Setting
	{
		/// <summary>
		/// Whether copied text also goes to the clipboard as HTML.
		/// </summary>
		public const int copy_rich_text_to_clipboard = CoreConst.OT_DATA_otDisplaySettings_EnableHTMLCopy;
	}
}

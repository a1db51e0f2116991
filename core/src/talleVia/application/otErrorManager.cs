/*
 * Keeps one shared error manager that records the last error code and turns numeric codes into
 * localized messages. Codes map to localization keys resolved through the IoC container. Every
 * ShowErrorMsg overload ends in the string overload, which posts a delayed Error notification on
 * the core notification center carrying the text as an otMutableString. No shown member reads the
 * stored last error; display always takes an explicit code or text.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.melreTor;

namespace core.talleVia.application
{
	class otErrorManager : otObject
	{
		protected int mLastErrorNo;
		private static otErrorManager mInstance;

		public otErrorManager()
		{
			mLastErrorNo = 0;

		}

		/// <summary>
		/// The instance is created on the first call and reused afterwards; the constructor is
		/// public, so separate instances can still be created.
		/// </summary>
		public static otErrorManager Instance()
		{
			if (mInstance == null)
			{
				mInstance = new otErrorManager();
			}

			return mInstance;
		}

		#region Setters / Getters

			public virtual void SetLastError(int errorNo)
			{
				mLastErrorNo = errorNo;
			}

			public virtual int GetLastError()
			{
				return mLastErrorNo;
			}

		#endregion

		public virtual string GetErrorMsgString(int errorNo)
		{
			// Some codes share a message (200 and 212 both give the incompatible-format text), and
			// codes with no case, such as 205 or any negative code, get the unknown-error message.
			switch (errorNo)
			{
				case 0:
                        return IoC.Get<ILocalization>().Localize("error_none_or_missing_error_code");

				case 200:
                        return IoC.Get<ILocalization>().Localize("error_incompatible_file_format");

				case 201:
                        return IoC.Get<ILocalization>().Localize("error_dictionary_incompat_file");

				case 202:
                        return IoC.Get<ILocalization>().Localize("error_search_results_error");

				case 203:
                        return IoC.Get<ILocalization>().Localize("error_cannot_open_file");

				case 204:
                        return IoC.Get<ILocalization>().Localize("error_error_open_text_stream");

				case 206:
                        return IoC.Get<ILocalization>().Localize("error_internal_database_error_01");

				case 207:
                        return IoC.Get<ILocalization>().Localize("error_internal_database_error_02");

				case 208:
                        return IoC.Get<ILocalization>().Localize("error_internal_database_error_03");

				case 209:
                        return IoC.Get<ILocalization>().Localize("error_internal_database_error_04");

				case 210:
                        return IoC.Get<ILocalization>().Localize("error_internal_database_error_05");

				case 211:
                        return IoC.Get<ILocalization>().Localize("error_internal_database_error_06");

				case 212:
					return IoC.Get<ILocalization>().Localize("error_incompatible_file_format");

				case 213:
					return IoC.Get<ILocalization>().Localize("error_outdated_file_format_error");

				case 214:
					return IoC.Get<ILocalization>().Localize("error_resource_bible_upgrade_msg");

				case 215:
					return IoC.Get<ILocalization>().Localize("error_resource_updated_msg");

				case 220:
					return IoC.Get<ILocalization>().Localize("error_error_opening_bundle_ds");

				case 221:
					return IoC.Get<ILocalization>().Localize("error_error_opening_standard_ds");

				default:
					return IoC.Get<ILocalization>().Localize("error_an_unknown_err_occurred");
			}
		}

		/// <summary>
		/// The code is resolved to text here, so an unknown code still shows the generic message
		/// instead of failing.
		/// </summary>
		public virtual void ShowErrorMsg(int errorNo)
		{
			ShowErrorMsg(GetErrorMsgString(errorNo));
		}

		public virtual void ShowErrorMsg(string errorMsg)
		{
			// Nothing is shown directly: whatever listens for the Error notification decides how
			// the message appears.
			otNotificationCenter.Instance().PostNotificationDelayed(this, otNotificationCenter.Error, otMutableString.StringWithWChars(errorMsg));
		}

        public virtual void ShowErrorMsg(otMutableString errorMsg)
		{
			ShowErrorMsg(errorMsg.ToPlatformString());
		}
        public virtual void ShowErrorMsg(otString str)
        {
            ShowErrorMsg(str.ToPlatformString());
        }
	}
}

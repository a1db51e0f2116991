/*
 * Holds the reader's persistent settings, keyed by integer ids, in one process-wide instance
 * returned by Instance(). Instance() creates that object through IoC and then runs setDefaults,
 * which fills in missing values inside one database transaction. setDefaults first makes sure a
 * settings table exists, then writes scalar, collection, color and font defaults only for ids that
 * have no stored value, so existing values survive. The per-window font and color lookups feed
 * BuildRulesForWindowType and GenerateCSSForWindowType, which turn those settings into a
 * stylesheet for a web text view. Color reads through the two-argument lookup consult the color
 * themer first, and an instance lock guards the shared search parameters and the reset batches.
 */
namespace core.melreTor.readerSettings {
	using core;
	using core.sybeTor.util;
	using core.otData.sql;
	using core.talleVia.css;
	using core.talleVia.font;
	using core.talleVia.graphics;
	using core.talleVia.settings;
	using core.talleVia.thread;
	using core.talleVia.types;
	using core.talleVia.util;
	using core.melreTor.contentSync;
	using core.melreTor.webTextView;
	internal partial class melreTorSettings : otGenericSettings,IReaderSettings {
		/// <summary>
		/// Lazily created singleton returned by Instance(); it stays null until the first call has
		/// created it.
		/// </summary>
		private static melreTorSettings mInstance = null;
		/// <summary>
		/// Lock object for the double-checked creation in Instance(); it is static so every caller
		/// contends on the same lock.
		/// </summary>
		private static otThreadMutex mInstanceLock = new otThreadMutex();
		/// <summary>
		/// Shared search parameters. Only GetSearchParameters or SetSearchParameters create this
		/// object, and only while it is null; after that it is updated in place.
		/// </summary>
		protected otSearchParam mSearchParams;
		/// <summary>
		/// Named palette that setColorDefaults reads its defaults from; GetColors hands out this
		/// same object.
		/// </summary>
		protected otColorValues mColors;
		/// <summary>
		/// Per-instance lock that serializes the reset batches and access to the search parameter
		/// field.
		/// </summary>
		protected otThreadMutex mReaderSettingsLock;
		/// <summary>
		/// Theme source consulted by the two-argument GetColorForId and by PutColorForIdFromTheme.
		/// </summary>
		protected otColorThemer mColorThemer;
		/// <summary>
		/// The explicit interface members forward to the class's own typed accessors, so callers
		/// using IReaderSettings reach the same store.
		/// </summary>
		IFont IReaderSettings.GetFontForId(int id){
			return GetFontForId(id);
		}
		string IReaderSettings.GetStringForId(int id){
			return (string)GetStringForId(id);
		}
		void IReaderSettings.PutStringForId(int id,string value){
			PutStringForId(id,value);
		}
		/// <summary>
		/// The IFont is cast to otFont, so an IFont implementation that is not an otFont makes this
		/// throw InvalidCastException; a null font passes through the cast as null.
		/// </summary>
		void IReaderSettings.PutFontForId(int id, core.talleVia.font.IFont font){
			PutFontForId(id,(otFont)font);
		}
		private void convHelper(){
		}
		
		/// <summary>
		/// Only builds in-memory helpers; stored defaults are written later by setDefaults, which
		/// Instance() calls after IoC creates the object.
		/// </summary>
		public melreTorSettings() {
			mReaderSettingsLock = new otThreadMutex();
			mSearchParams = null;
			mColors = new otColorValues();
			mColorThemer = otColorThemer.CreateColorThemer();
		}

		/// <summary>
		/// Double-checked creation. The unlocked read returns quickly once an instance exists, and
		/// the recheck under the lock stops two racing first callers from both creating and
		/// defaulting an instance. Re-reading mInstance at the end gives a caller that lost the
		/// race the instance the winner stored.
		/// </summary>
		public static melreTorSettings Instance() {
			melreTorSettings settings = mInstance;
			if (settings == null) {
				lock (mInstanceLock) {
					if (mInstance == null) {
						settings = IoC.Get<melreTorSettings>();
						mInstance = settings;
						settings.setDefaults();
					}
					settings = mInstance;
				}
			}
			return settings;
		}
		/// <summary>
		/// Overwrites every color id that setColorDefaults knows with its default value. The writes
		/// are grouped into one batch of settings changes and serialized by the instance lock with
		/// other resets and search-parameter work.
		/// </summary>
		public virtual void ResetColorsToDefaults() {
			lock (mReaderSettingsLock) {
				BeginBatchSettingsChanges();
				setColorDefaults(true);
				EndBatchSettingsChanges();
			}
		}

		/// <summary>
		/// Same as ResetColorsToDefaults but for fonts: passing true makes setFontDefaults rewrite
		/// each font id even when a value is already stored.
		/// </summary>
		public virtual void ResetFontsToDefaults() {
			lock (mReaderSettingsLock) {
				BeginBatchSettingsChanges();
				setFontDefaults(true);
				EndBatchSettingsChanges();
			}
		}

		public virtual otColorValues GetColors() {
			return mColors;
		}

		/// <summary>
		/// Fills in settings that are absent and leaves stored ones untouched, so running it on
		/// every start keeps the user's choices. All writes share one transaction, which is opened
		/// here and closed after the color and font defaults. Without a database it returns before
		/// opening anything.
		/// </summary>
		protected virtual void setDefaults() {
			if (mDb == null) {
				return;
			}
			mDb.BeginTransaction();
			// Asks SQLite's schema catalog whether a table named settings exists; a null cursor or
			// an empty result is treated as the table being absent.
			ISQLCursor cursor = mDb.CreateCursorFromQuery("SELECT * FROM sqlite_master WHERE type='table' AND name='settings'");
			if ((cursor == null) || !cursor.First()) {
				// Creating the table is paired with migrateFromPDBSettings, so the migration runs
				// only when the table had to be created, not on later starts.
				mDb.ExecuteSchemaChange("CREATE TABLE IF NOT EXISTS settings (id integer PRIMARY KEY, type varchar, value varchar)");
				migrateFromPDBSettings();
			}
			cursor = null;

			// Each block below writes its value only when the id has no stored value of that type,
			// so a value a user has already changed stays as it is.
			if (!BoolForIdExists(145)) {
				PutBoolForId(145, true);
			}
			if (!Int32ForIdExists(1275)) {
				PutInt32ForId(1275, 0);
			}
			if (!BoolForIdExists(1301)) {
				PutBoolForId(1301, true);
			}
			if (!BoolForIdExists(1316)) {
				PutBoolForId(1316, true);
			}
			if (!BoolForIdExists(1299)) {
				PutBoolForId(1299, true);
			}
			if (!BoolForIdExists(1294)) {
				PutBoolForId(1294, true);
			}
			if (!BoolForIdExists(1290)) {
				PutBoolForId(1290, true);
			}
			// The sync option ids come from otContentSyncManager constants rather than literals,
			// and the default value is cast to short to match the 16-bit accessor.
			if (!Int16ForIdExists(otContentSyncManager.WINDOW_SYNC_OPTIONS)) {
				PutInt16ForId(otContentSyncManager.WINDOW_SYNC_OPTIONS, (short)otContentSyncManager.SYNC_WINDOWS_WIN1_LEAD);
			}
			if (!BoolForIdExists(156)) {
				PutBoolForId(156, false);
			}
			if (!BoolForIdExists(otContentSyncManager.SYNC_SPLIT_WINDOWS)) {
				PutBoolForId(otContentSyncManager.SYNC_SPLIT_WINDOWS, true);
			}
			if (!Int16ForIdExists(107)) {
				PutInt16ForId(107, (short)0);
			}
			if (!Int16ForIdExists(146)) {
				PutInt16ForId(146, (short)0);
			}
			if (!StringForIdExists(174)) {
				PutStringForId(174,"");
			}
			if (!BoolForIdExists(1310)) {
				PutBoolForId(1310, true);
			}
			if (!Int16ForIdExists(132)) {
				PutInt16ForId(132, (short)1);
			}
			if (!Int16ForIdExists(154)) {
				PutInt16ForId(154, (short)200);
			}
			if (!Int16ForIdExists(170)) {
				PutInt16ForId(170, (short)4);
			}
			if (!Int16ForIdExists(137)) {
				PutInt16ForId(137, (short)-1);
			}
			if (!Int16ForIdExists(143)) {
				PutInt16ForId(143, (short)-1);
			}
			if (!BoolForIdExists(175)) {
				PutBoolForId(175, true);
			}
			if (!BoolForIdExists(176)) {
				PutBoolForId(176, true);
			}
			if (!Int16ForIdExists(126)) {
				PutInt16ForId(126, (short)3);
			}
			if (!Int16ForIdExists(127)) {
				PutInt16ForId(127, (short)3);
			}
			if (!Int16ForIdExists(129)) {
				PutInt16ForId(129, (short)3);
			}
			if (!Int16ForIdExists(131)) {
				PutInt16ForId(131, (short)3);
			}
			if (!Int16ForIdExists(158)) {
				PutInt16ForId(158, (short)3);
			}
			if (!BoolForIdExists(128)) {
				PutBoolForId(128, true);
			}
			if (!Int16ForIdExists(103)) {
				PutInt16ForId(103, (short)1);
			}
			if (!Int16ForIdExists(180)) {
				PutInt16ForId(180, (short)2);
			}
			if (!Int16ForIdExists(181)) {
				PutInt16ForId(181, (short)2);
			}
			// Collection settings default to an empty array rather than staying absent, so the id
			// counts as existing on later runs.
			if (!Int32CollectionForIdExists(122)) {
				otMutableArray<otInt32> resultArray = new otMutableArray<otInt32>();
				PutInt32CollectionForId(122, resultArray);
				resultArray = null;
			}
			if (!Int32CollectionForIdExists(1201)) {
				otMutableArray<otInt32> resultArray = new otMutableArray<otInt32>();
				PutInt32CollectionForId(1201, resultArray);
				resultArray = null;
			}
			if (!Int32CollectionForIdExists(123)) {
				otMutableArray<otInt32> resultArray = new otMutableArray<otInt32>();
				PutInt32CollectionForId(123, resultArray);
				resultArray = null;
			}
			if (!Int32CollectionForIdExists(119)) {
				otMutableArray<otInt32> resultArray = new otMutableArray<otInt32>();
				PutInt32CollectionForId(119, resultArray);
				resultArray = null;
			}
			if (!BoolForIdExists(183)) {
				PutBoolForId(183, false);
			}
			if (!Int16ForIdExists(138)) {
				PutInt16ForId(138, (short)-1);
			}
			if (!Int16ForIdExists(144)) {
				PutInt16ForId(144, (short)-1);
			}
			if (!Int32ForIdExists(1314)) {
				PutInt32ForId(1314, -1);
			}
			if (!BoolForIdExists(1319)) {
				PutBoolForId(1319, true, false);
			}
			if (!BoolForIdExists(1326)) {
				PutBoolForId(1326, true, false);
			}
			if (!BoolForIdExists(1321)) {
				PutBoolForId(1321, false, false);
			}
			if (!Int16ForIdExists(1322)) {
				PutInt16ForId(1322, (short)0, false);
			}
			if (!Int16ForIdExists(1323)) {
				PutInt16ForId(1323, (short)0, false);
			}
			if (!Int16ForIdExists(1324)) {
				PutInt16ForId(1324, (short)0, false);
			}
			if (!BoolForIdExists(1325)) {
				PutBoolForId(1325, false, false);
			}
			if (!BoolForIdExists(1233)) {
				PutBoolForId(1233, false, false);
			}
			if (!BoolForIdExists(1327)) {
				PutInt16ForId(1327, (short)0, false);
			}
			if (!BoolForIdExists(1329)) {
				PutBoolForId(1329, false, false);
			}
			// Colors and fonts are defaulted inside the same transaction with forceDefault false,
			// so only missing ids get values.
			setColorDefaults();
			setFontDefaults();
			mDb.EndTransaction();
		}

		protected virtual void setFontDefaults() {
			setFontDefaults(false);
		}

		/// <summary>
		/// With forceDefault false only missing fonts are written; with true every id below is
		/// overwritten. The primary fonts are written first because the Hebrew and Greek fallbacks
		/// copy them when the font manager has no script-specific default.
		/// </summary>
		protected virtual void setFontDefaults(bool forceDefault) {
			if (forceDefault || !FontForIdExists(110)) {
				PutFontForId(110, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if (forceDefault || !FontForIdExists(159)) {
				PutFontForId(159, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if (forceDefault || !FontForIdExists(160)) {
				PutFontForId(160, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if (forceDefault || !FontForIdExists(1302)) {
				otFont defaultTextEngineFont = otFontManager.Instance().GetDefaultTextEngineFont();
				// Uses a fixed Helvetica face at size 14 rather than the text engine default; 1231
				// below gets the same face and size.
				otFont temp = new otFont();
				temp.SetFace("Helvetica");
				temp.SetSize(14);
				PutFontForId(1302, temp, false);
				temp = null;
			}
			if (forceDefault || !FontForIdExists(1271)) {
				PutFontForId(1271, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if (forceDefault || !FontForIdExists(1205)) {
				// Copy of the default text engine font with a different face and a size four
				// smaller; for example, a default size of 18 gives 14.
				otFont defaultFont = new otFont(otFontManager.Instance().GetDefaultTextEngineFont());
				defaultFont.SetFace("Source Sans Pro");
				defaultFont.SetSize(defaultFont.GetSize()-4);
				PutFontForId(1205, defaultFont, false);
				defaultFont = null;
			}
			if (forceDefault || !FontForIdExists(1231)) {
				otFont appInfoFont = new otFont();
				appInfoFont.SetFace("Helvetica");
				appInfoFont.SetSize(14);
				PutFontForId(1231, appInfoFont, false);
				appInfoFont = null;
			}
			// The Hebrew fonts use the font manager's Hebrew default when it has one; otherwise
			// each one copies its matching primary font.
			otFont defaultHebrewFont = otFontManager.Instance().GetDefaultHebrewFont();
			if (defaultHebrewFont != null) {
				if (forceDefault || !FontForIdExists(177)) {
					PutFontForId(177, defaultHebrewFont, false);
				}
				if (forceDefault || !FontForIdExists(178)) {
					PutFontForId(178, defaultHebrewFont, false);
				}
				if (forceDefault || !FontForIdExists(179)) {
					PutFontForId(179, defaultHebrewFont, false);
				}
				if (forceDefault || !FontForIdExists(1304)) {
					otFont temp = new otFont(defaultHebrewFont);
					temp.SetSize(16);
					PutFontForId(1304, temp, false);
					temp = null;
				}
				if (forceDefault || !FontForIdExists(1208)) {
					PutFontForId(1208, defaultHebrewFont, false);
				}
				if (forceDefault || !FontForIdExists(1274)) {
					PutFontForId(1274, defaultHebrewFont, false);
				}
			} else {
				// Fallback pairs are 177 from 110, 178 from 159, 179 from 160, 1208 from 1205 and
				// 1274 from 1271, while 1304 is the engine default at size 16. With forceDefault
				// false, if 177 is missing but the user has changed 110, then 177 takes the
				// changed font.
				if (forceDefault || !FontForIdExists(177)) {
					PutFontForId(177, GetFontForId(110), false);
				}
				if (forceDefault || !FontForIdExists(178)) {
					PutFontForId(178, GetFontForId(159), false);
				}
				if (forceDefault || !FontForIdExists(179)) {
					PutFontForId(179, GetFontForId(160), false);
				}
				if (forceDefault || !FontForIdExists(1304)) {
					otFont temp = new otFont(otFontManager.Instance().GetDefaultTextEngineFont());
					temp.SetSize(16);
					PutFontForId(1304, temp, false);
					temp = null;
				}
				if (forceDefault || !FontForIdExists(1208)) {
					PutFontForId(1208, GetFontForId(1205), false);
				}
				if (forceDefault || !FontForIdExists(1274)) {
					PutFontForId(1274, GetFontForId(1271), false);
				}
			}
			// The Greek fonts follow the Hebrew pattern with one addition: a Greek font that is
			// already stored keeps its size, but its face is brought in line with the font
			// manager's Greek default.
			otFont defaultGreekFont = otFontManager.Instance().GetDefaultGreekFont();
			if (defaultGreekFont != null) {
				if (forceDefault || !FontForIdExists(118)) {
					PutFontForId(118, defaultGreekFont, false);
				} else {
					// When a Greek font is already stored but its face differs from the current
					// Greek default (compared with case), the stored font takes the default
					// face and keeps its own size.
					otFont temp = GetFontForId(118);
					if ((temp != null) && !temp.GetFace().Equals((string)defaultGreekFont.GetFace(), true)) {
						temp.SetFace(defaultGreekFont.GetFace());
						PutFontForId(118, temp, false);
					}
				}
				if (forceDefault || !FontForIdExists(161)) {
					PutFontForId(161, defaultGreekFont, false);
				} else {
					otFont temp = GetFontForId(161);
					if ((temp != null) && !temp.GetFace().Equals((string)defaultGreekFont.GetFace(), true)) {
						temp.SetFace(defaultGreekFont.GetFace());
						PutFontForId(161, temp, false);
					}
				}
				if (forceDefault || !FontForIdExists(162)) {
					PutFontForId(162, defaultGreekFont, false);
				} else {
					otFont temp = GetFontForId(162);
					if ((temp != null) && !temp.GetFace().Equals((string)defaultGreekFont.GetFace(), true)) {
						temp.SetFace(defaultGreekFont.GetFace());
						PutFontForId(162, temp, false);
					}
				}
				// 1303 is a copy of the Greek default resized to 14, matching the fixed size used
				// for 1302.
				if (forceDefault || !FontForIdExists(1303)) {
					otFont temp = new otFont(defaultGreekFont);
					temp.SetSize(14);
					PutFontForId(1303, temp, false);
				} else {
					otFont temp = GetFontForId(1303);
					if ((temp != null) && !temp.GetFace().Equals((string)defaultGreekFont.GetFace(), true)) {
						temp.SetFace(defaultGreekFont.GetFace());
						PutFontForId(1303, temp, false);
					}
				}
				if (forceDefault || !FontForIdExists(1206)) {
					PutFontForId(1206, defaultGreekFont, false);
				} else {
					otFont temp = GetFontForId(1206);
					if ((temp != null) && !temp.GetFace().Equals((string)defaultGreekFont.GetFace(),true)) {
						temp.SetFace(defaultGreekFont.GetFace());
						PutFontForId(1206, temp, false);
					}
				}
				if (forceDefault || !FontForIdExists(1272)) {
					PutFontForId(1272, defaultGreekFont, false);
				} else {
					otFont temp = GetFontForId(1272);
					if ((temp != null) && !temp.GetFace().Equals((string)defaultGreekFont.GetFace(), true)) {
						temp.SetFace(defaultGreekFont.GetFace());
						PutFontForId(1272, temp, false);
					}
				}
			} else {
				// Without a Greek default, each Greek id copies its primary counterpart, including
				// 1303, which copies the Helvetica 14 font stored in 1302.
				if (forceDefault || !FontForIdExists(118)) {
					PutFontForId(118, GetFontForId(110), false);
				}
				if (forceDefault || !FontForIdExists(161)) {
					PutFontForId(161, GetFontForId(159), false);
				}
				if (forceDefault || !FontForIdExists(162)) {
					PutFontForId(162, GetFontForId(160), false);
				}
				if (forceDefault || !FontForIdExists(1303)) {
					PutFontForId(1303, GetFontForId(1302), false);
				}
				if (forceDefault || !FontForIdExists(1206)) {
					PutFontForId(1206, GetFontForId(1205), false);
				}
				if (forceDefault || !FontForIdExists(1272)) {
					PutFontForId(1272, GetFontForId(1271), false);
				}
			}
		}

		/// <summary>
		/// Stores the themer's current color for the id, so a themed value becomes the saved value.
		/// </summary>
		public virtual void PutColorForIdFromTheme(int id) {
			PutColorForId(id, mColorThemer.GetColorForId(id), false);
		}

		protected virtual void setColorDefaults() {
			setColorDefaults(false);
		}

		/// <summary>
		/// Default colors come from the named palette in mColors, except 405 and 453, which are
		/// built from explicit component values. Several ids share a palette entry; for example,
		/// 401, 411, 449 and 451 all default to black.
		/// </summary>
		protected virtual void setColorDefaults(bool forceDefault) {
			if (forceDefault || !ColorForIdExists(401)) {
				PutColorForId(401, GetColors().black);
			}
			if (forceDefault || !ColorForIdExists(402)) {
				PutColorForId(402, GetColors().white);
			}
			if (forceDefault || !ColorForIdExists(403)) {
				PutColorForId(403, GetColors().blue);
			}
			if (forceDefault || !ColorForIdExists(404)) {
				PutColorForId(404, GetColors().darkGreen);
			}
			if (forceDefault || !ColorForIdExists(405)) {
				// 405 is the background that BuildRulesForWindowType gives to mark.searchHit
				// elements in every window type.
				otColor temp = new otColor(233, 227, 214,250);
				PutColorForId(405, temp);
				temp = null;
			}
			if (forceDefault || !ColorForIdExists(453)) {
				otColor temp = new otColor(230, 201, 139, 170);
				PutColorForId(453, temp);
				temp = null;
			}
			if (forceDefault || !ColorForIdExists(406)) {
				PutColorForId(406, GetColors().lightTan);
			}
			if (forceDefault || !ColorForIdExists(407)) {
				PutColorForId(407, GetColors().sepia);
			}
			if (forceDefault || !ColorForIdExists(408)) {
				PutColorForId(408, GetColors().mediumGray);
			}
			if (forceDefault || !ColorForIdExists(409)) {
				PutColorForId(409, GetColors().darkRed);
			}
			if (forceDefault || !ColorForIdExists(410)) {
				PutColorForId(410, GetColors().antiquewhite);
			}
			if (forceDefault || !ColorForIdExists(411)) {
				PutColorForId(411, GetColors().black);
			}
			if (forceDefault || !ColorForIdExists(412)) {
				PutColorForId(412, GetColors().darkRed);
			}
			if (forceDefault || !ColorForIdExists(413)) {
				PutColorForId(413, GetColors().mediumGray);
			}
			if (forceDefault || !ColorForIdExists(414)) {
				PutColorForId(414, GetColors().blue);
			}
			if (forceDefault || !ColorForIdExists(415)) {
				PutColorForId(415, GetColors().darkGreen);
			}
			if (forceDefault || !ColorForIdExists(416)) {
				PutColorForId(416, GetColors().darkRed);
			}
			if (forceDefault || !ColorForIdExists(417)) {
				PutColorForId(417, GetColors().mediumGray);
			}
			if (forceDefault || !ColorForIdExists(418)) {
				PutColorForId(418, GetColors().blue);
			}
			if (forceDefault || !ColorForIdExists(419)) {
				PutColorForId(419, GetColors().darkGreen);
			}
			if (forceDefault || !ColorForIdExists(420)) {
				PutColorForId(420, GetColors().appleBlue);
			}
			if (forceDefault || !ColorForIdExists(421)) {
				PutColorForId(421, GetColors().blue);
			}
			if (forceDefault || !ColorForIdExists(422)) {
				PutColorForId(422, GetColors().blue);
			}
			if (forceDefault || !ColorForIdExists(423)) {
				PutColorForId(423, GetColors().blue);
			}
			if (forceDefault || !ColorForIdExists(442)) {
				PutColorForId(442, GetColors().sepia);
			}
			if (forceDefault || !ColorForIdExists(443)) {
				PutColorForId(443, GetColors().lightTan);
			}
			if (forceDefault || !ColorForIdExists(444)) {
				PutColorForId(444, GetColors().brown);
			}
			if (forceDefault || !ColorForIdExists(445)) {
				PutColorForId(445, GetColors().olive);
			}
			if (forceDefault || !ColorForIdExists(446)) {
				PutColorForId(446, GetColors().mediumGray);
			}
			if (forceDefault || !ColorForIdExists(447)) {
				PutColorForId(447, GetColors().firebrick);
			}
			if (forceDefault || !ColorForIdExists(448)) {
				PutColorForId(448, GetColors().blue);
			}
			if (forceDefault || !ColorForIdExists(449)) {
				PutColorForId(449, GetColors().black);
			}
			if (forceDefault || !ColorForIdExists(450)) {
				PutColorForId(450, GetColors().lightGray);
			}
			if (forceDefault || !ColorForIdExists(451)) {
				PutColorForId(451, GetColors().black);
			}
			if (forceDefault || !ColorForIdExists(452)) {
				PutColorForId(452, GetColors().lightGray);
			}
		}

		/// <summary>
		/// Chooses the main font id by window type: text 110, dictionary 159, results 160, book
		/// info 1205 and note editor 1271. Primary dictionary and results windows share the ids of
		/// the plain ones, and any other type falls back to the font manager's default text engine
		/// font.
		/// </summary>
		public virtual otFont GetFontForWebTextView(otWebTextView textView) {
			if ((textView != null) && (textView.GetWindowType() == (int)WebWindowTypeEnum.BOOK_INFO)) {
				return GetFontForId(1205);
			}
			switch (textView.GetWindowType()) {
				case (int)WebWindowTypeEnum.DICTIONARY_WINDOW:
					return GetFontForId(159);
				case (int)WebWindowTypeEnum.RESULTS_WINDOW:
					return GetFontForId(160);
				case (int)WebWindowTypeEnum.TEXT_WINDOW:
					return GetFontForId(110);
				case (int)WebWindowTypeEnum.PRIMARY_DICTIONARY_WINDOW:
					return GetFontForId(159);
				case (int)WebWindowTypeEnum.PRIMARY_RESULTS_WINDOW:
					return GetFontForId(160);
				case (int)WebWindowTypeEnum.BOOK_INFO:
					return GetFontForId(1205);
				case (int)WebWindowTypeEnum.NOTE_EDITOR_WINDOW:
					return GetFontForId(1271);
				default:
					break;
			}
			return otFontManager.Instance().GetDefaultTextEngineFont();
		}

		/// <summary>
		/// Same mapping as GetFontForWebTextView but for the Greek ids 118, 161, 162, 1206 and
		/// 1272, falling back to the font manager's Greek default.
		/// </summary>
		public virtual otFont GetGreekFontForWebTextView(otWebTextView textView) {
			if (textView.GetWindowType() == (int)WebWindowTypeEnum.BOOK_INFO) {
				return GetFontForId(1206);
			}
			switch (textView.GetWindowType()) {
				case (int)WebWindowTypeEnum.DICTIONARY_WINDOW:
					return GetFontForId(161);
				case (int)WebWindowTypeEnum.RESULTS_WINDOW:
					return GetFontForId(162);
				case (int)WebWindowTypeEnum.TEXT_WINDOW:
					return GetFontForId(118);
				case (int)WebWindowTypeEnum.PRIMARY_DICTIONARY_WINDOW:
					return GetFontForId(161);
				case (int)WebWindowTypeEnum.PRIMARY_RESULTS_WINDOW:
					return GetFontForId(162);
				case (int)WebWindowTypeEnum.BOOK_INFO:
					return GetFontForId(1206);
				case (int)WebWindowTypeEnum.NOTE_EDITOR_WINDOW:
					return GetFontForId(1272);
				default:
					break;
			}
			return otFontManager.Instance().GetDefaultGreekFont();
		}

		/// <summary>
		/// Hebrew counterpart using 177, 178, 179, 1208 and 1274, falling back to the font
		/// manager's Hebrew default, which setFontDefaults treats as possibly null.
		/// </summary>
		public virtual otFont GetHebrewFontForWebTextView(otWebTextView textView) {
			if (textView.GetWindowType() == (int)WebWindowTypeEnum.BOOK_INFO) {
				return GetFontForId(1208);
			}
			switch (textView.GetWindowType()) {
				case (int)WebWindowTypeEnum.DICTIONARY_WINDOW:
					return GetFontForId(178);
				case (int)WebWindowTypeEnum.RESULTS_WINDOW:
					return GetFontForId(179);
				case (int)WebWindowTypeEnum.TEXT_WINDOW:
					return GetFontForId(177);
				case (int)WebWindowTypeEnum.PRIMARY_DICTIONARY_WINDOW:
					return GetFontForId(178);
				case (int)WebWindowTypeEnum.PRIMARY_RESULTS_WINDOW:
					return GetFontForId(179);
				case (int)WebWindowTypeEnum.BOOK_INFO:
					return GetFontForId(1208);
				case (int)WebWindowTypeEnum.NOTE_EDITOR_WINDOW:
					return GetFontForId(1274);
				default:
					break;
			}
			return otFontManager.Instance().GetDefaultHebrewFont();
		}

		/// <summary>
		/// Creates the shared object on the first call. Every caller receives the same instance, so
		/// changes one caller makes to it are visible to later callers.
		/// </summary>
		public virtual otSearchParam GetSearchParameters() {
			lock (mReaderSettingsLock) {
				if (mSearchParams == null) {
					mSearchParams = new otSearchParam();
				}
			}
			return mSearchParams;
		}

		/// <summary>
		/// A null argument is ignored. Otherwise the values are copied into the existing object
		/// instead of replacing it, so references handed out earlier by GetSearchParameters see the
		/// new values.
		/// </summary>
		public virtual void SetSearchParameters(otSearchParam _params) {
			lock (mReaderSettingsLock) {
				if (_params == null) {
					return;
				}
				if (mSearchParams == null) {
					mSearchParams = new otSearchParam();
				}
				mSearchParams.Copy(_params);
			}
		}

		/// <summary>
		/// Starts from the window-type rules, then appends two optional rule groups. Their flags
		/// are read from the shared Instance() rather than this object, and neither group is added
		/// for book info windows.
		/// </summary>
		public virtual otStylesheet GenerateCSSForWindowType(int winType) {
			otStylesheet stylesheet = new otStylesheet();
			BuildRulesForWindowType(stylesheet, winType);
			// When bool 172 is set, every link carrying data-vnum except the first of its type
			// gets generated content of a line feed before it. white-space pre-line makes that \A
			// render as a break, so each such link starts a new line.
			if ((winType != (int)WebWindowTypeEnum.BOOK_INFO) && Instance().GetBoolForId(172)) {
				otCSSRule rule = new otCSSRule("a:not(:first-of-type)[data-vnum]:before");
				rule.SetProperty("content", "\"\\A\"");
				rule.SetProperty("white-space", "pre-line");
				rule.SetProperty("position", "static");
				rule.SetProperty("display", "inline");
				rule.SetProperty("margin", "0");
				rule.SetProperty("padding", "0");
				stylesheet.AddRule(rule);
				rule = null;
			}
			// When bool 130 is set, elements of class strongs take the surrounding text color and
			// show their data-strongs attribute after them at 65% size, aligned to the text top.
			// BuildRulesForWindowType checks the same bool to withhold its own strongs color in
			// that case.
			if ((Instance().GetBoolForId(130)) && (winType != (int)WebWindowTypeEnum.BOOK_INFO)) {
				otCSSRule rule = new otCSSRule(".strongs");
				rule.SetProperty("color", "currentColor");
				stylesheet.AddRule(rule);
				rule = null;
				rule = new otCSSRule(".strongs::after");
				rule.SetProperty("content", "attr(data-strongs)");
				rule.SetProperty("font-size", "65%");
				rule.SetProperty("vertical-align", "text-top");
				stylesheet.AddRule(rule);
				rule = null;
			}
			return stylesheet;
		}

		/// <summary>
		/// Picks one set of setting ids for the window type, then emits rules scoped to
		/// body#pageRoot article. The rules cover background, text, links, red-letter, strongs,
		/// verse numbers, footnotes and index links.
		/// </summary>
		protected virtual void BuildRulesForWindowType(otStylesheet stylesheet, int windowType) {
			otString backgroundColor = otString.CreateString("background");
			otString textColor = otString.CreateString("color");
			// Initial ids, kept for any window type that matches no branch below.
			int autorotate_swipe_pref = 1270;
			int windowBg_pref = 443;
			int windowText_pref = 442;
			int windowFont_pref = 1271;
			int redLetter_pref = 447;
			int strongs_pref = 446;
			int verseNum_pref = 444;
			int footnote_pref = 445;
			int indexHyperlink_pref = 448;
			if (windowType == (int)WebWindowTypeEnum.TEXT_WINDOW) {
				autorotate_swipe_pref = 1202;
				windowBg_pref = 402;
				windowText_pref = 401;
				windowFont_pref = 110;
				redLetter_pref = 409;
				strongs_pref = 408;
				verseNum_pref = 403;
				footnote_pref = 404;
				indexHyperlink_pref = 421;
			} else if ((windowType == (int)WebWindowTypeEnum.DICTIONARY_WINDOW) || (windowType == (int)WebWindowTypeEnum.PRIMARY_DICTIONARY_WINDOW)) {
				autorotate_swipe_pref = 1202;
				windowBg_pref = 410;
				windowText_pref = 411;
				windowFont_pref = 159;
				redLetter_pref = 412;
				strongs_pref = 413;
				verseNum_pref = 414;
				footnote_pref = 415;
				indexHyperlink_pref = 422;
			} else if ((windowType == (int)WebWindowTypeEnum.RESULTS_WINDOW) || (windowType == (int)WebWindowTypeEnum.PRIMARY_RESULTS_WINDOW)) {
				autorotate_swipe_pref = 1270;
				windowBg_pref = 406;
				windowText_pref = 407;
				windowFont_pref = 160;
				redLetter_pref = 416;
				strongs_pref = 417;
				verseNum_pref = 418;
				footnote_pref = 419;
				indexHyperlink_pref = 423;
			} else if (windowType == (int)WebWindowTypeEnum.BOOK_INFO) {
				// Book info uses -1 for every color id, so each lookup below falls back to the
				// text window's ids (402, 401, 409, 408, 403, 404, 421), and swipe is treated as
				// off.
				autorotate_swipe_pref = -1;
				windowBg_pref = -1;
				windowText_pref = -1;
				windowFont_pref = 1205;
				redLetter_pref = -1;
				strongs_pref = -1;
				verseNum_pref = -1;
				footnote_pref = -1;
				indexHyperlink_pref = -1;
			}
			otString body_textView_selector = otString.CreateString("body#pageRoot article");
			otCSSRule body_textView_rule = new otCSSRule(body_textView_selector);
			// A swipe id of -1 skips the lookup and counts as off. When swipe is on, the article
			// background is transparent. For example, a text window with 1202 set gets a
			// transparent background; without it, the background is the color stored under 402.
			bool swipeToTurnPage = (autorotate_swipe_pref > 0) ? (Instance().GetBoolForId(autorotate_swipe_pref, true)) : (false);
			if (swipeToTurnPage) {
				body_textView_rule.SetProperty(backgroundColor, "transparent");
			} else {
				otColor color = null;
				if (windowBg_pref > 0) {
					color = GetColorForId(windowBg_pref);
				} else {
					color = GetColorForId(402);
				}
				if (color != null) {
					body_textView_rule.SetProperty(backgroundColor, color.GetCSSStyleHexString().ToOTString());
				}
			}
			otColor textColorValue = null;
			if (windowText_pref > 0) {
				textColorValue = GetColorForId(windowText_pref);
			} else {
				textColorValue = GetColorForId(401);
			}
			// The text color also goes on every body link, so plain links match the text unless a
			// later, more specific rule such as the .link one recolors them.
			if (textColorValue != null) {
				body_textView_rule.SetProperty(textColor, textColorValue.GetCSSStyleHexString().ToOTString());
				otCSSRule body_a_rule = new otCSSRule(otString.CreateString("body a"));
				body_a_rule.SetProperty("color", textColorValue.GetCSSStyleHexString().ToOTString());
				stylesheet.AddRule(body_a_rule);
				body_a_rule = null;
			}
			// In this method the font is used only by the book info font-size rule below.
			otFont defaultFont = null;
			if (windowFont_pref > 0) {
				defaultFont = GetFontForId(windowFont_pref);
			} else {
				defaultFont = otFontManager.Instance().GetDefaultTextEngineFont();
				if (windowType == (int)WebWindowTypeEnum.BOOK_INFO) {
					defaultFont.SetSize(12);
				}
			}
			// %1$@ repeats the article selector in each part, producing selectors such as
			// body#pageRoot article>div and body#pageRoot article li, plus div.text.
			otCSSRule reflow_removeIndentRule = new otCSSRule(otString.CreateStringWithFormat("%1$@, %1$@>div, %1$@>p, %1$@>ol, %1$@>ul, %1$@>blockquote, %1$@ li, %1$@>span, div.text", body_textView_selector.ToPlatformString()));
			stylesheet.AddRule(reflow_removeIndentRule);
			stylesheet.AddRule(body_textView_rule);
			reflow_removeIndentRule = null;
			body_textView_rule = null;
			// Book info forces the chosen font size on every element and removes vertical margins
			// and padding; with 1205 at size 14 this emits font-size 14pt !important.
			if (windowType == (int)WebWindowTypeEnum.BOOK_INFO) {
				otCSSRule bookInfoFontSizeRule = new otCSSRule("*");
				bookInfoFontSizeRule.SetProperty("font-size", otString.StringWithFormat("%1$dpt !important", defaultFont.GetSize()).ToPlatformString());
				bookInfoFontSizeRule.SetProperty("margin-top", "0 !important");
				bookInfoFontSizeRule.SetProperty("margin-bottom", "0 !important");
				bookInfoFontSizeRule.SetProperty("padding-top", "0 !important");
				bookInfoFontSizeRule.SetProperty("padding-bottom", "0 !important");
				stylesheet.AddRule(bookInfoFontSizeRule);
				bookInfoFontSizeRule = null;
			}
			// Each rule from here on is built by appending a class selector to a copy of the
			// article selector. Its color comes from the window's id or the text window fallback,
			// and the rule is added even when the color lookup returns null.
			otMutableString MsRedLetter_selector = otMutableString.CreateMutableString(body_textView_selector);
			MsRedLetter_selector.Append(" .red-letter", -1);
			otCSSRule redLetterRule = new otCSSRule(MsRedLetter_selector.ToOTString());
			otColor redLetterColor = null;
			if (redLetter_pref > 0) {
				redLetterColor = GetColorForId(redLetter_pref);
			} else {
				redLetterColor = GetColorForId(409);
			}
			if (redLetterColor != null) {
				redLetterRule.SetProperty(textColor, redLetterColor.GetCSSStyleHexString().ToOTString());
			}
			stylesheet.AddRule(redLetterRule);
			redLetterRule = null;
			otMutableString MsStrongs_selector = otMutableString.CreateMutableString(body_textView_selector);
			MsStrongs_selector.Append(" .strongs", -1);
			otCSSRule strongsRule = new otCSSRule(MsStrongs_selector.ToOTString());
			otColor strongsColor = null;
			if (strongs_pref > 0) {
				strongsColor = GetColorForId(strongs_pref);
			} else {
				strongsColor = GetColorForId(408);
			}
			// When bool 130 is set, the strongs color is left off so the currentColor rule added
			// by GenerateCSSForWindowType applies. The ::after rule below still receives the
			// strongs color.
			if ((strongsColor != null) && !Instance().GetBoolForId(130)) {
				strongsRule.SetProperty(textColor, strongsColor.GetCSSStyleHexString().ToOTString());
			}
			stylesheet.AddRule(strongsRule);
			strongsRule = null;
			otMutableString MsStrongsAfter_selector = otMutableString.CreateMutableString(body_textView_selector);
			MsStrongsAfter_selector.Append(" .strongs::after", -1);
			strongsRule = new otCSSRule(MsStrongsAfter_selector.ToOTString());
			if (strongsColor != null) {
				strongsRule.SetProperty(textColor, strongsColor.GetCSSStyleHexString().ToOTString());
			}
			stylesheet.AddRule(strongsRule);
			strongsRule = null;
			// Both colors are read again for the combined rule, from the same ids as above.
			otColor redLetterColor0 = null;
			if (redLetter_pref > 0) {
				redLetterColor0 = GetColorForId(redLetter_pref);
			} else {
				redLetterColor0 = GetColorForId(409);
			}
			otColor strongsColor0 = null;
			if (strongs_pref > 0) {
				strongsColor0 = GetColorForId(strongs_pref);
			} else {
				strongsColor0 = GetColorForId(408);
			}
			// Text that is both red-letter and strongs gets a blend of the two colors made by
			// otColor.CreateByBlendingColors, and only while bool 130 is off.
			if ((strongsColor0 != null) && (redLetterColor0 != null) && !Instance().GetBoolForId(130)) {
				otMutableString MsRedStrongs_selector = otMutableString.CreateMutableString(body_textView_selector);
				MsRedStrongs_selector.Append(" .red-letter .strongs", -1);
				otCSSRule redStrongsRule = new otCSSRule(MsRedStrongs_selector.ToOTString());
				otColor blendedColor = otColor.CreateByBlendingColors(strongsColor0, redLetterColor0);
				redStrongsRule.SetProperty(textColor, blendedColor.GetCSSStyleHexString().ToOTString());
				stylesheet.AddRule(redStrongsRule);
				redStrongsRule = null;
				blendedColor = null;
			}
			otMutableString vnumRuleSelector = otMutableString.CreateMutableString(body_textView_selector);
			vnumRuleSelector.Append(" .vnum", -1);
			otCSSRule vnumRule = new otCSSRule(vnumRuleSelector.ToOTString());
			otColor verseNumColor = null;
			if (verseNum_pref > 0) {
				verseNumColor = GetColorForId(verseNum_pref);
			} else {
				verseNumColor = GetColorForId(403);
			}
			if (verseNumColor != null) {
				vnumRule.SetProperty(textColor, verseNumColor.GetCSSStyleHexString().ToOTString());
			}
			stylesheet.AddRule(vnumRule);
			vnumRule = null;
			otMutableString fnRuleSelector = otMutableString.CreateMutableString(body_textView_selector);
			fnRuleSelector.Append(" .footnote", -1);
			otCSSRule fnRule = new otCSSRule(fnRuleSelector.ToOTString());
			otColor hyperColor = null;
			if (footnote_pref > 0) {
				hyperColor = GetColorForId(footnote_pref);
			} else {
				hyperColor = GetColorForId(404);
			}
			if (hyperColor != null) {
				fnRule.SetProperty(textColor, hyperColor.GetCSSStyleHexString().ToOTString());
			}
			stylesheet.AddRule(fnRule);
			fnRule = null;
			// Book info hides footnotes anywhere on the page, because this selector is not scoped
			// to the article.
			if (windowType == (int)WebWindowTypeEnum.BOOK_INFO) {
				fnRule = new otCSSRule(".footnote");
				fnRule.SetProperty("display", "none");
				stylesheet.AddRule(fnRule);
				fnRule = null;
			}
			// Search hits are styled outside the article scope, with color 405 for every window
			// type.
			otCSSRule hlRule = new otCSSRule(otMutableString.CreateMutableString("mark.searchHit").ToOTString());
			otColor hlBCol = GetColorForId(405);
			if (hlBCol != null) {
				hlRule.SetProperty(backgroundColor, hlBCol.GetCSSStyleHexString().ToOTString());
			}
			stylesheet.AddRule(hlRule);
			hlRule = null;
			otMutableString hyperLinkRuleSelector = otMutableString.CreateMutableString(body_textView_selector);
			hyperLinkRuleSelector.Append(" .link", -1);
			otCSSRule indexLinkRule = new otCSSRule(hyperLinkRuleSelector.ToOTString());
			otColor hyper2Color = null;
			if (indexHyperlink_pref > 0) {
				hyper2Color = GetColorForId(indexHyperlink_pref);
			} else {
				hyper2Color = GetColorForId(421);
			}
			if (hyper2Color != null) {
				indexLinkRule.SetProperty(textColor, hyper2Color.GetCSSStyleHexString().ToOTString());
			}
			stylesheet.AddRule(indexLinkRule);
			indexLinkRule = null;
			// Bool 1233, which setDefaults stores as false when it is absent, hides note links,
			// images and SVGs inside the article when set.
			if (GetBoolForId(1233)) {
				otCSSRule noteRule = new otCSSRule(otString.StringWithFormat("%1$@ a.note, %1$@ img.note, %1$@ svg.note", body_textView_selector.ToPlatformString()));
				noteRule.SetProperty("display", "none");
				stylesheet.AddRule(noteRule);
				noteRule = null;
			}
			// Book info also hides all images and tables.
			if (windowType == (int)WebWindowTypeEnum.BOOK_INFO) {
				otCSSRule imgSizeRule = new otCSSRule("img, table");
				imgSizeRule.SetProperty("display", "none");
				stylesheet.AddRule(imgSizeRule);
			}
			body_textView_selector = null;
			backgroundColor = null;
			textColor = null;
		}

		/// <summary>
		/// Because base is called directly, this class's themer check is not applied on this path.
		/// BuildRulesForWindowType's lookups all use this overload, so they skip the themer as
		/// well.
		/// </summary>
		public override otColor GetColorForId(int id) {
			// Delegates through base with a null default, so the stored color is returned. The
			// themer reads its colors through the override below, which would recurse from here.
			return base.GetColorForId(id, null);
		}

		/// <summary>
		/// When a non-default theme is active, the themer's color wins. When the themer has no
		/// color for the id, or the default theme is in use, the base lookup supplies the stored
		/// value or defaultValue.
		/// </summary>
		public override otColor GetColorForId(int id, otColor defaultValue) {
			otColor result = null;
			if (!mColorThemer.IsUsingDefaultColorTheme()) {
				result = mColorThemer.GetColorForId(id);
			}
			if (result == null) {
				result = base.GetColorForId(id, defaultValue);
			}
			return result;
		}
	}
}

/*
 * Keeps one shared set of reader preferences. Instance builds it and restores it, and
 * RestoreSettings then fills each listed ID the file lacked, inside one locked, batched step.
 * setDefaults writes plain values first, then calls the color step and the font step. The font
 * step fills the text font IDs before the Hebrew and Greek IDs that may copy them. Search
 * parameters, password data and colors live outside the ID store and pass through CustomSaveStep
 * and CustomRestoreStep as a tagged block between start and end markers. mReaderSettingsLock is
 * shared by the restore sequence and the search parameter accessors.
 */
using System;
using core.talleVia.graphics;
using core.talleVia.util;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.file;
using core.talleVia.font;
using core.sybeTor.util;
using core.melreTor.contentSync;
using core.deprecated.dortaRia.common;
using core.deprecated.dortaRia.common.gui.widgets;

namespace core.talleVia.settings {
	/// <summary>
	/// Reader preferences kept in their own settings file, plus search parameters, password data
	/// and color values written through the custom save and restore steps.
	/// </summary>
	class otDeprecatedReaderSettings : otDeprecatedSettings {
		/// <summary>
		/// Starts null and is created on demand by GetSearchParameters or SetSearchParameters, or
		/// when a saved search block is restored; CustomSaveStep skips it while null.
		/// </summary>
		protected otSearchParam mSearchParams;
		/// <summary>
		/// Written by CustomSaveStep only when non-null; CustomRestoreStep reads password data into
		/// a local object, so restoring does not set this field.
		/// </summary>
		protected otPasswordManager mPasswordManager;
		/// <summary>
		/// The source of the named colors used by setColorDefaults, and saved and restored as its
		/// own tagged part of the custom block.
		/// </summary>
		protected otColorValues mColors;

		/// <summary>
		/// Guards the restore-and-default sequence and the creation of search parameters, so two
		/// threads cannot build separate objects.
		/// </summary>
		protected otThreadMutex mReaderSettingsLock;

		/// <summary>
		/// The mutex is created first because RestoreSettings and the search parameter accessors
		/// lock on it; lock on a null reference throws ArgumentNullException.
		/// </summary>
		public otDeprecatedReaderSettings() {
			this.mReaderSettingsLock = new otThreadMutex();

			// The file name is already set when Instance calls RestoreSettings on the new object.
			this.mSettingsFileName.Strcpy("br4_reader_settings.pdb");
			// CustomSaveStep writes no search part while this stays null.
			this.mSearchParams = null;
			// Colors must exist before the first restore, because setColorDefaults reads named
			// colors through GetColors and a null here would throw NullReferenceException on the
			// very first default.
			this.mColors = new otColorValues();
		}

		/// <summary>
		/// The single shared object handed out by Instance; it is set once and never cleared in
		/// this class.
		/// </summary>
		private static otDeprecatedReaderSettings mInstance;
		/// <summary>
		/// Lazily creates the shared instance and restores it from storage on first use; the null
		/// check itself is not locked.
		/// </summary>
		public static otDeprecatedReaderSettings Instance() {
			if(mInstance == null) {
				mInstance = new otDeprecatedReaderSettings();
				// The result of RestoreSettings is ignored, so a failed read still returns an
				// instance, with defaults filled for whatever the read did not supply.
				mInstance.RestoreSettings();
			}
			return mInstance;
		}

		/// <summary>
		/// setColorDefaults reads every named color through this accessor, so it depends on mColors
		/// being set.
		/// </summary>
		public virtual otColorValues GetColors() {
			return this.mColors;
		}

		/// <summary>
		/// Defaults are applied after the stored values are read, so every default fills only an ID
		/// the file lacked and never overwrites a saved choice.
		/// </summary>
		public override bool RestoreSettings() {
			bool val = false;
			// Holding the lock across the read and the defaults keeps a concurrent
			// GetSearchParameters or SetSearchParameters call from running in between.
			lock(mReaderSettingsLock) {
				val = base.RestoreSettings();
				// The batch brackets the many Put calls made by setDefaults so they are handled as
				// one change.
				BeginBatchSettingsChanges();
				// setDefaults must run after the base read, since its existence checks are what
				// decide which IDs the file already supplied.
				setDefaults();
				EndBatchSettingsChanges();
			}
			// Returns the result of reading the file, not of applying defaults; defaults are
			// applied even when reading fails.
			return val;
		}

		/// <summary>
		/// Each ID is checked for existence before writing, so running this again after a restore
		/// is harmless and only fills gaps.
		/// </summary>
		protected virtual void setDefaults() {
			// Example: a file storing page scrolling as false keeps false, because the exists
			// check skips the Put; a file without this ID gets true.
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_mDoPageScrolling)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_mDoPageScrolling, true);
			}
			// The sync interval is a 32-bit entry defaulting to 0, so it is checked and written
			// with the Int32 calls rather than the Int16 ones used nearby.
			if(!Int32ForIdExists(otConstValues.OT_DATA_otDisplaySettings_syncIntervalInSeconds)) {
				PutInt32ForId(otConstValues.OT_DATA_otDisplaySettings_syncIntervalInSeconds, 0);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_AutomaticSync)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_AutomaticSync, true);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_EnablePromptForLastReadLocation)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_EnablePromptForLastReadLocation, true);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_AutomaticSyncOverCellularData)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_AutomaticSyncOverCellularData, true);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_AnnotationsSync)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_AnnotationsSync, true);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_DailyReadingSync)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_DailyReadingSync, true);
			}
			// This ID and SYNC_SPLIT_WINDOWS come from otContentSyncManager rather than
			// otConstValues; the option constant is cast to short to fit the Int16 entry.
			if(!Int16ForIdExists(otContentSyncManager.WINDOW_SYNC_OPTIONS)) {
				PutInt16ForId(otContentSyncManager.WINDOW_SYNC_OPTIONS, (short)otContentSyncManager.SYNC_WINDOWS_WIN1_LEAD);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_mUseScreenTapForHorizontalScrolling)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_mUseScreenTapForHorizontalScrolling, false);
			}
			if(!BoolForIdExists(otContentSyncManager.SYNC_SPLIT_WINDOWS)) {
				PutBoolForId(otContentSyncManager.SYNC_SPLIT_WINDOWS, true);
			}
			// The two last-tab IDs start at 0, and the initial title below starts as an empty
			// string.
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mIPhoneLastLibraryTab)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mIPhoneLastLibraryTab, 0);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mIPhoneLastAnnotationTab)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mIPhoneLastAnnotationTab, 0);
			}
			if(!StringForIdExists(otConstValues.OT_DATA_otDisplaySettings_mInitialIPhoneTitle)) {
				PutStringForId(otConstValues.OT_DATA_otDisplaySettings_mInitialIPhoneTitle, "");
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_LibrarySync)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_LibrarySync, true);
			}
			// A missing location defaults to verse 1, chapter 1, book 1 through SetVerse.
			if(!LocationForIdExists(otConstValues.OT_DATA_otDisplaySettings_mLastLocation)) {
				// A fresh location object is built only when none is stored; the local is cleared
				// after the Put, as with the other temporaries here.
				ot_DeprecatedBookLocation loc = new ot_DeprecatedBookLocation();
				loc.SetVerse(1, 1, 1);
				PutLocationForId(otConstValues.OT_DATA_otDisplaySettings_mLastLocation, loc);
				loc = null;
			}
			// Popup animation type, reflect intensity and log level take the fixed values 1, 200
			// and 4.
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mPopupAnimationType)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mPopupAnimationType, 1);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mPopupReflectIntensity)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mPopupReflectIntensity, 200);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mLogLevel)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mLogLevel, 4);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mSplitScreenSliderYPosition)) {
				// Both live slider positions start at -1, the same value given to the saved slider
				// positions further down.
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mSplitScreenSliderYPosition, -1);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mSplitScreenSliderXPosition)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mSplitScreenSliderXPosition, -1);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_mUseAnimationDuringVerseChooser)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_mUseAnimationDuringVerseChooser, true);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_mUseVerseChooserTextColors)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_mUseVerseChooserTextColors, true);
			}
			// All five hyperlink window options share the default 3, each written separately, so
			// changing one default leaves the others as they are.
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mOpenBibleHyperlinkInWindow)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mOpenBibleHyperlinkInWindow, 3);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mOpenNotesHyperlinkInWindow)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mOpenNotesHyperlinkInWindow, 3);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mOpenSearchResultHyperlinkInWindow)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mOpenSearchResultHyperlinkInWindow, 3);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mOpenStrongsHyperlinkInWindow)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mOpenStrongsHyperlinkInWindow, 3);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mOpenGlossHyperlinkInWindow)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mOpenGlossHyperlinkInWindow, 3);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_mLimitPopupToJustApplicableText)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_mLimitPopupToJustApplicableText, true);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mTrackBallUpDnOption)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mTrackBallUpDnOption, 1);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mIPhoneTopToolbarArrows)) {
				// The top and bottom toolbar arrow options both default to 2.
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mIPhoneTopToolbarArrows, 2);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mIPhoneBottomToolbarArrows)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mIPhoneBottomToolbarArrows, 2);
			}
			// These collections start out empty rather than absent, so later readers find an
			// existing list.
			if(!Int32CollectionForIdExists(otConstValues.OT_DATA_LibraryFavorites)) {
				// A new empty array is built for each of these four IDs, so no two IDs are handed
				// the same array object.
				otMutableArray<otInt32> mru = new otMutableArray<otInt32>();
				PutInt32CollectionForId(otConstValues.OT_DATA_LibraryFavorites, mru);
				mru = null;
			}
			if(!Int32CollectionForIdExists(otConstValues.OT_DATA_LibraryRecentDocuments)) {
				otMutableArray<otInt32> mru = new otMutableArray<otInt32>();
				PutInt32CollectionForId(otConstValues.OT_DATA_LibraryRecentDocuments, mru);
				mru = null;
			}
			if(!Int32CollectionForIdExists(otConstValues.OT_DATA_LibraryTabOrder)) {
				otMutableArray<otInt32> mru = new otMutableArray<otInt32>();
				PutInt32CollectionForId(otConstValues.OT_DATA_LibraryTabOrder, mru);
				mru = null;
			}
			if(!Int32CollectionForIdExists(otConstValues.OT_DATA_otDisplaySettings_mOneTimePopupDisplayedForProductIds)) {
				otMutableArray<otInt32> mru = new otMutableArray<otInt32>();
				PutInt32CollectionForId(otConstValues.OT_DATA_otDisplaySettings_mOneTimePopupDisplayedForProductIds, mru);
				mru = null;
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_AutohideSlider)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_AutohideSlider, false);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mSplitScreenSavedSliderYPosition)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mSplitScreenSavedSliderYPosition, -1);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_mSplitScreenSavedSliderXPosition)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_mSplitScreenSavedSliderXPosition, -1);
			}
			// This ID has no named constant; it is an Int32 entry defaulting to -1 and is filled
			// the same way as the named ones.
			if(!Int32ForIdExists(0x522/*1314*/)) {
				PutInt32ForId(0x522/*1314*/, -1);
			}
			// From here on the Put calls pass an extra false argument, unlike the earlier entries.
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_HideAnnotationsInPopups)) {
				// Only these last seven entries pass the extra argument among the plain values;
				// later, every font Put passes it too, while no color Put does.
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_HideAnnotationsInPopups, true, false);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_EnableWordCounts)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_EnableWordCounts, false, false);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_TocLengthStyle)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_TocLengthStyle, (short)0, false);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_ReadingProgressStyle)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_ReadingProgressStyle, (short)0, false);
			}
			if(!Int16ForIdExists(otConstValues.OT_DATA_otDisplaySettings_ReadingProgressMeasure)) {
				PutInt16ForId(otConstValues.OT_DATA_otDisplaySettings_ReadingProgressMeasure, (short)0, false);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_UseWKWebView)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_UseWKWebView, false, false);
			}
			if(!BoolForIdExists(otConstValues.OT_DATA_otDisplaySettings_HideAnnotationsInTextEngine)) {
				PutBoolForId(otConstValues.OT_DATA_otDisplaySettings_HideAnnotationsInTextEngine, false, false);
			}
			// Colors and fonts are filled last, after the simple values.
			setColorDefaults();
			// Fonts come after colors; the font step reads back font IDs it has just filled, so
			// its own inner order is what matters.
			setFontDefaults();
		}

		protected virtual void setFontDefaults() {
			// The no-argument form fills only gaps; passing true to the overload instead
			// overwrites every font ID.
			setFontDefaults(false);
		}

		/// <summary>
		/// With forceDefault true every font ID is overwritten; otherwise only missing IDs are
		/// filled.
		/// </summary>
		protected virtual void setFontDefaults(bool forceDefault) {
			// font is a scratch object reused for each built font, and defaultFont holds the
			// Hebrew default fetched once below.
			otFont font;
			otFont defaultFont;
			// The first three IDs are filled before the Hebrew and Greek blocks, because those
			// blocks may copy them when no script font is available.
			if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mFont)) {
				// The text engine default is fetched anew for each ID, so each ID receives
				// whatever the font manager returns at that call.
				PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mFont_Win2)) {
				PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_Win2, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mFont_Popup)) {
				PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_Popup, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mFont_QuickDetails)) {
				// QuickDetails and Notes fonts are built from scratch as 14 point Helvetica,
				// independent of the text engine font.
				font = new otFont();
				font.SetFace("Helvetica");
				font.SetSize(14);
				PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_QuickDetails, font, false);
				font = null;
			}
			if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mFont_FloatingWindow)) {
				PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_FloatingWindow, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mFont_StudyGuide)) {
				// Starts from a copy of the text engine font and makes it six points smaller, so a
				// 20 point default becomes 14.
				font = new otFont(otFontManager.Instance().GetDefaultTextEngineFont());
				font.SetFace("Helvetica");
				// Example: a 12 point text engine default gives 6; the subtraction applies no
				// lower bound.
				font.SetSize(font.GetSize() - 6);
				PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_StudyGuide, font, false);
				font = null;
			}
			if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_NotesFont)) {
				font = new otFont();
				font.SetFace("Helvetica");
				font.SetSize(14);
				PutFontForId(otConstValues.OT_DATA_otDisplaySettings_NotesFont, font, false);
				font = null;
			}
			// When no Hebrew font exists, each Hebrew ID copies the matching text font ID set
			// above, so those IDs must be filled first.
			defaultFont = otFontManager.Instance().GetDefaultHebrewFont();
			// A null Hebrew default selects the copying branch below instead of this one.
			if(defaultFont != null) {
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont, defaultFont, false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_Win2)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_Win2, defaultFont, false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_Popup)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_Popup, defaultFont, false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewUnicodeFont_QuickDetails)) {
					// QuickDetails is the one Hebrew ID that gets a resized copy, at 16 point,
					// instead of the default Hebrew font object itself.
					font = new otFont(defaultFont);
					font.SetSize(16);
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewUnicodeFont_QuickDetails, font, false);
					font = null;
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_StudyGuide)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_StudyGuide, defaultFont, false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_FloatingWindow)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_FloatingWindow, defaultFont, false);
				}
			} else {
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont)) {
					// With forceDefault true, mFont was overwritten above, so this copy takes the
					// fresh text engine default rather than an older stored font.
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont, GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont), false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_Win2)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_Win2, GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_Win2), false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_Popup)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_Popup, GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_Popup), false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewUnicodeFont_QuickDetails)) {
					// In this branch QuickDetails copies the text engine default rather than
					// mFont_QuickDetails, and sets it to 16 point.
					font = new otFont(otFontManager.Instance().GetDefaultTextEngineFont());
					font.SetSize(16);
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewUnicodeFont_QuickDetails, font, false);
					font = null;
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_StudyGuide)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_StudyGuide, GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_StudyGuide), false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_FloatingWindow)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mHebrewFont_FloatingWindow, GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_FloatingWindow), false);
				}
			}
			// With a Greek font, even IDs that already exist are checked: a stored face differing
			// from the default face, ignoring case, is replaced by the default Greek font.
			otFont defaultFont2 = otFontManager.Instance().GetDefaultGreekFont();
			// Unlike the Hebrew block, each Greek ID has an else branch, so stored Greek fonts are
			// checked against the default face on every run, not just when absent.
			if(defaultFont2 != null) {
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont, defaultFont2, false);
				} else {
					// Example: a stored face differing from the default only in letter case counts
					// as equal and is kept; any other face makes the ID take defaultFont2 itself,
					// size included.
					font = GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont);
					// A stored ID that reads back null is left alone.
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont, defaultFont2, false);
						}
					}
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Win2)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Win2, defaultFont2, false);
				} else {
					font = GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Win2);
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Win2, defaultFont2, false);
						}
					}
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Popup)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Popup, defaultFont2, false);
				} else {
					font = GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Popup);
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Popup, defaultFont2, false);
						}
					}
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_QuickDetails)) {
					// A missing QuickDetails ID gets a 14 point copy of the Greek default, while a
					// face mismatch in the else branch stores defaultFont2 without resizing it.
					font = new otFont(defaultFont2);
					font.SetSize(14);
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_QuickDetails, font, false);
				} else {
					font = GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_QuickDetails);
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_QuickDetails, defaultFont2, false);
						}
					}
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_StudyGuide)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_StudyGuide, defaultFont2, false);
				} else {
					font = GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_StudyGuide);
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_StudyGuide, defaultFont2, false);
						}
					}
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_FloatingWindow)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_FloatingWindow, defaultFont2, false);
				} else {
					font = GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_FloatingWindow);
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_FloatingWindow, defaultFont2, false);
						}
					}
				}
			} else {
				// Without a Greek font, each Greek ID copies its matching text font ID, so those
				// must already be filled.
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont)) {
					// Each Greek ID here copies the text font ID of the same window, which holds
					// the fresh default when forceDefault is true and the stored font otherwise.
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont, GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont), false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Win2)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Win2, GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_Win2), false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Popup)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_Popup, GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_Popup), false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_QuickDetails)) {
					// Unlike the Hebrew fallback, Greek QuickDetails copies the stored
					// mFont_QuickDetails, which is the 14 point Helvetica when it was defaulted
					// above.
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_QuickDetails, GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_QuickDetails), false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_StudyGuide)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_StudyGuide, GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_StudyGuide), false);
				}
				if(forceDefault || !FontForIdExists(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_FloatingWindow)) {
					PutFontForId(otConstValues.OT_DATA_otDisplaySettings_mGreekFont_FloatingWindow, GetFontForId(otConstValues.OT_DATA_otDisplaySettings_mFont_FloatingWindow), false);
				}
			}
		}

		protected virtual void setColorDefaults() {
			// Fills only missing color IDs; the overload called with true resets them all.
			setColorDefaults(false);
		}

		/// <summary>
		/// Most defaults come from the named colors of mColors, so mColors must exist before this
		/// runs.
		/// </summary>
		protected virtual void setColorDefaults(bool forceDefault) {
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_mainForeColor)) {
				// The main, second, popup and floating windows each get foreground, background,
				// verse number, footnote, Strongs, words-of-Jesus and hyperlink colors, each ID
				// checked and written on its own.
				PutColorForId(otConstValues.OT_DATA_otColorValues_mainForeColor, GetColors().black);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_mainBackColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_mainBackColor, GetColors().white);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_verseNumberColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_verseNumberColor, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_footnoteRenderColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_footnoteRenderColor, GetColors().darkGreen);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_searchResultMatchBackground)) {
				// Two entries take explicit component values instead of a named color.
				otColor color = new otColor(233, 227, 214, 250);
				PutColorForId(otConstValues.OT_DATA_otColorValues_searchResultMatchBackground, color);
				color = null;
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_searchResultCurrentHitMatchBackground)) {
				otColor color = new otColor(230, 201, 139, 170);
				PutColorForId(otConstValues.OT_DATA_otColorValues_searchResultCurrentHitMatchBackground, color);
				color = null;
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_popupBackColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_popupBackColor, GetColors().lightTan);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_popupForeColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_popupForeColor, GetColors().sepia);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_strongsColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_strongsColor, GetColors().mediumGray);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_wordsOfJesus)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_wordsOfJesus, GetColors().darkRed);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_win2BackColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_win2BackColor, GetColors().antiquewhite);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_win2ForeColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_win2ForeColor, GetColors().black);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_win2WordsOfJesus)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_win2WordsOfJesus, GetColors().darkRed);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_win2StrongsColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_win2StrongsColor, GetColors().mediumGray);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_win2VerseNumberColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_win2VerseNumberColor, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_win2FootnoteRenderColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_win2FootnoteRenderColor, GetColors().darkGreen);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_popupWordsOfJesus)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_popupWordsOfJesus, GetColors().darkRed);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_popupStrongsColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_popupStrongsColor, GetColors().mediumGray);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_popupVerseNumberColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_popupVerseNumberColor, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_popupFootnoteRenderColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_popupFootnoteRenderColor, GetColors().darkGreen);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_focusVisual)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_focusVisual, GetColors().appleBlue);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_hyperlinkUnderline)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_hyperlinkUnderline, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_win2HyperlinkUnderline)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_win2HyperlinkUnderline, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_popupHyperlinkUnderline)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_popupHyperlinkUnderline, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_floatingWinForeColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_floatingWinForeColor, GetColors().sepia);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_floatingWinBackColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_floatingWinBackColor, GetColors().lightTan);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_floatingWinVerseNumberColor)) {
				// The floating window uses brown, olive and firebrick where the main window uses
				// blue, dark green and dark red.
				PutColorForId(otConstValues.OT_DATA_otColorValues_floatingWinVerseNumberColor, GetColors().brown);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_floatingWinFootnoteRenderColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_floatingWinFootnoteRenderColor, GetColors().olive);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_floatingStrongsColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_floatingStrongsColor, GetColors().mediumGray);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_floatingWordsOfJesus)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_floatingWordsOfJesus, GetColors().firebrick);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_floatingWinHyperlinkUnderline)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_floatingWinHyperlinkUnderline, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_notesForeColor)) {
				// Notes and the resource guide get only foreground and background, both black on
				// light gray.
				PutColorForId(otConstValues.OT_DATA_otColorValues_notesForeColor, GetColors().black);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_notesBackColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_notesBackColor, GetColors().lightGray);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_resourceGuideForeColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_resourceGuideForeColor, GetColors().black);
			}
			if(forceDefault || !ColorForIdExists(otConstValues.OT_DATA_otColorValues_resourceGuideBackColor)) {
				PutColorForId(otConstValues.OT_DATA_otColorValues_resourceGuideBackColor, GetColors().lightGray);
			}
		}

		/// <summary>
		/// When the setting manager is missing or saving is switched off, nothing is written and
		/// success is reported.
		/// </summary>
		public override bool SaveSettings() {
			bool retVal;
			// The check comes before any state changes, so a skipped save leaves mSaving as it
			// was.
			if(otSettingManager.Instance() == null || otSettingManager.Instance().DontSaveSettings()) {
				return true;
			}
			mSaving = true;
			this.mSaving = false;
			// Whatever the base save reports, true or false, is returned unchanged.
			retVal = base.SaveSettings();
			return retVal;
		}

		/// <summary>
		/// Creates empty search parameters on first request, so callers never get null.
		/// </summary>
		public virtual otSearchParam GetSearchParameters() {
			// Example: on a fresh instance the first call creates the object, and every later call
			// returns that same reference.
			lock(mReaderSettingsLock) {
				if(mSearchParams == null) {
					mSearchParams = new otSearchParam();
				}
			}
			// The field is read after the lock is released; since SetSearchParameters copies into
			// this same object, later values show through a reference already handed out.
			return mSearchParams;
		}

		/// <summary>
		/// A null argument is ignored; otherwise the values are copied into the held object rather
		/// than keeping the caller's instance.
		/// </summary>
		public virtual void SetSearchParameters(otSearchParam _params) {
			lock(mReaderSettingsLock) {
				// Returning from inside the lock statement still releases the mutex.
				if(_params == null) {
					return;
				}
				if(mSearchParams == null) {
					mSearchParams = new otSearchParam();
				}
				this.mSearchParams.Copy(_params);
			}
		}

		/// <summary>
		/// Returns mPasswordManager as held, which can be null; CustomRestoreStep restores password
		/// data into a separate local object rather than into this field.
		/// </summary>
		public virtual otPasswordManager GetPasswordManager() {
			return mPasswordManager;
		}

		/// <summary>
		/// Writes the block as a 300 start marker, then for each present part its ID and a zero
		/// count followed by its data, and finally the 33267 end marker.
		/// </summary>
		protected override bool CustomSaveStep(otByteBuilder byteBuilder) {
			// A null builder fails the step before any marker is written.
			if(byteBuilder == null) {
				return false;
			}
			// CustomRestoreStep reads nothing unless this start marker comes first.
			byteBuilder.PutNextInt16_Arm(otConstValues.OT_DATA_otReaderSettings_SectionID_Begin);
			if(mSearchParams != null) {
				// The parts are written as search, password, colors, but the restore switch
				// accepts them in any order.
				byteBuilder.PutNextInt16_Arm(otConstValues.OT_DATA_otDisplaySettings_searchParameters);
				byteBuilder.PutNextInt16_Arm(0);
				mSearchParams.SaveSettings(byteBuilder);
			}
			if(mPasswordManager != null) {
				// The password part uses the same number, 0x44C, as the matching case in
				// CustomRestoreStep; the two must stay equal, or restore stops at an unknown tag.
				byteBuilder.PutNextInt16_Arm(0x44C/*1100*/);
				byteBuilder.PutNextInt16_Arm(0);
				mPasswordManager.SaveSettings(byteBuilder);
			}
			if(mColors != null) {
				// mColors is created in the constructor, so this part is normally present on each
				// save.
				byteBuilder.PutNextInt16_Arm(otConstValues.OT_DATA_otDisplaySettings_mColors);
				byteBuilder.PutNextInt16_Arm(0);
				mColors.SaveSettings(byteBuilder);
			}
			// The end marker is written even when no part was present, so an empty block is just
			// the start marker followed by the end marker.
			byteBuilder.PutNextInt16_Arm(otConstValues.OT_DATA_otReaderSettings_SectionID_End);
			return true;
		}
		/// <summary>
		/// Reads the tagged parts written by CustomSaveStep and returns true only when the 33267
		/// end marker is reached.
		/// </summary>
		protected override bool CustomRestoreStep(otByteParser byteParser) {
			if(byteParser == null) {
				return false;
			}
			bool retVal = false;
			bool running = true;
			// Caps the loop at 250 tags so a damaged file without an end marker cannot loop
			// forever.
			int iterations = 250;
			// The first Int16 must be the start marker; anything else returns false after
			// consuming just that one value.
			int tag = byteParser.NextInt16_FromArm();
			if(tag == otConstValues.OT_DATA_otReaderSettings_SectionID_Begin) {
				tag = byteParser.NextInt16_FromArm();
				// iterations counts down once per tag; if 250 tags pass without the end marker,
				// the loop stops with retVal still false.
				while(running && iterations-- > 0) {
					// Every tag is followed by a count; only the location entries use it, as the
					// number of locations to read.
					int count = byteParser.NextInt16_FromArm();
					switch(tag) {
						case otConstValues.OT_DATA_otDisplaySettings_mShortcuts:
							// This tag is read here even though the save step never writes it.
							otShortcutMapping.RestoreSettings(byteParser);
							break;
						case otConstValues.OT_DATA_otDisplaySettings_searchParameters:
							// Restored search values go into the held object, created first if
							// needed, so references already returned by GetSearchParameters see
							// them.
							if(mSearchParams == null) {
								mSearchParams = new otSearchParam();
							}
							mSearchParams.RestoreSettings(byteParser);
							break;
						case 0x44C/*1100*/:
							// The data is read so the parser moves past it to the next tag.
							otPasswordManager passwordManager = new otPasswordManager();
							passwordManager.RestoreSettings(byteParser);
							break;
						case otConstValues.OT_DATA_LastLocations:
							// Each location is read in turn so the parser moves past all of them.
							for(int i = 0 ; i < count ; i++) {
								ot_DeprecatedBookLocation loc = new ot_DeprecatedBookLocation();
								loc.RestoreSettings(byteParser);
							}
							break;
						case otConstValues.OT_DATA_otDisplaySettings_mColors:
							// mColors is recreated only if null; normally the object made in the
							// constructor is refilled in place.
							if(mColors == null) {
								mColors = new otColorValues();
							}
							mColors.RestoreSettings(byteParser);
							break;
						case otConstValues.OT_DATA_otReaderSettings_SectionID_End:
							// Only this case sets retVal true, so every other way out of the loop
							// reports failure.
							retVal = true;
							running = false;
							break;
						// An unknown tag ends the read with failure, because its data length
						// cannot be known to skip it.
						default:
							retVal = false;
							running = false;
							break;
					}
					// The next tag is read only while the loop goes on, so nothing is read past
					// the end marker.
					if(running) {
						tag = byteParser.NextInt16_FromArm();
					}
				}
			}
			// False comes back for a null parser, a missing start marker, an unknown tag or an
			// exhausted tag cap.
			return retVal;
		}
	}
}

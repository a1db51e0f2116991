using System;
using core.talleVia.graphics;
using core.talleVia.util;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.file;
using core.talleVia.font;
using core.sybeTor.util;
using core.melreTor.contentSync;
using core.deprecated.dortaRia.common.gui.widgets;

namespace core.talleVia.settings {
	/// <summary>
	/// Reader preferences kept in their own settings file, plus search parameters, password data
	/// and color values written through the custom save and restore steps.
	/// </summary>
	class otDeprecatedReaderSettings : otDeprecatedSettings {
		protected otSearchParam mSearchParams;
		protected otPasswordManager mPasswordManager;
		protected otColorValues mColors;

		/// <summary>
		/// Guards the restore-and-default sequence and the creation of search parameters, so two
		/// threads cannot build separate objects.
		/// </summary>
		protected otThreadMutex mReaderSettingsLock;

		public otDeprecatedReaderSettings() {
			this.mReaderSettingsLock = new otThreadMutex();

			this.mSettingsFileName.Strcpy("br4_reader_settings.pdb");
			this.mSearchParams = null;
			this.mColors = new otColorValues();
		}

		private static otDeprecatedReaderSettings mInstance;
		/// <summary>
		/// Lazily creates the shared instance and restores it from storage on first use; the null
		/// check itself is not locked.
		/// </summary>
		public static otDeprecatedReaderSettings Instance() {
			if(mInstance == null) {
				mInstance = new otDeprecatedReaderSettings();
				mInstance.RestoreSettings();
			}
			return mInstance;
		}

		public virtual otColorValues GetColors() {
			return this.mColors;
		}

		/// <summary>
		/// Defaults are applied after the stored values are read, so every default fills only an ID
		/// the file lacked and never overwrites a saved choice.
		/// </summary>
		public override bool RestoreSettings() {
			bool val = false;
			lock(mReaderSettingsLock) {
				val = base.RestoreSettings();
				// The batch brackets the many Put calls made by setDefaults so they are handled as
				// one change.
				BeginBatchSettingsChanges();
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
			if(!BoolForIdExists(0x91/*145*/)) {
				PutBoolForId(0x91/*145*/, true);
			}
			if(!Int32ForIdExists(0x4FB/*1275*/)) {
				PutInt32ForId(0x4FB/*1275*/, 0);
			}
			if(!BoolForIdExists(0x515/*1301*/)) {
				PutBoolForId(0x515/*1301*/, true);
			}
			if(!BoolForIdExists(0x524/*1316*/)) {
				PutBoolForId(0x524/*1316*/, true);
			}
			if(!BoolForIdExists(0x513/*1299*/)) {
				PutBoolForId(0x513/*1299*/, true);
			}
			if(!BoolForIdExists(0x50E/*1294*/)) {
				PutBoolForId(0x50E/*1294*/, true);
			}
			if(!BoolForIdExists(0x50A/*1290*/)) {
				PutBoolForId(0x50A/*1290*/, true);
			}
			if(!Int16ForIdExists(otContentSyncManager.WINDOW_SYNC_OPTIONS)) {
				PutInt16ForId(otContentSyncManager.WINDOW_SYNC_OPTIONS, (short)otContentSyncManager.SYNC_WINDOWS_WIN1_LEAD);
			}
			if(!BoolForIdExists(0x9C/*156*/)) {
				PutBoolForId(0x9C/*156*/, false);
			}
			if(!BoolForIdExists(otContentSyncManager.SYNC_SPLIT_WINDOWS)) {
				PutBoolForId(otContentSyncManager.SYNC_SPLIT_WINDOWS, true);
			}
			if(!Int16ForIdExists(0x6B/*107*/)) {
				PutInt16ForId(0x6B/*107*/, 0);
			}
			if(!Int16ForIdExists(0x92/*146*/)) {
				PutInt16ForId(0x92/*146*/, 0);
			}
			if(!StringForIdExists(0xAE/*174*/)) {
				PutStringForId(0xAE/*174*/, "");
			}
			if(!BoolForIdExists(0x51E/*1310*/)) {
				PutBoolForId(0x51E/*1310*/, true);
			}
			// A missing location defaults to verse 1, chapter 1, book 1 through SetVerse.
			if(!LocationForIdExists(0x6D/*109*/)) {
				ot_DeprecatedBookLocation loc = new ot_DeprecatedBookLocation();
				loc.SetVerse(1, 1, 1);
				PutLocationForId(0x6D/*109*/, loc);
				loc = null;
			}
			if(!Int16ForIdExists(0x84/*132*/)) {
				PutInt16ForId(0x84/*132*/, 1);
			}
			if(!Int16ForIdExists(0x9A/*154*/)) {
				PutInt16ForId(0x9A/*154*/, 200);
			}
			if(!Int16ForIdExists(0xAA/*170*/)) {
				PutInt16ForId(0xAA/*170*/, 4);
			}
			if(!Int16ForIdExists(0x89/*137*/)) {
				PutInt16ForId(0x89/*137*/, -1);
			}
			if(!Int16ForIdExists(0x8F/*143*/)) {
				PutInt16ForId(0x8F/*143*/, -1);
			}
			if(!BoolForIdExists(0xAF/*175*/)) {
				PutBoolForId(0xAF/*175*/, true);
			}
			if(!BoolForIdExists(0xB0/*176*/)) {
				PutBoolForId(0xB0/*176*/, true);
			}
			if(!Int16ForIdExists(0x7E/*126*/)) {
				PutInt16ForId(0x7E/*126*/, 3);
			}
			if(!Int16ForIdExists(0x7F/*127*/)) {
				PutInt16ForId(0x7F/*127*/, 3);
			}
			if(!Int16ForIdExists(0x81/*129*/)) {
				PutInt16ForId(0x81/*129*/, 3);
			}
			if(!Int16ForIdExists(0x83/*131*/)) {
				PutInt16ForId(0x83/*131*/, 3);
			}
			if(!Int16ForIdExists(0x9E/*158*/)) {
				PutInt16ForId(0x9E/*158*/, 3);
			}
			if(!BoolForIdExists(0x80/*128*/)) {
				PutBoolForId(0x80/*128*/, true);
			}
			if(!Int16ForIdExists(0x67/*103*/)) {
				PutInt16ForId(0x67/*103*/, 1);
			}
			if(!Int16ForIdExists(0xB4/*180*/)) {
				PutInt16ForId(0xB4/*180*/, 2);
			}
			if(!Int16ForIdExists(0xB5/*181*/)) {
				PutInt16ForId(0xB5/*181*/, 2);
			}
			// These collections start out empty rather than absent, so later readers find an
			// existing list.
			if(!Int32CollectionForIdExists(0x7A/*122*/)) {
				otMutableArray<otInt32> mru = new otMutableArray<otInt32>();
				PutInt32CollectionForId(0x7A/*122*/, mru);
				mru = null;
			}
			if(!Int32CollectionForIdExists(0x4B1/*1201*/)) {
				otMutableArray<otInt32> mru = new otMutableArray<otInt32>();
				PutInt32CollectionForId(0x4B1/*1201*/, mru);
				mru = null;
			}
			if(!Int32CollectionForIdExists(0x7B/*123*/)) {
				otMutableArray<otInt32> mru = new otMutableArray<otInt32>();
				PutInt32CollectionForId(0x7B/*123*/, mru);
				mru = null;
			}
			if(!Int32CollectionForIdExists(0x77/*119*/)) {
				otMutableArray<otInt32> mru = new otMutableArray<otInt32>();
				PutInt32CollectionForId(0x77/*119*/, mru);
				mru = null;
			}
			if(!BoolForIdExists(0xB7/*183*/)) {
				PutBoolForId(0xB7/*183*/, false);
			}
			if(!Int16ForIdExists(0x8A/*138*/)) {
				PutInt16ForId(0x8A/*138*/, -1);
			}
			if(!Int16ForIdExists(0x90/*144*/)) {
				PutInt16ForId(0x90/*144*/, -1);
			}
			if(!Int32ForIdExists(0x522/*1314*/)) {
				PutInt32ForId(0x522/*1314*/, -1);
			}
			// From here on the Put calls pass an extra false argument, unlike the earlier entries.
			if(!BoolForIdExists(0x527/*1319*/)) {
				PutBoolForId(0x527/*1319*/, true, false);
			}
			if(!BoolForIdExists(0x529/*1321*/)) {
				PutBoolForId(0x529/*1321*/, false, false);
			}
			if(!Int16ForIdExists(0x52A/*1322*/)) {
				PutInt16ForId(0x52A/*1322*/, (short)0, false);
			}
			if(!Int16ForIdExists(0x52B/*1323*/)) {
				PutInt16ForId(0x52B/*1323*/, (short)0, false);
			}
			if(!Int16ForIdExists(0x52C/*1324*/)) {
				PutInt16ForId(0x52C/*1324*/, (short)0, false);
			}
			if(!BoolForIdExists(0x52D/*1325*/)) {
				PutBoolForId(0x52D/*1325*/, false, false);
			}
			if(!BoolForIdExists(0x4D1/*1233*/)) {
				PutBoolForId(0x4D1/*1233*/, false, false);
			}
			// Colors and fonts are filled last, after the simple values.
			setColorDefaults();
			setFontDefaults();
		}

		protected virtual void setFontDefaults() {
			setFontDefaults(false);
		}

		/// <summary>
		/// With forceDefault true every font ID is overwritten; otherwise only missing IDs are
		/// filled.
		/// </summary>
		protected virtual void setFontDefaults(bool forceDefault) {
			otFont font;
			otFont defaultFont;
			// The first three IDs are filled before the Hebrew and Greek blocks, because those
			// blocks may copy them when no script font is available.
			if(forceDefault || !FontForIdExists(0x6E/*110*/)) {
				PutFontForId(0x6E/*110*/, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if(forceDefault || !FontForIdExists(0x9F/*159*/)) {
				PutFontForId(0x9F/*159*/, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if(forceDefault || !FontForIdExists(0xA0/*160*/)) {
				PutFontForId(0xA0/*160*/, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if(forceDefault || !FontForIdExists(0x516/*1302*/)) {
				font = new otFont();
				font.SetFace("Helvetica");
				font.SetSize(14);
				PutFontForId(0x516/*1302*/, font, false);
				font = null;
			}
			if(forceDefault || !FontForIdExists(0x4F7/*1271*/)) {
				PutFontForId(0x4F7/*1271*/, otFontManager.Instance().GetDefaultTextEngineFont(), false);
			}
			if(forceDefault || !FontForIdExists(0x4B5/*1205*/)) {
				// Starts from a copy of the text engine font and makes it six points smaller, so a
				// 20 point default becomes 14.
				font = new otFont(otFontManager.Instance().GetDefaultTextEngineFont());
				font.SetFace("Helvetica");
				font.SetSize(font.GetSize() - 6);
				PutFontForId(0x4B5/*1205*/, font, false);
				font = null;
			}
			if(forceDefault || !FontForIdExists(0x4CF/*1231*/)) {
				font = new otFont();
				font.SetFace("Helvetica");
				font.SetSize(14);
				PutFontForId(0x4CF/*1231*/, font, false);
				font = null;
			}
			// When no Hebrew font exists, each Hebrew ID copies the matching text font ID set
			// above, so those IDs must be filled first.
			defaultFont = otFontManager.Instance().GetDefaultHebrewFont();
			if(defaultFont != null) {
				if(forceDefault || !FontForIdExists(0xB1/*177*/)) {
					PutFontForId(0xB1/*177*/, defaultFont, false);
				}
				if(forceDefault || !FontForIdExists(0xB2/*178*/)) {
					PutFontForId(0xB2/*178*/, defaultFont, false);
				}
				if(forceDefault || !FontForIdExists(0xB3/*179*/)) {
					PutFontForId(0xB3/*179*/, defaultFont, false);
				}
				if(forceDefault || !FontForIdExists(0x518/*1304*/)) {
					font = new otFont(defaultFont);
					font.SetSize(16);
					PutFontForId(0x518/*1304*/, font, false);
					font = null;
				}
				if(forceDefault || !FontForIdExists(0x4B8/*1208*/)) {
					PutFontForId(0x4B8/*1208*/, defaultFont, false);
				}
				if(forceDefault || !FontForIdExists(0x4FA/*1274*/)) {
					PutFontForId(0x4FA/*1274*/, defaultFont, false);
				}
			} else {
				if(forceDefault || !FontForIdExists(0xB1/*177*/)) {
					PutFontForId(0xB1/*177*/, GetFontForId(0x6E/*110*/), false);
				}
				if(forceDefault || !FontForIdExists(0xB2/*178*/)) {
					PutFontForId(0xB2/*178*/, GetFontForId(0x9F/*159*/), false);
				}
				if(forceDefault || !FontForIdExists(0xB3/*179*/)) {
					PutFontForId(0xB3/*179*/, GetFontForId(0xA0/*160*/), false);
				}
				if(forceDefault || !FontForIdExists(0x518/*1304*/)) {
					font = new otFont(otFontManager.Instance().GetDefaultTextEngineFont());
					font.SetSize(16);
					PutFontForId(0x518/*1304*/, font, false);
					font = null;
				}
				if(forceDefault || !FontForIdExists(0x4B8/*1208*/)) {
					PutFontForId(0x4B8/*1208*/, GetFontForId(0x4B5/*1205*/), false);
				}
				if(forceDefault || !FontForIdExists(0x4FA/*1274*/)) {
					PutFontForId(0x4FA/*1274*/, GetFontForId(0x4F7/*1271*/), false);
				}
			}
			// With a Greek font, even IDs that already exist are checked: a stored face differing
			// from the default face, ignoring case, is replaced by the default Greek font.
			otFont defaultFont2 = otFontManager.Instance().GetDefaultGreekFont();
			if(defaultFont2 != null) {
				if(forceDefault || !FontForIdExists(0x76/*118*/)) {
					PutFontForId(0x76/*118*/, defaultFont2, false);
				} else {
					font = GetFontForId(0x76/*118*/);
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(0x76/*118*/, defaultFont2, false);
						}
					}
				}
				if(forceDefault || !FontForIdExists(0xA1/*161*/)) {
					PutFontForId(0xA1/*161*/, defaultFont2, false);
				} else {
					font = GetFontForId(0xA1/*161*/);
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(0xA1/*161*/, defaultFont2, false);
						}
					}
				}
				if(forceDefault || !FontForIdExists(0xA2/*162*/)) {
					PutFontForId(0xA2/*162*/, defaultFont2, false);
				} else {
					font = GetFontForId(0xA2/*162*/);
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(0xA2/*162*/, defaultFont2, false);
						}
					}
				}
				if(forceDefault || !FontForIdExists(0x517/*1303*/)) {
					font = new otFont(defaultFont2);
					font.SetSize(14);
					PutFontForId(0x517/*1303*/, font, false);
				} else {
					font = GetFontForId(0x517/*1303*/);
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(0x517/*1303*/, defaultFont2, false);
						}
					}
				}
				if(forceDefault || !FontForIdExists(0x4B6/*1206*/)) {
					PutFontForId(0x4B6/*1206*/, defaultFont2, false);
				} else {
					font = GetFontForId(0x4B6/*1206*/);
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(0x4B6/*1206*/, defaultFont2, false);
						}
					}
				}
				if(forceDefault || !FontForIdExists(0x4F8/*1272*/)) {
					PutFontForId(0x4F8/*1272*/, defaultFont2, false);
				} else {
					font = GetFontForId(0x4F8/*1272*/);
					if(font != null) {
						if(!(font.GetFace().Equals((string)defaultFont2.GetFace(), true))) {
							font.SetFace(defaultFont2.GetFace());
							PutFontForId(0x4F8/*1272*/, defaultFont2, false);
						}
					}
				}
			} else {
				// Without a Greek font, each Greek ID copies its matching text font ID, so those
				// must already be filled.
				if(forceDefault || !FontForIdExists(0x76/*118*/)) {
					PutFontForId(0x76/*118*/, GetFontForId(0x6E/*110*/), false);
				}
				if(forceDefault || !FontForIdExists(0xA1/*161*/)) {
					PutFontForId(0xA1/*161*/, GetFontForId(0x9F/*159*/), false);
				}
				if(forceDefault || !FontForIdExists(0xA2/*162*/)) {
					PutFontForId(0xA2/*162*/, GetFontForId(0xA0/*160*/), false);
				}
				if(forceDefault || !FontForIdExists(0x517/*1303*/)) {
					PutFontForId(0x517/*1303*/, GetFontForId(0x516/*1302*/), false);
				}
				if(forceDefault || !FontForIdExists(0x4B6/*1206*/)) {
					PutFontForId(0x4B6/*1206*/, GetFontForId(0x4B5/*1205*/), false);
				}
				if(forceDefault || !FontForIdExists(0x4F8/*1272*/)) {
					PutFontForId(0x4F8/*1272*/, GetFontForId(0x4F7/*1271*/), false);
				}
			}
		}

		protected virtual void setColorDefaults() {
			setColorDefaults(false);
		}

		/// <summary>
		/// Most defaults come from the named colors of mColors, so mColors must exist before this
		/// runs.
		/// </summary>
		protected virtual void setColorDefaults(bool forceDefault) {
			if(forceDefault || !ColorForIdExists(0x191/*401*/)) {
				PutColorForId(0x191/*401*/, GetColors().black);
			}
			if(forceDefault || !ColorForIdExists(0x192/*402*/)) {
				PutColorForId(0x192/*402*/, GetColors().white);
			}
			if(forceDefault || !ColorForIdExists(0x193/*403*/)) {
				PutColorForId(0x193/*403*/, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(0x194/*404*/)) {
				PutColorForId(0x194/*404*/, GetColors().darkGreen);
			}
			if(forceDefault || !ColorForIdExists(0x195/*405*/)) {
				// Two entries take explicit component values instead of a named color.
				otColor color = new otColor(233, 227, 214, 250);
				PutColorForId(0x195/*405*/, color);
				color = null;
			}
			if(forceDefault || !ColorForIdExists(0x1C5/*453*/)) {
				otColor color = new otColor(230, 201, 139, 170);
				PutColorForId(0x1C5/*453*/, color);
				color = null;
			}
			if(forceDefault || !ColorForIdExists(0x196/*406*/)) {
				PutColorForId(0x196/*406*/, GetColors().lightTan);
			}
			if(forceDefault || !ColorForIdExists(0x197/*407*/)) {
				PutColorForId(0x197/*407*/, GetColors().sepia);
			}
			if(forceDefault || !ColorForIdExists(0x198/*408*/)) {
				PutColorForId(0x198/*408*/, GetColors().mediumGray);
			}
			if(forceDefault || !ColorForIdExists(0x199/*409*/)) {
				PutColorForId(0x199/*409*/, GetColors().darkRed);
			}
			if(forceDefault || !ColorForIdExists(0x19A/*410*/)) {
				PutColorForId(0x19A/*410*/, GetColors().antiquewhite);
			}
			if(forceDefault || !ColorForIdExists(0x19B/*411*/)) {
				PutColorForId(0x19B/*411*/, GetColors().black);
			}
			if(forceDefault || !ColorForIdExists(0x19C/*412*/)) {
				PutColorForId(0x19C/*412*/, GetColors().darkRed);
			}
			if(forceDefault || !ColorForIdExists(0x19D/*413*/)) {
				PutColorForId(0x19D/*413*/, GetColors().mediumGray);
			}
			if(forceDefault || !ColorForIdExists(0x19E/*414*/)) {
				PutColorForId(0x19E/*414*/, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(0x19F/*415*/)) {
				PutColorForId(0x19F/*415*/, GetColors().darkGreen);
			}
			if(forceDefault || !ColorForIdExists(0x1A0/*416*/)) {
				PutColorForId(0x1A0/*416*/, GetColors().darkRed);
			}
			if(forceDefault || !ColorForIdExists(0x1A1/*417*/)) {
				PutColorForId(0x1A1/*417*/, GetColors().mediumGray);
			}
			if(forceDefault || !ColorForIdExists(0x1A2/*418*/)) {
				PutColorForId(0x1A2/*418*/, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(0x1A3/*419*/)) {
				PutColorForId(0x1A3/*419*/, GetColors().darkGreen);
			}
			if(forceDefault || !ColorForIdExists(0x1A4/*420*/)) {
				PutColorForId(0x1A4/*420*/, GetColors().appleBlue);
			}
			if(forceDefault || !ColorForIdExists(0x1A5/*421*/)) {
				PutColorForId(0x1A5/*421*/, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(0x1A6/*422*/)) {
				PutColorForId(0x1A6/*422*/, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(0x1A7/*423*/)) {
				PutColorForId(0x1A7/*423*/, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(0x1BA/*442*/)) {
				PutColorForId(0x1BA/*442*/, GetColors().sepia);
			}
			if(forceDefault || !ColorForIdExists(0x1BB/*443*/)) {
				PutColorForId(0x1BB/*443*/, GetColors().lightTan);
			}
			if(forceDefault || !ColorForIdExists(0x1BC/*444*/)) {
				PutColorForId(0x1BC/*444*/, GetColors().brown);
			}
			if(forceDefault || !ColorForIdExists(0x1BD/*445*/)) {
				PutColorForId(0x1BD/*445*/, GetColors().olive);
			}
			if(forceDefault || !ColorForIdExists(0x1BE/*446*/)) {
				PutColorForId(0x1BE/*446*/, GetColors().mediumGray);
			}
			if(forceDefault || !ColorForIdExists(0x1BF/*447*/)) {
				PutColorForId(0x1BF/*447*/, GetColors().firebrick);
			}
			if(forceDefault || !ColorForIdExists(0x1C0/*448*/)) {
				PutColorForId(0x1C0/*448*/, GetColors().blue);
			}
			if(forceDefault || !ColorForIdExists(0x1C1/*449*/)) {
				PutColorForId(0x1C1/*449*/, GetColors().black);
			}
			if(forceDefault || !ColorForIdExists(0x1C2/*450*/)) {
				PutColorForId(0x1C2/*450*/, GetColors().lightGray);
			}
			if(forceDefault || !ColorForIdExists(0x1C3/*451*/)) {
				PutColorForId(0x1C3/*451*/, GetColors().black);
			}
			if(forceDefault || !ColorForIdExists(0x1C4/*452*/)) {
				PutColorForId(0x1C4/*452*/, GetColors().lightGray);
			}
		}

		/// <summary>
		/// When the setting manager is missing or saving is switched off, nothing is written and
		/// success is reported.
		/// </summary>
		public override bool SaveSettings() {
			bool retVal;
			if(otSettingManager.Instance() == null || otSettingManager.Instance().DontSaveSettings()) {
				return true;
			}
			mSaving = true;
			this.mSaving = false;
			retVal = base.SaveSettings();
			return retVal;
		}

		/// <summary>
		/// Creates empty search parameters on first request, so callers never get null.
		/// </summary>
		public virtual otSearchParam GetSearchParameters() {
			lock(mReaderSettingsLock) {
				if(mSearchParams == null) {
					mSearchParams = new otSearchParam();
				}
			}
			return mSearchParams;
		}

		/// <summary>
		/// A null argument is ignored; otherwise the values are copied into the held object rather
		/// than keeping the caller's instance.
		/// </summary>
		public virtual void SetSearchParameters(otSearchParam _params) {
			lock(mReaderSettingsLock) {
				if(_params == null) {
					return;
				}
				if(mSearchParams == null) {
					mSearchParams = new otSearchParam();
				}
				this.mSearchParams.Copy(_params);
			}
		}

		public virtual otPasswordManager GetPasswordManager() {
			return mPasswordManager;
		}

		/// <summary>
		/// Writes the block as a 300 start marker, then for each present part its ID and a zero
		/// count followed by its data, and finally the 33267 end marker.
		/// </summary>
		protected override bool CustomSaveStep(otByteBuilder byteBuilder) {
			if(byteBuilder == null) {
				return false;
			}
			// CustomRestoreStep reads nothing unless this start marker comes first.
			byteBuilder.PutNextInt16_Arm(0x12C/*300*/);
			if(mSearchParams != null) {
				byteBuilder.PutNextInt16_Arm(0x71/*113*/);
				byteBuilder.PutNextInt16_Arm(0);
				mSearchParams.SaveSettings(byteBuilder);
			}
			if(mPasswordManager != null) {
				byteBuilder.PutNextInt16_Arm(0x44C/*1100*/);
				byteBuilder.PutNextInt16_Arm(0);
				mPasswordManager.SaveSettings(byteBuilder);
			}
			if(mColors != null) {
				byteBuilder.PutNextInt16_Arm(0x6F/*111*/);
				byteBuilder.PutNextInt16_Arm(0);
				mColors.SaveSettings(byteBuilder);
			}
			byteBuilder.PutNextInt16_Arm(0x81F3/*33267*/);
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
			int fourteen = byteParser.NextInt16_FromArm();
			if(fourteen == 0x12C/*300*/) {
				fourteen = byteParser.NextInt16_FromArm();
				while(running && iterations-- > 0) {
					// Every tag is followed by a count; only the location entries use it, as the
					// number of locations to read.
					int count = byteParser.NextInt16_FromArm();
					switch(fourteen) {
						case 0x70/*112*/:
							// This tag is read here even though the save step never writes it.
							otShortcutMapping.RestoreSettings(byteParser);
							break;
						case 0x71/*113*/:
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
						case 0x79/*121*/:
							// Each location is read in turn so the parser moves past all of them.
							for(int i = 0 ; i < count ; i++) {
								ot_DeprecatedBookLocation loc = new ot_DeprecatedBookLocation();
								loc.RestoreSettings(byteParser);
							}
							break;
						case 0x6F/*111*/:
							if(mColors == null) {
								mColors = new otColorValues();
							}
							mColors.RestoreSettings(byteParser);
							break;
						case 0x81F3/*33267*/:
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
						fourteen = byteParser.NextInt16_FromArm();
					}
				}
			}
			return retVal;
		}
	}
}

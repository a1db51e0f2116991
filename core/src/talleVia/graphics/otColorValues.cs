/*
 * Builds a palette of up to 50 named RGB colors, each held both in a public field and in a fixed
 * table, plus a set of deprecated color fields that are filled only from saved settings. The
 * constructor adds colors through AddColorToArray in call order, so a color's slot (its position
 * in mColorArray) and its id (the last argument) are separate numbers. GetColor and SetIndex look
 * colors up by slot, and GetIndex maps a color back to a slot or falls back to its id.
 * RestoreSettings reads a stream of code/size records from an otByteParser, sends known codes to
 * the deprecated fields and skips the rest. SaveSettings writes nothing.
 */
using System;

using core.talleVia.@file;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.melreTor.readerSettings;
using core.deprecated.dortaRia.common;

namespace core.talleVia.graphics
{
    /// <summary>
    /// Holds the palette table and its named fields. All of them are set by the constructor, so a
    /// new instance is ready to use with no further calls.
    /// </summary>
    class otColorValues : otObject
    {
        /// <summary>
        /// Named handles to the palette. For each color made by AddColorToArray, the field and its
        /// table slot refer to the same otColor object, so a change made through one is seen
        /// through the other. ralvoliaGreen and transparent exist only as fields.
        /// </summary>
        public otColor black;
        public otColor white;
        public otColor darkRed;
        public otColor brown;
        public otColor red;
        public otColor green;
        public otColor purple;
        public otColor darkGreen;
        public otColor lightGreen;
        public otColor mediumGreen;
        public otColor mediumGray;
        public otColor darkGray;
        public otColor orange;
        public otColor blue;
        public otColor lightGray;
        public otColor magenta;
        public otColor royalblue;
        public otColor skyblue;
        public otColor teal;
        public otColor turquoise;
        public otColor olive;
        public otColor wheat;
        public otColor sandybrown;
        public otColor yellow;
        public otColor gold;
        public otColor beige;
        public otColor azure;
        public otColor antiquewhite;
        public otColor ivory;
        public otColor mistyrose;
        public otColor lightBlue;
        public otColor chartreuse;
        public otColor burlywood;
        public otColor goldenrod;
        public otColor khaki;
        public otColor peachpuff;
        public otColor navajowhite;
        public otColor powderblue;
        public otColor saddlebrown;
        public otColor firebrick;
        public otColor navy;
        public otColor lightslategray;
        public otColor chocolate;
        public otColor tan;
        public otColor lightTan;
        public otColor sepia;
        public otColor brightPink;
        public otColor salmonPink;
        public otColor ralvoliaGreen;
        public otColor transparent;
        public otColor appleBlue;

        /// <summary>
        /// Fixed table of 50 slots, filled from slot 0 upwards. The constructor uses 49 of them, so
        /// slot 49 stays null and one more AddColorToArray call can still be stored.
        /// </summary>
        private otColor[] mColorArray;
        /// <summary>
        /// Next free slot, which is also the number of colors stored so far. It stops at 50 because
        /// AddColorToArray stores nothing once the table is full.
        /// </summary>
        private int mColorIndex;

        /// <summary>
        /// These start as null and become non-null only when RestoreSettings reads a matching code.
        /// A null here means no saved value was read for that entry.
        /// </summary>
        public otColor deprecated_mainForeColor;
        public otColor deprecated_mainBackColor;
        public otColor deprecated_wordsOfJesus;
        public otColor deprecated_strongsColor;
        public otColor deprecated_verseNumberColor;
        public otColor deprecated_footnoteRenderColor;
        public otColor deprecated_hyperlinkUnderline;
        public otColor deprecated_win2BackColor;
        public otColor deprecated_win2ForeColor;
        public otColor deprecated_win2WordsOfJesus;
        public otColor deprecated_win2StrongsColor;
        public otColor deprecated_win2VerseNumberColor;
        public otColor deprecated_win2FootnoteRenderColor;
        public otColor deprecated_win2HyperlinkUnderline;
        public otColor deprecated_popupBackColor;
        public otColor deprecated_popupForeColor;
        public otColor deprecated_popupWordsOfJesus;
        public otColor deprecated_popupStrongsColor;
        public otColor deprecated_popupVerseNumberColor;
        public otColor deprecated_popupFootnoteRenderColor;
        public otColor deprecated_popupHyperlinkUnderline;
        public otColor deprecated_toolbarTop;
        public otColor deprecated_toolbarBottom;
        public otColor deprecated_buttonTop;
        public otColor deprecated_buttonBottom;
        public otColor deprecated_buttonSelectedTop;
        public otColor deprecated_buttonSelectedBottom;
        public otColor deprecated_listSelectionTop;
        public otColor deprecated_listSelectionBottom;
        public otColor deprecated_listItemSelection;
        public otColor deprecated_verseChooserBoxTop;
        public otColor deprecated_verseChooserBoxBottom;
        public otColor deprecated_etchedBorderLightColor;
        public otColor deprecated_hyperlinkSelectedBackground;
        public otColor deprecated_searchResultMatchBackground;
        public otColor deprecated_currentHighlightBackground;
        public otColor deprecated_focusVisual;
        public otColor deprecated_verseChooserBorder;
        public otColor deprecated_slideToolbarTop;
        public otColor deprecated_slideToolbarBottom;

        private void convHelper()
        {
        }

        public otColorValues()
        {
            // The counter and table must be set before the first AddColorToArray call, because
            // that method reads mColorIndex and writes into mColorArray.
            mColorIndex = 0;
            mColorArray = new otColor[50];
            for (short i = 0; i < 50; i++)
            {
                mColorArray[i] = null;
            }	// (default) start with no colors

            // array versions
            black = AddColorToArray(0, 0, 0, 1);				// base colors
            white = AddColorToArray(255, 255, 255, 2);
            red = AddColorToArray(255, 0, 0, 3);
            darkRed = AddColorToArray(175, 0, 0, 4);
            firebrick = AddColorToArray(178, 34, 34, 43);
            brightPink = AddColorToArray(255, 56, 116, 44);
            salmonPink = AddColorToArray(255, 186, 186, 45);
            chartreuse = AddColorToArray(127, 255, 0, 35);
            green = AddColorToArray(0, 255, 0, 5);
            lightGreen = AddColorToArray(0, 200, 0, 9);
            mediumGreen = AddColorToArray(0, 175, 0, 10);
            darkGreen = AddColorToArray(0, 100, 0, 8);
            olive = AddColorToArray(128, 128, 0, 23);
            lightGray = AddColorToArray(200, 200, 200, 17);
            mediumGray = AddColorToArray(100, 100, 100, 11);
            darkGray = AddColorToArray(75, 75, 75, 12);
            lightslategray = AddColorToArray(119, 136, 153, 47);
            lightBlue = AddColorToArray(173, 216, 230, 15);
            powderblue = AddColorToArray(176, 224, 230, 41);
            skyblue = AddColorToArray(135, 206, 235, 20);
            royalblue = AddColorToArray(65, 105, 225, 19);
            appleBlue = AddColorToArray(37, 126, 255, 16);
            blue = AddColorToArray(0, 0, 255, 14);
            navy = AddColorToArray(0, 0, 128, 46);
            teal = AddColorToArray(0, 128, 128, 21);
            turquoise = AddColorToArray(64, 224, 208, 22);
            purple = AddColorToArray(150, 51, 225, 7);
            magenta = AddColorToArray(255, 0, 255, 18);
            khaki = AddColorToArray(240, 230, 140, 38);
            wheat = AddColorToArray(245, 222, 179, 24);
            burlywood = AddColorToArray(222, 184, 135, 36);
            tan = AddColorToArray(210, 180, 140, 49);
            sandybrown = AddColorToArray(244, 164, 96, 25);
            brown = AddColorToArray(153, 102, 51, 6);
            chocolate = AddColorToArray(210, 105, 30, 48);
            saddlebrown = AddColorToArray(139, 69, 19, 42);
            sepia = AddColorToArray(95, 75, 50, 29);
            yellow = AddColorToArray(255, 255, 0, 26);
            gold = AddColorToArray(255, 215, 0, 27);
            goldenrod = AddColorToArray(218, 165, 32, 37);
            orange = AddColorToArray(255, 153, 20, 13);
            beige = AddColorToArray(245, 245, 220, 30);
            azure = AddColorToArray(240, 255, 255, 31);
            antiquewhite = AddColorToArray(250, 235, 215, 32);
            ivory = AddColorToArray(255, 255, 255, 33);
            mistyrose = AddColorToArray(255, 228, 225, 34);
            navajowhite = AddColorToArray(255, 222, 173, 40);
            peachpuff = AddColorToArray(255, 218, 185, 39);
            lightTan = AddColorToArray(251, 240, 217, 28);

            // Built directly instead of through AddColorToArray, so this color takes no table slot
            // and GetIndex cannot find it by scanning the table.
            ralvoliaGreen = new otColor();
            ralvoliaGreen.SetRGB(95, 128, 48);
            transparent = new otColor();  // not added to the array,
            // because the transparent color is not a simple RGB color
            transparent.SetRGB(0, 0, 0, 0);

            // These are reset to null so that RestoreSettings creates each otColor lazily, only
            // when its code shows up in the stream.
            deprecated_mainForeColor = null;
            deprecated_mainBackColor = null;
            deprecated_wordsOfJesus = null;
            deprecated_strongsColor = null;
            deprecated_verseNumberColor = null;
            deprecated_footnoteRenderColor = null;
            deprecated_hyperlinkUnderline = null;
            deprecated_win2BackColor = null;
            deprecated_win2ForeColor = null;
            deprecated_win2WordsOfJesus = null;
            deprecated_win2StrongsColor = null;
            deprecated_win2VerseNumberColor = null;
            deprecated_win2FootnoteRenderColor = null;
            deprecated_win2HyperlinkUnderline = null;
            deprecated_popupBackColor = null;
            deprecated_popupForeColor = null;
            deprecated_popupWordsOfJesus = null;
            deprecated_popupStrongsColor = null;
            deprecated_popupVerseNumberColor = null;
            deprecated_popupFootnoteRenderColor = null;
            deprecated_popupHyperlinkUnderline = null;
            deprecated_toolbarTop = null;
            deprecated_toolbarBottom = null;
            deprecated_buttonTop = null;
            deprecated_buttonBottom = null;
            deprecated_buttonSelectedTop = null;
            deprecated_buttonSelectedBottom = null;
            deprecated_listSelectionTop = null;
            deprecated_listSelectionBottom = null;
            deprecated_listItemSelection = null;
            deprecated_verseChooserBoxTop = null;
            deprecated_verseChooserBoxBottom = null;
            deprecated_etchedBorderLightColor = null;
            deprecated_searchResultMatchBackground = null;
            deprecated_focusVisual = null;
            deprecated_currentHighlightBackground = null;
            deprecated_hyperlinkSelectedBackground = null;
            deprecated_verseChooserBorder = null;
            deprecated_slideToolbarTop = null;
            deprecated_slideToolbarBottom = null;
        }

        //
//		 * Create a new color from the given RGB values, and initialize its ID.
//		 * If the color table is full, the color is returned without being added.
//		 * 
//		 * @param rr
//		 * @param gg
//		 * @param bb
//		 * @param colorId 
//		 
        public virtual otColor AddColorToArray(int rr, int gg, int bb, int colorId)
        {
            // A color is stored only while a free slot remains. Through the constructor's calls
            // mColorIndex runs from 0 to 48, so every one of them lands in the table. A 51st call
            // would find mColorIndex at 50 and take the return at the end of the method.
            if (mColorIndex >= 0 && mColorIndex < 50)
            {
                int colorIndex = mColorIndex;
                // The slot number is handed to the otColor constructor along with the id. For the
                // first call this gives black slot 0 and id 1.
                otColor newColor = new otColor(rr, gg, bb, colorId, colorIndex);
                for (int off = mColorIndex; off > colorIndex; off--)
                {
                    mColorArray[off] = mColorArray[off - 1];
                }
                mColorArray[colorIndex] = newColor;
                // The counter is advanced only after the slot has been written, so mColorIndex
                // always equals the number of stored colors.
                mColorIndex++;
                return newColor;
            }
            // For a full table the slot number passed in is 50, which is one past the last valid
            // index, and the returned color is not in mColorArray.
            return new otColor(rr, gg, bb, colorId, mColorIndex); // color array is full - do not add new color, just return a new color
        }

        /**
		 * Counts the number of instantiated otColors.
		 * 
		 * @return the number of instantiated otColors.
		 */
        public virtual int Count()
        {
            // Counts by scanning every slot instead of reading mColorIndex. Right after
            // construction this gives 49.
            int n = 0;
            for (int i = 0; i < 50; i++)
            {
                if (mColorArray[i] != null) n++;
            }
            return n;
        }

        /**
		 * Gets the color with the given index.
		 * 
		 * @param index
		 * @return
		 */
        public virtual otColor GetColor(int index)
        {
            // No bounds check is made here. An index outside 0..49 throws
            // IndexOutOfRangeException, and slot 49 returns null after construction.
            return mColorArray[index];
        }

        public virtual bool RestoreSettings(otByteParser byteParser)
        {
            // Each record starts with a 16-bit code and a 16-bit payload size. The first header is
            // read before the loop, so the loop always has a code to act on.
            int code = byteParser.NextInt16_FromArm();
            int size = byteParser.NextInt16_FromArm();
            // Limits the loop to at most 100 records, because the post-decrement test lets exactly
            // 100 passes run.
            int loopCheck = 100;
            bool keepLooping = true;
            bool isProfileStart = false;
            while (keepLooping && (loopCheck-- > 0))
            {
                switch (code)
                {
                    // Every known code follows the same pattern: create the field's otColor if it
                    // is still null, then pass the parser to that color's own RestoreSettings,
                    // which reads the record's payload.
                    case otConstValues.OT_DATA_otColorValues_mainForeColor:
                        if (deprecated_mainForeColor == null) deprecated_mainForeColor = new otColor();
                        deprecated_mainForeColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_mainBackColor:
                        if (deprecated_mainBackColor == null) deprecated_mainBackColor = new otColor();
                        deprecated_mainBackColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_wordsOfJesus:
                        if (deprecated_wordsOfJesus == null) deprecated_wordsOfJesus = new otColor();
                        deprecated_wordsOfJesus.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_strongsColor:
                        if (deprecated_strongsColor == null) deprecated_strongsColor = new otColor();
                        deprecated_strongsColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_verseNumberColor:
                        if (deprecated_verseNumberColor == null) deprecated_verseNumberColor = new otColor();
                        deprecated_verseNumberColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_footnoteRenderColor:
                        if (deprecated_footnoteRenderColor == null) deprecated_footnoteRenderColor = new otColor();
                        deprecated_footnoteRenderColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_hyperlinkUnderline:
                        if (deprecated_hyperlinkUnderline == null) deprecated_hyperlinkUnderline = new otColor();
                        deprecated_hyperlinkUnderline.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_win2BackColor:
                        if (deprecated_win2BackColor == null) deprecated_win2BackColor = new otColor();
                        deprecated_win2BackColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_win2ForeColor:
                        if (deprecated_win2ForeColor == null) deprecated_win2ForeColor = new otColor();
                        deprecated_win2ForeColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_win2WordsOfJesus:
                        if (deprecated_win2WordsOfJesus == null) deprecated_win2WordsOfJesus = new otColor();
                        deprecated_win2WordsOfJesus.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_win2StrongsColor:
                        if (deprecated_win2StrongsColor == null) deprecated_win2StrongsColor = new otColor();
                        deprecated_win2StrongsColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_win2VerseNumberColor:
                        if (deprecated_win2VerseNumberColor == null) deprecated_win2VerseNumberColor = new otColor();
                        deprecated_win2VerseNumberColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_win2FootnoteRenderColor:
                        if (deprecated_win2FootnoteRenderColor == null) deprecated_win2FootnoteRenderColor = new otColor();
                        deprecated_win2FootnoteRenderColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_win2HyperlinkUnderline:
                        if (deprecated_win2HyperlinkUnderline == null) deprecated_win2HyperlinkUnderline = new otColor();
                        deprecated_win2HyperlinkUnderline.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_popupBackColor:
                        if (deprecated_popupBackColor == null) deprecated_popupBackColor = new otColor();
                        deprecated_popupBackColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_popupForeColor:
                        if (deprecated_popupForeColor == null) deprecated_popupForeColor = new otColor();
                        deprecated_popupForeColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_popupWordsOfJesus:
                        if (deprecated_popupWordsOfJesus == null) deprecated_popupWordsOfJesus = new otColor();
                        deprecated_popupWordsOfJesus.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_popupStrongsColor:
                        if (deprecated_popupStrongsColor == null) deprecated_popupStrongsColor = new otColor();
                        deprecated_popupStrongsColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_popupVerseNumberColor:
                        if (deprecated_popupVerseNumberColor == null) deprecated_popupVerseNumberColor = new otColor();
                        deprecated_popupVerseNumberColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_popupFootnoteRenderColor:
                        if (deprecated_popupFootnoteRenderColor == null) deprecated_popupFootnoteRenderColor = new otColor();
                        deprecated_popupFootnoteRenderColor.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_popupHyperlinkUnderline:
                        if (deprecated_popupHyperlinkUnderline == null) deprecated_popupHyperlinkUnderline = new otColor();
                        deprecated_popupHyperlinkUnderline.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_searchResultMatchBackground:
                        if (deprecated_searchResultMatchBackground == null) deprecated_searchResultMatchBackground = new otColor();
                        deprecated_searchResultMatchBackground.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_searchResultCurrentHitMatchBackground:
                        if (deprecated_searchResultMatchBackground == null) deprecated_searchResultMatchBackground = new otColor();
                        deprecated_searchResultMatchBackground.RestoreSettings(byteParser);
                        break;

                    case otConstValues.OT_DATA_otColorValues_focusVisual:
                        if (deprecated_focusVisual == null) deprecated_focusVisual = new otColor();
                        deprecated_focusVisual.RestoreSettings(byteParser);
                        break;

                    // This code ends the loop and makes the method return true. Its size is read
                    // but no payload is skipped, so the parser is left just after this header.
                    case 33267:
                        isProfileStart = true;
                        keepLooping = false;
                        break;

                    default:
                        // Unknown codes are passed over by skipping exactly size bytes, so every
                        // record in the stream must carry an accurate size for the next header to
                        // be read at the right place.
                        byteParser.SkipByte(size);
                        break;
                }
                // The next header is read only while looping continues. If all 100 passes run
                // without meeting the end code, one extra header has already been consumed when
                // the loop stops, and the method returns false.
                if (keepLooping)
                {
                    code = byteParser.NextInt16_FromArm();
                    size = byteParser.NextInt16_FromArm();
                }
            }
            return isProfileStart;
        }

        public virtual bool SaveSettings(otByteBuilder byteBuilder)
        {
            // Writes nothing into byteBuilder and always reports success.
            return true; // nothing to save
        }

        /// <summary>
        /// Returns the table slot of the first colour that matches. If none matches, it returns the
        /// colour's id, which can lie outside 0..49 (navy's id is 46, ralvoliaGreen has none in the
        /// table). Throws if color is null.
        /// </summary>
        public virtual int GetIndex(otColor color)
        {
            for (int idx = 0; idx < 50; idx++)
            {
                otColor curColor = mColorArray[idx];
                // Null slots are skipped, such as slot 49 after construction. The first slot whose
                // color compares equal wins.
                if (curColor != null && curColor.Equals(color)) return idx;
            }
            return color.GetId();
        }


        /// <summary>
        /// identity is taken as a table slot, not a color id. For example, SetIndex(c, 4) copies
        /// firebrick (id 43) into c.
        /// </summary>
        public virtual void SetIndex(otColor color, int identity)
        {
            // An out-of-range slot, or an empty slot such as 49, returns without touching color.
            // The caller's value then stays exactly as it was.
            if (identity < 0 || identity >= 50) return;
            otColor curColor;
            curColor = mColorArray[identity];
            if (curColor != null)
            {
                // Copies into the caller's object rather than replacing it, so the table entry
                // itself is never handed out or changed here.
                color.Copy(curColor);
                return;
            }
        }
    }
}

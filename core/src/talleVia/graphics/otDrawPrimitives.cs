/*
 * Serves as a drawing-surface base class whose drawing primitives (lines, rectangles, images,
 * strings) are empty virtual methods here. Real output therefore depends on overrides. The class
 * keeps per-drawer state: fore and back colors and a font, copied in from reader settings and the
 * font manager at construction, plus a glyph and offset buffer shared by all the
 * SetStringForRendering variants. Those variants copy glyphs and offsets into the member buffers,
 * convert right-to-left runs or relative offsets to absolute left-to-right positions, and record
 * the run's width and height for GetRenderingStringWidth/Height. DrawArrow, DrawCheck,
 * DrawCheckedArea and the slide transitions are composed from DrawLine, FillRect and DrawImage, so
 * they show nothing unless those are overridden.
 */
using System;

using core.talleVia.font;
using core.talleVia.image;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.sybeTor.annotations;
using core.melreTor.readerSettings;

namespace core.talleVia.graphics
{
    class otDrawPrimitives : otObject
    {
        /// <summary>
        /// Returns null in this class, so any caller using this factory directly must handle a null
        /// drawer.
        /// </summary>
        public static otDrawPrimitives CreateInstance()
        {
            return null;
        }
	
        protected bool mIgnoreDoubleBuffer;  // specifies if drawing funcitons should ignore/override value defined in mUsingInMemoryDoubleBuffer

        /// <summary>
        /// Created once in the constructor and afterwards only changed through Copy, so each field
        /// keeps the same object for the drawer's whole life. The getters hand out these very
        /// objects.
        /// </summary>
        protected otColor    mForeColor;
        protected otColor    mBackColor;
        
        /// <summary>
        /// Set to true by SetFont. Nothing in this class reads it.
        /// </summary>
        protected bool         mFontSet;
        protected otFont       mFont;

        /// <summary>
        /// Buffers shared by the glyph-rendering paths. mGlyphOffsetArraySize is their capacity and
        /// mGlyphOffsetsLen is the used length of the last copy. They grow to len + 10 when too
        /// small and are never shrunk.
        /// </summary>
        protected int[]          mGlyphs;
        protected int[]          mOffsets;
        protected int          mGlyphOffsetArraySize;
        protected int          mGlyphOffsetsLen;
        /// <summary>
        /// False after the plain string overload and true after any glyph-array overload. It
        /// records which kind of run was last prepared.
        /// </summary>
        protected bool          mDrawRenderStringWithGlyphs;
        /// <summary>
        /// Size of the last prepared glyph run. Both fields hold 0 until a run is prepared, and the
        /// plain string overload leaves them unchanged.
        /// </summary>
        protected double         mRenderingStringWidth;
        protected double         mRenderingStringHeight;
        private void convHelper()
        {
        }


        /// <summary>
        /// Needs the otReaderSettings and otFontManager singletons to be usable at construction
        /// time. Their colors and default font are copied into this drawer's own objects, not
        /// shared.
        /// </summary>
        public otDrawPrimitives()
        {
            mIgnoreDoubleBuffer = false;
            mForeColor = new otColor();
            mBackColor = new otColor();

            mForeColor.Copy(otReaderSettings.Instance().GetColorForId(CoreConst.OT_DATA_otColorValues_mainForeColor));
            mBackColor.Copy(otReaderSettings.Instance().GetColorForId(CoreConst.OT_DATA_otColorValues_mainBackColor));
            mFontSet = false;
            mFont = new otFont();
            mFont.Copy(otFontManager.Instance().GetDefaultFont());
            mGlyphs = null;
            mOffsets = null;
            mGlyphOffsetArraySize = 0;
            mGlyphOffsetsLen = 0;
            mDrawRenderStringWithGlyphs = false;
        }

        public virtual void SetIgnoreDoubleBuffer(bool ignoreDoubleBuffer)
        {
            mIgnoreDoubleBuffer = ignoreDoubleBuffer;
        }

        /// <summary>
        /// InitializeDraw and FinalizeDraw are empty here, as are BitBlt and the other primitives
        /// with empty bodies below. Each of them draws nothing in this class.
        /// </summary>
        public virtual void InitializeDraw()
        {
        }

        public virtual void FinalizeDraw()
        {
        }

        public virtual void BitBlt(double destX, double destY,
                double width, double height, double srcX, double srcY)
        {
        }

        /// <summary>
        /// The overloads form a chain ending in the eight-argument version, which is the one to
        /// override. This form draws the whole image by using the image's own width and height as
        /// the source rectangle.
        /// </summary>
        public virtual void DrawImage(otImage img, double dstX, double dstY)
        {
            DrawImage(img, dstX, dstY, (double)0.0f, (double)0.0f, (double)img.GetWidth(),
                    (double)img.GetHeight());
        }

        public virtual void DrawImage(otImage img, double dstX, double dstY,
                double srcX, double srcY, double width, double height)
        {
            // Fills in an opacity of 100 for callers that give no alpha.
            DrawImage(img, dstX, dstY, srcX, srcY, width, height, 100);
        }

        public virtual void DrawImage(otImage img, double dstX, double dstY,
                                    double srcX, double srcY, double width, double height, int alphaOpacity)
        {
        }
		public virtual void DrawImage(otImage img, double dstX, double dstY, 
									double dstWidth, double dstHeight, double srcX, double srcY, 
									double srcWidth, double srcHeight, int alphaOpacity)
		{
			// The destination width and height are dropped here, so this call draws the source
			// rectangle at its own size with no scaling.
			DrawImage(img,dstX,dstY,srcX,srcY,srcWidth,srcHeight,alphaOpacity);
		}

        public virtual void Erase(double x, double y, double width, double height)
        {
        }

        public virtual void DrawLine(double x1, double y1, double x2, double y2)
        {
        }

        public virtual void DrawRect(double x1, double y1, double width, 
                                                            double height)
        {
        }
		
		public virtual void DrawHighlightLine(double x, double y, 
                                double width, double height,
                                double baselineY,
                                otAnnotationHighlighter highlighter,
                                int offset_seed, bool alphaComposeWithMultiply)
		{
		}
		
        public virtual bool SupportsOverdrawHighlights()
        {
            // controls drawring highlights in two samples / with 50% opacity here or 100% opaqueness in drawCharacter, which is done twice then!
            return false;
        }
        /// <summary>
        /// The brush, pen and underline variants also return false in this class.
        /// </summary>
        public virtual bool SupportsOverdrawBrushHighlights()
        {
            return false;
        }
        
        public virtual bool SupportsOverdrawPenHighlights()
        {
            return false;
        }
        
        public virtual bool SupportsOverdrawUnderlineHighlights()
        {
            return false;
        }
        public virtual void FillRect(double x1, double y1, double width, double height)
        {
        }

        /// <summary>
        /// Falls back to a plain FillRect, so corners are square unless a subclass overrides this
        /// method.
        /// </summary>
        public virtual void FillRoundedRect(double x1, double y1, double width, double height)
        {
            FillRect(x1, y1, width, height);
        }

        public virtual void FillCircle(double cX, double cY, double radius)
        {
        }

        public virtual void GradientFillVert(double x, double y, double width, double height, otColor topColor, otColor bottomColor)
        {
        }

        public virtual void GradientFillHoriz(double x, double y, double width, double height, otColor leftColor, otColor rightColor)
        {
        }

        /// <summary>
        /// The glyph metrics all return 0 here. With them, the right-to-left string path below
        /// gives every glyph id 0, offset 0 and a total width of 0.
        /// </summary>
        public virtual int GetGlyphForCharacter(char c)
        {
            return 0;
        }
        public virtual int GetGlyphWidth(int glyph)
        {
            return 0;
        }
        public virtual int GetGlyphHeight(int glyph)
        {
            return 0;
        }
        
        public virtual void SetStringForRendering(string str, int len)
        {
            // Only clears the glyph flag. The stored glyphs, offsets and run size stay as they
            // were.
            mDrawRenderStringWithGlyphs = false;
        }
        
        public virtual void SetStringForRendering_RTL(string str, int len)
        {
            // find glyphs and offsets
            if (mGlyphOffsetArraySize < len)
            {
                if (mGlyphs != null)
                {
                    mGlyphs = null;
                }
                if (mOffsets != null)
                {
                    mOffsets = null;
                }
                mGlyphOffsetArraySize = len + 10;
                mGlyphs = new int[mGlyphOffsetArraySize];
                mOffsets = new int[mGlyphOffsetArraySize];
            }
            // Offsets are built left to right. Each glyph with a positive width moves the next one
            // by width + 2, while zero-width glyphs share the following glyph's offset. With
            // widths 5, 0 and 7 the offsets are 0, 7 and 7, and the total is 16.
            int offset = 0;
            for (int i = 0; i < len; i++)
            {
                char c = str[i];
                mGlyphs[i] = GetGlyphForCharacter(c);
                mOffsets[i] = offset;
                int glypWidth = GetGlyphWidth(mGlyphs[i]);
                if (glypWidth > 0)
                {
                    offset += glypWidth + 2;
                }
            }
            // Passes the member buffers as the source. Their capacity already fits, so
            // CopyGlyphsOffsets copies each buffer onto itself and the reversal then runs on them.
            SetStringForRendering_RTL(mGlyphs, mOffsets, (double)offset, len);
        }
        
        public virtual void SetStringForRendering(otMutableString str)
        {
            // The otMutableString overloads convert to a platform string and pass its Length() as
            // len, so the string must hold at least that many characters.
            SetStringForRendering(str.ToPlatformString(), str.Length());
        }
        
        public virtual void SetStringForRendering_RTL(otMutableString str)
        {
            SetStringForRendering_RTL(str.ToPlatformString(), str.Length());
        }
        
        public virtual void SetStringForRendering(int[] glyphs, int[] offsets, double width, 
                                                int len)
        {
            // just copy contents of input arrays!
            // decouples "consumers" from active member array having to check and re-instantiate when necessary
            CopyGlyphsOffsets(glyphs, offsets, len);
            // Heights come from the caller's glyphs, while the offset shift inside works on
            // mOffsets, which the copy just filled.
            SetStringForRendering_NoCopy(glyphs, offsets, width, len);
        }
        /// <summary>
        /// Marks a glyph run as ready and stores width exactly as given, without recomputing it.
        /// Height becomes the tallest glyph. mOffsets[0..len) must already hold the run's offsets,
        /// because that is the array this method reads and shifts.
        /// </summary>
        protected virtual void SetStringForRendering_NoCopy(int[] glyphs, int[] offsets, 
                                                                double width, int len)
        {
            mDrawRenderStringWithGlyphs = true;
            // The running minimum starts at 0, so only negative offsets trigger a shift.
            // Non-negative runs keep their values.
            int offsetDelta = 0;
            if (len > 0)
            {
                mRenderingStringWidth = width;
                mRenderingStringHeight = 0.0f;
                for (int i = 0; i < len; i++)
                {
                    int glyphHeight = GetGlyphHeight(glyphs[i]);
                    if (glyphHeight > mRenderingStringHeight)
                    {
                        mRenderingStringHeight = glyphHeight;
                    }
                    if (mOffsets[i] < offsetDelta)
                    {
                        offsetDelta = mOffsets[i];
                    }
                }
                // Shifts every offset so the smallest one becomes 0. For example, -3, 2 and 8
                // become 0, 5 and 11.
                if (offsetDelta < 0)
                {
                    offsetDelta = -offsetDelta;
                    for (int i = 0; i < len; i++)
                    {
                        mOffsets[i] += offsetDelta;
                    }
                }
            }
            else
            {
                mRenderingStringWidth = 0.0f;
                mRenderingStringHeight = 0.0f;
            }
        }
        
        public virtual void SetStringForRendering_RTL(int[] glyphs, int[] offsets, 
                                                    double width, int len)
        {
            // just copy contents of input arrays!
            // decouples "consumers" from active member array having to check and re-instantiate when necessary
            mDrawRenderStringWithGlyphs = true;
            // The member copy is made before the reversal, so the caller's arrays keep the input
            // order. mGlyphs and mOffsets are the ones reversed and mirrored in place.
            CopyGlyphsOffsets(glyphs, offsets, len);
            ConvertRTLGlyphsOffsetsToLTR(mGlyphs, mOffsets, len);
            if (len > 0)
            {
                mRenderingStringWidth = width;
                mRenderingStringHeight = 0.0f;
                // Heights are read from the caller's arrays in their original order. Order does
                // not matter here, since only the largest value is kept.
                for (int i = 0; i < len; i++)
                {
                    int glyphHeight = GetGlyphHeight(glyphs[i]);
                    if (glyphHeight > mRenderingStringHeight)
                    {
                        mRenderingStringHeight = glyphHeight;
                    }
                }
            }
            else
            {
                mRenderingStringWidth = 0.0f;
                mRenderingStringHeight = 0.0f;
            }
        }
        
        public virtual void SetStringForRendering_RelativeOffsets(int[] glyphs, int[] offsets, 
                                                                double width, int len)
        {
            // An empty run returns early, so the previous glyph run, flag and size stay in effect.
            if (len <= 0)
            {
                return;
            }
            CopyGlyphsOffsets(glyphs, offsets, len);
            int actualOffset = mOffsets[0];
            // import relative offsets, convert them to actual offsets;
            if (actualOffset >= 0)
            {
                int currentOffset = 0;
                for (int i = 0; i < mGlyphOffsetsLen; i++)
                {
                    currentOffset = mOffsets[i] + currentOffset;
                    mOffsets[i] = currentOffset;
                }
            }
            else
            {
                // Unicode strongs include BEH as glyph 0, and a negative start offset (while centering on second glyph - 10000)
                if (actualOffset == -10000)
                {
                    mOffsets[0] = 0;
                }
                // Relative values are summed while the lowest running sum is tracked (starting at
                // 0). Every sum is then raised by that amount, so the leftmost glyph sits at 0.
                int minusCarryOffset = 0;
                int carryOffset = 0;
                for (int i = 0; i < mGlyphOffsetsLen; i++)
                {
                    carryOffset += mOffsets[i];
                    if (carryOffset < minusCarryOffset)
                    {
                        minusCarryOffset = carryOffset;
                    }
                }
                if (minusCarryOffset < 0)
                {
                    minusCarryOffset = -minusCarryOffset;
                }
                carryOffset = 0;
                // Trace: -4, 6 and 5 give the running sums -4, 2 and 7. The lowest sum is -4, so
                // the final offsets are 0, 6 and 11.
                for (int i = 0; i < mGlyphOffsetsLen; i++)
                {
                    carryOffset += mOffsets[i];
                    mOffsets[i] = minusCarryOffset + carryOffset;
                }
            }
            // Passes the member arrays, and mGlyphOffsetsLen equals len from the copy above.
            SetStringForRendering_NoCopy(mGlyphs, mOffsets, width, mGlyphOffsetsLen);
        }
        /// <summary>
        /// Works in place on the arrays it is given. It reverses both arrays, then mirrors each
        /// offset against the right edge of the original last glyph.
        /// </summary>
        public virtual void ConvertRTLGlyphsOffsetsToLTR(int[] glyphs, int[] offsets, int len)
        {
            if (len <= 0)
            {
                return;
            }
            // The right edge of the run, taken before the reversal. With widths 5 and 7 at offsets
            // 0 and 7, the edge is 14.
            int tmpOffset = (offsets[len - 1] + GetGlyphWidth(glyphs[len - 1]));
            // reverse arrays
            for (int i = 0; i < (len / 2); i++)
            {
                int tmpGlyph = glyphs[i];
                glyphs[i] = glyphs[len - i - 1];
                glyphs[len - i - 1] = tmpGlyph;
                tmpGlyph = offsets[i];
                offsets[i] = offsets[len - i - 1];
                offsets[len - i - 1] = tmpGlyph;
            }
            // Continuing the example: after the reversal the widths are 7 and 5 with offsets 7 and
            // 0, and mirroring gives 14 - 7 - 7 = 0 and 14 - 0 - 5 = 9.
            for (int i = 0; i < len; i++)
            {
                offsets[i] = tmpOffset - offsets[i] - GetGlyphWidth(glyphs[i]);
            }
        }
        public virtual void CopyGlyphsOffsets(int[] glyphs, int[] offsets, int len)
        {
            // The buffers are replaced only when they are too small. The extra 10 slots let
            // slightly longer later runs reuse them.
            if (mGlyphOffsetArraySize < len)
            {
                if (mGlyphs != null)
                {
                    mGlyphs = null;
                }
                if (mOffsets != null)
                {
                    mOffsets = null;
                }
                mGlyphOffsetArraySize = len + 10;
                mGlyphs = new int[mGlyphOffsetArraySize];
                mOffsets = new int[mGlyphOffsetArraySize];
            }
			// Array.Copy throws if either source array holds fewer than len entries.
			Array.Copy(glyphs, 0, mGlyphs, 0, len);
	        Array.Copy(offsets, 0, mOffsets, 0, len);
            // Records the used length that the relative-offset path loops over.
            mGlyphOffsetsLen = len;
        }
        
        public virtual void DrawStringWithGlyphsAtOffset(int[] glyphs, int[] offsets, int len, 
                                                        double x, double y)
        {
        }
        
        public virtual double GetRenderingStringWidth()
        {
            return mRenderingStringWidth;
        }
        
        public virtual double GetRenderingStringHeight()
        {
            return mRenderingStringHeight;
        }
        
        public virtual void DrawRenderingString(double x, double y)
        {
        }
        
        public virtual void DrawString(double x, double y, string str, int len)
        {
        }
        
        public virtual double GetStringWidth(string str, int len)
        {
            return 0.0f;
        }
        
        public virtual double GetStringHeight(string str, int len)
        {
            return 0.0f;
        }
        
        public virtual void DrawString(double x, double y, otMutableString str)
        {
            DrawString(x, y, str.ToPlatformString(), str.Length());
        }
        
        public virtual double GetStringWidth(otMutableString str)
        {
            return GetStringWidth(str.ToPlatformString(), str.Length());
        }
        
        public virtual double GetStringHeight(otMutableString str)
        {
            return GetStringHeight(str.ToPlatformString(), str.Length());
        }
        
        public virtual double GetCurrentFontDescender()
        {
            return 0.0f;
        }
        
        public virtual double GetCurrentFontAscender()
        {
            return 0.0f;
        }

        /// <summary>
        /// Copies into the drawer's own font object. A later change to the caller's font does not
        /// affect this drawer.
        /// </summary>
        public virtual void SetFont(otFont font)
        {
            mFontSet = true;
            mFont.Copy(font);
        }


        /// <summary>
        /// Returns the internal object itself, so changing it changes the font this drawer uses.
        /// </summary>
        public virtual otFont GetFont()
        {
            return mFont;
        }

        /// <summary>
        /// The setters copy the color in, while the getters return the drawer's own color objects.
        /// </summary>
        public virtual void SetForeColor(otColor c)
        {
            mForeColor.Copy(c);
        }

        public virtual void SetBackColor(otColor c)
        {
            mBackColor.Copy(c);
        }

        public virtual otColor GetForeColor()
        {
            return mForeColor;
        }

        public virtual otColor GetBackColor()
        {
            return mBackColor;
        }

        public virtual void DrawArrow(double left, double top,
               double width, double height)
        {
            // The arrow's tip sits 1 unit inside the right edge at the vertical middle. The two
            // strokes start 12 units to the left and 4 units above and below the middle.
            double x = (double)left + width - 1;
            double y = (double)top + (double)height / 2.0f;
            double yHalfH = 8.0f;
            double xFromR = 12.0f;
            double numLines = 3.0f;
            // Three passes thicken the strokes. i / 2 is integer division, so it gives 0, 0 and 1
            // for i = 0, 1 and 2. For left 0, width 100, top 0 and height 20, the first pass draws
            // (87,6)→(91,10) and (87,14)→(91,10).
            for (int i = 0; i < numLines; i++)
            {
                DrawLine((double)(x - xFromR + i) - i / 2, (double)(y - (double)yHalfH / 2.0f) - i / 2, (double)(x - xFromR + (double)yHalfH / 2.0f + (double)i), (double)(y));
                DrawLine((double)(x - xFromR + i) - i / 2, (double)(y + (double)yHalfH / 2.0f + i / 2), (double)(x - xFromR + (double)yHalfH / 2.0f + (double)i), (double)(y));
            }
        }

        public virtual void DrawCheck(double left, double top,
               double width, double height)
        {
            double k=4.0f;
            double l=8.0f;
            double numLines=3.0f;
            // The tick starts at the vertical middle. For left 0, top 0 and height 20, the first
            // pass draws (0,10)→(4,14) and then (4,14)→(12,6). Each later pass shifts these ends
            // by one unit to thicken the mark.
            double y = (double)top + (double)height / 2.0f;

            for (int i = 0; i < numLines; i++)
            {
                DrawLine((double)(left + i), y, (double)(left + k), (double)(y + k - i));
                DrawLine((double)(left + k), (double)(y + k - i), (double)(left + k + l - i), (double)(y + k - l));

            }
        }

        public virtual void DrawCheckedArea(double x, double y, double width, double height, double boxSize, otColor color1, otColor color2, bool renderBottomToTop)
        {
            // The whole area is always filled with color1. The color2 boxes are drawn only when
            // renderBottomToTop is true, and either way the back color is left set to color2.
            SetBackColor(color1);
            FillRect(x, y, width, height);
            SetBackColor(color2);
            if (renderBottomToTop)
            {
                double xx = x;
                double yy = (double)y + (double)height; // start at lower edge of disptary port
                int count = 0;
                while (true)
                {
                    double w = boxSize;
                    // Boxes are clipped at the right and top edges, so the pattern never draws
                    // outside the given rectangle.
                    if (((double)xx + (double)boxSize) > ((double)x + (double)width))
                    {
                        w = (double)x + (double)width - (double)xx;
                    }
                    double h;
                    double yy2;
                    if (((double)yy - (double)boxSize) > ((double)y))
                    {
                        h = boxSize;
                        yy2 = (double)yy - (double)boxSize;
                    }
                    else
                    {
                        h = (double)yy - (double)y;
                        yy2 = y;
                    }
                    FillRect(xx, yy2, w, h);
                    xx = (double)xx + 2.0f * (double)boxSize;
                    // After a row is done, the next row up starts one box further right on odd
                    // rows. For x 0, y 0, width 40, height 20 and box 10, the first row fills at x
                    // 0 and 20 (y 10–20), the second at x 10 and 30 (y 0–10), and then the loop
                    // stops.
                    if (((double)xx) >= ((double)x + (double)width))
                    {
                        count++;
                        if ((count % 2) == 1)
                        { // x-offset for every other line!
                            xx = (double)x + (double)boxSize;
                        }
                        else
                        {
                            xx = (double)x;
                        }
                        yy = (double)yy - (double)boxSize; // go up to next overlap box!
                        if (((double)yy) <= ((double)y))
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs synchronously, sleeping between frames on the calling thread. The new image grows
        /// up from the bottom edge: each frame draws its top pixelRow rows at dstTop + height -
        /// pixelRow.
        /// </summary>
        public virtual void DoSlideUp(otImage areaToSlideOn, otImage areaToSlideOff, double dstLeft, double dstTop,
            double srcLeft, double srcTop, double width, double height)
        {
            int delay = 20;
            // The step starts at 20 rows and drops by 1 each frame down to 5, so the rows reached
            // are 0, 20, 39, 57 and so on.
            for (int pixelRow = 0; pixelRow < height; pixelRow += delay)
            {
                DrawImage(areaToSlideOn, (double)dstLeft, (double)(dstTop + height - pixelRow), (double)srcLeft, (double)srcTop, (double)width, (double)pixelRow);
                otThread.Sleep(5);
                if (delay > 5)
                {
                    delay--;
                }
            }
            // A final full draw makes sure the whole image is shown even though the last step
            // rarely lands exactly on height.
            DrawImage(areaToSlideOn, (double)dstLeft, (double)dstTop, (double)srcLeft, (double)srcTop, (double)width, (double)height);
        }
        public virtual void DoSlideDown(otImage areaToSlideOn, otImage areaToSlideOff, double dstLeft, double dstTop,
            double srcLeft, double srcTop, double width, double height)
        {
            // The step starts at 1 row and grows by 1 each frame up to 20.
            int delay = 20;
            int pixelInc = 1;
            for (int pixelRow = 0; pixelRow < height; pixelRow += pixelInc)
            {
                // Each frame draws the top pixelRow rows of the new image and, below them, the old
                // image moved down by pixelRow and cut to the remaining height.
                DrawImage(areaToSlideOn, (double)dstLeft, (double)dstTop, (double)srcLeft + (double)0, (double)srcTop + (double)0, width, (double)pixelRow);
                DrawImage(areaToSlideOff, (double)dstLeft, (double)dstTop + pixelRow, (double)srcLeft + (double)0, (double)srcTop + (double)0, width, (double)height - pixelRow);
                otThread.Sleep(5);
                if (pixelInc < delay)
                { // decelerate pixel in increment
                    pixelInc += 1;
                }
            }
            DrawImage(areaToSlideOn, (double)dstLeft, (double)dstTop, (double)srcLeft + 0, (double)srcTop + 0, width, (double)height);
        }
        public virtual void DoSlideRight(otImage areaToSlideOn, otImage areaToSlideOff, double dstLeft, double dstTop,
            double srcLeft, double srcTop, double width, double height)
        {
            int delay = 20;
            for (int pixelCol = 0; pixelCol < width; pixelCol += delay)
            {
                // The right-hand pixelCol columns of the new image appear at the left edge, while
                // the old image is moved right by pixelCol. The step shrinks from 20 to 5 as in
                // DoSlideUp.
                DrawImage(areaToSlideOn, (double)dstLeft, (double)dstTop, (double)(srcLeft + width - pixelCol), (double)srcTop, (double)pixelCol, (double)height);
                DrawImage(areaToSlideOff, (double)(dstLeft + pixelCol), (double)dstTop, (double)srcLeft, (double)srcTop, (double)(width - pixelCol), (double)height);
                otThread.Sleep(5);
                if (delay > 5)
                {
                    delay--;
                }
            }
            DrawImage(areaToSlideOn, (double)dstLeft, (double)dstTop, (double)srcLeft, (double)srcTop, (double)width, (double)height);
        }
        public virtual void DoSlideLeft(otImage areaToSlideOn, otImage areaToSlideOff, double dstLeft, double dstTop,
            double srcLeft, double srcTop, double width, double height)
        {
            int delay = 20;
            // Counts down from width - 1. For width 100 the values are 99, 79, 60, 42 and so on,
            // and the loop ends once pixelCol drops below 0.
            for (int pixelCol = (int)width - 1; pixelCol >= 0; pixelCol -= delay)
            {
                // The outgoing image's right-hand columns are drawn at the left, and the incoming
                // image's left part is drawn from dstLeft + pixelCol. The final draw below then
                // shows the full incoming image.
                DrawImage(areaToSlideOff, (double)dstLeft, (double)dstTop, (double)(srcLeft + width - pixelCol), (double)srcTop, (double)pixelCol, (double)height);
                DrawImage(areaToSlideOn, (double)(dstLeft + pixelCol), (double)dstTop, (double)srcLeft, (double)srcTop, (double)(width - pixelCol), (double)height);
                otThread.Sleep(5);
                if (delay > 5)
                {
                    delay--;
                }
            }
            DrawImage(areaToSlideOn, (double)dstLeft, (double)dstTop, (double)srcLeft, (double)srcTop, (double)width, (double)height);
        }

        public virtual bool DisplayIsOK()
        {
            // Always reports true in this class.
            return true;
        }
    }
}

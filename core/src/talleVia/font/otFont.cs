/*
 * Describes a text font: face name, point size, style flags, shadow settings, and two flags that
 * stop superscript resizing or face restoring. A font can be copied fully or partly, compared with
 * or without size, and saved to a tagged binary record or a JSON string and read back. In the
 * binary record, each field is a 16-bit field number and a 16-bit length followed by the data, and
 * a special field number marks the end. SetToSuperscript asks the device singleton for the
 * platform to choose the baseline shift.
 */
using System;
using System.Linq;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.graphics;
using core.talleVia.@file;
using core.talleVia.device;
using core.talleVia.json;

namespace core.talleVia.font
{
    internal class otFont : otObject, IFont
    {
        /// <summary>
        /// The mutable face string is converted to a platform string for callers using the
        /// interface.
        /// </summary>
        string IFont.GetFace()
        {
            return (string)GetFace();
        }

        /// <summary>
        ///!  strings to hold the face name of the font
        /// </summary>
        protected otMutableString mFace;

        /// <summary>
        ///! integer to hold font size
        /// </summary>
        protected int mSize;

        /// <summary>
        ///! booleans to hold font style status
        /// </summary>
        protected bool mBold, mItalic, mStrike, mUnderline, mSmallCaps;

        /// <summary>
        /// Only stored, copied and serialized in this class. It takes no part in Equals.
        /// </summary>
        protected bool mUseCGIPhoneFont;
        ///! If this is set, the SetToSuperscript() method will not resize the font
        protected bool ignoringPartialResize;

        ///! If this is set, RestoreSettings() will not change the face name
        protected bool ignoringFaceSetting;

        /// <summary>
        /// Shadow offsets and blur in whole units, all 0 by default.
        /// </summary>
        protected int mShadowOffsetX, mShadowOffsetY, mShadowBlur;

        /// <summary>
        ///! shadow color
        /// </summary>
        protected otColor mShadowColor;

        // construct a plain, arial 12 point font.  Replace face name, if
        // desired
        public otFont()
        {
            // The face is a mutable buffer owned by this font. Strcpy overwrites it in place, and
            // the same object is kept until SetFromString replaces it.
            mFace = otMutableString.CreateMutableString();
            mFace.Strcpy("Arial");
            mSize = 12;
            mSmallCaps = false;
            mBold = mItalic = mStrike = mUnderline = false;
            mUseCGIPhoneFont = false;
            ignoringPartialResize = false;
            ignoringFaceSetting = false;

            mShadowOffsetX = mShadowOffsetY = mShadowBlur = 0;
            mShadowColor = new otColor();
        }

        public otFont(otFont f)
        {
            // The buffers must exist before Clear and Copy, since both write into them instead of
            // reassigning them.
            mFace = otMutableString.CreateMutableString();
            mShadowColor = new otColor();
            Clear();
            Copy(f);
        }

        public virtual void Clear()
        {
            mFace.Strcpy("Arial");
            mSize = 12;
            mSmallCaps = false;
            mBold = mItalic = mStrike = mUnderline = false;
            mUseCGIPhoneFont = false;
            ignoringPartialResize = false;
            ignoringFaceSetting = false;

            mShadowOffsetX = mShadowOffsetY = mShadowBlur = 0;
            mShadowColor.Clear();
        }

        public virtual int GetShadowOffsetX()
        {
            return mShadowOffsetX;
        }
        public virtual int GetShadowOffsetY()
        {
            return mShadowOffsetY;
        }
        public virtual int GetShadowBlur()
        {
            return mShadowBlur;
        }
        public virtual otColor GetShadowColor()
        {
            return mShadowColor;
        }

        public virtual void SetShadowOffsetX(int offset)
        {
            mShadowOffsetX = offset;
        }
        public virtual void SetShadowOffsetY(int offset)
        {
            mShadowOffsetY = offset;
        }
        public virtual void SetShadowBlur(int blur)
        {
            mShadowBlur = blur;
        }
        public virtual void SetShadowColor(otColor color)
        {
            // Null resets the shadow color to its cleared state instead of leaving the old color
            // in place.
            if (color != null)
                mShadowColor.Copy(color);
            else
                mShadowColor.Clear();
        }

        public virtual void SetFace(otMutableString face)
        {
            // A null face is ignored, so the font keeps its current face.
            if (face != null)
                mFace.Strcpy((string)face);
        }
        public virtual void SetFace(string face)
        {
            if (face != null)
                mFace.Strcpy(face);
        }

        /// <summary>
        /// Returns the internal buffer itself, so changes a caller makes to it change this font.
        /// </summary>
        public virtual otMutableString GetFace()
        {
            return mFace;
        }

        public virtual void SetSize(long size)
        {
            // The long is truncated to int.
            mSize = (int)size;
        }
        public virtual int GetSize()
        {
            return mSize;
        }

        /// <summary>
        /// Shrinks the font to 70% of its size and returns how far to raise the baseline, as a
        /// share of the given height that depends on the platform. For example, height 30 and size
        /// 12 on the default branch give baseline (int)(30 * 0.333) = 9 and size (int)(12 * 0.7) =
        /// 8. When ignoringPartialResize is set, the size is left alone and 0 is returned. Each
        /// call shrinks the current size again.
        /// </summary>
        public virtual int SetToSuperscript(int height)
        {
            int baseline = 0;

            if (!ignoringPartialResize)
            {
                if (otDevice.Instance().IsSymbianS60())
                {
                    baseline = (int)(height * 0.2);
                    mSize = (int)(mSize * 0.7);
                }
                else if (otDevice.Instance().IsMac())
                {
                    baseline = (int)(height * 0.3);
                    mSize = (int)(mSize * 0.7);
                }
                else
                {
                    baseline = (int)(height * 0.333);
                    mSize = (int)(mSize * 0.7);
                }
            }

            return baseline;
        }

        public virtual void SetSmallCaps(bool doSmallCaps)
        {
            mSmallCaps = doSmallCaps;
        }
        public virtual bool IsSmallCaps()
        {
            return mSmallCaps;
        }

        public virtual void SetBold(bool doBold)
        {
            mBold = doBold;
        }
        public virtual bool IsBold()
        {
            return mBold;
        }

        public virtual void SetItalic(bool doItalic)
        {
            mItalic = doItalic;
        }
        public virtual bool IsItalic()
        {
            return mItalic;
        }

        public virtual void SetUnderline(bool  doUnderline)
        {
            mUnderline = doUnderline;
        }
        public virtual bool IsUnderline()
        {
            return mUnderline;
        }

        public virtual void SetStrike(bool doStrike)
        {
            mStrike = doStrike;
        }
        public virtual bool IsStrike()
        {
            return mStrike;
        }

        public virtual void SetUseCGIPhoneFont(bool useCGFont)
        {
            mUseCGIPhoneFont = useCGFont;
        }
        public virtual bool GetUseCGIPhoneFont()
        {
            return mUseCGIPhoneFont;
        }

        /// <summary>
        /// Compares face, size and the five style flags. Shadow settings, mUseCGIPhoneFont and the
        /// two ignoring flags are not compared.
        /// </summary>
        public virtual bool Equals(otFont f)
        {
            return (
                mSize == f.mSize &&
                mBold == f.mBold &&
                mItalic == f.mItalic &&
                mSmallCaps == f.mSmallCaps &&
                (mFace.Equals((string)(f.mFace), false)) &&
                mUnderline == f.mUnderline &&
                mStrike == f.mStrike
                );
        }

        /// <summary>
        /// Like Equals without the size, so two fonts that differ only in point size count as
        /// equal.
        /// </summary>
        public virtual bool EqualsIgnoreSize(otFont f)
        {
            return (
                mBold == f.IsBold() &&
                mItalic == f.IsItalic() &&
                mSmallCaps == f.IsSmallCaps() &&
                (mFace.Equals((string)(f.GetFace()), false)) &&
                mUnderline == f.IsUnderline() &&
                mStrike == f.IsStrike()
                );
        }

        public virtual void Copy(otFont f)
        {
            // Copies every field into this font's own face buffer and shadow color object, so the
            // two fonts share no mutable state afterward.
            mFace.Strcpy((string)(f.mFace));
            mSize = f.mSize;
            mBold = f.mBold;
            mItalic = f.mItalic;
            mUnderline = f.mUnderline;
            mSmallCaps = f.mSmallCaps;
            mStrike = f.mStrike;
            mUseCGIPhoneFont = f.mUseCGIPhoneFont;
            ignoringPartialResize = f.ignoringPartialResize;
            ignoringFaceSetting = f.ignoringFaceSetting;

            mShadowOffsetX = f.mShadowOffsetX;
            mShadowOffsetY = f.mShadowOffsetY;
            mShadowBlur = f.mShadowBlur;
            mShadowColor.Copy(f.mShadowColor);
        }

        /// <summary>
        /// Takes only face, size and mUseCGIPhoneFont from the other font. Styles and shadow keep
        /// their current values.
        /// </summary>
        public virtual void CopyWithoutAttributes(otFont f)
        {
            mFace.Strcpy((string)(f.mFace));
            mSize = f.mSize;
            mUseCGIPhoneFont = f.mUseCGIPhoneFont;
        }

        /// <summary>
        /// Restores font settings from a file's byte stream using stype of field number and length followed by actual data storage
        /// </summary>
        /// <param name="byteParser"></param>
        /// <returns></returns>
        public virtual bool RestoreSettings(otByteParser byteParser)
        {
            // Each field starts with a 16-bit field number and a 16-bit length. Known fields read
            // their data by type, and only unknown fields use the length to skip ahead.
            int fieldNumber = byteParser.NextInt16_FromArm();
            int fieldLength = byteParser.NextInt16_FromArm();
            // Stops after 100 fields at most, so input without an end marker cannot keep the loop
            // running.
            int mark = 100;

            bool shouldLoop = true;
            bool successfullyCompleted = false;

            while (shouldLoop && (mark-- > 0))
            {
                switch (fieldNumber)
                {
                    case 501:
                        // The face is read into a 120-character buffer, which matches the limit
                        // SaveSettings writes with. It is copied into mFace only when face
                        // restoring is not turned off.
                        char[] temp = new char[120];

                        byteParser.ParseWcharString_FromArm(temp, 120);
                        if (!(ignoringFaceSetting)) mFace.Strcpy(temp);

                        temp = null;
                        break;

                    // This field number ends the record. It is the only way the method returns
                    // true; running out of the 100-field limit returns false.
                    case 33367:
                        successfullyCompleted = true;
                        shouldLoop = false;
                        break;

                    case 502:
                        mSize = byteParser.NextInt16_FromArm();
                        break;

                    case 508:
                        mShadowOffsetX = byteParser.NextInt16_FromArm();
                        break;
                    case 509:
                        mShadowOffsetY = byteParser.NextInt16_FromArm();
                        break;
                    case 510:
                        mShadowBlur = byteParser.NextInt16_FromArm();
                        break;
                    case 511:
                        // The shadow color reads its own nested data from the same parser
                        // position.
                        mShadowColor.RestoreSettings(byteParser);
                        break;

                    case 503:
                        mBold = byteParser.NextByteAsBool();
                        break;

                    case 504:
                        mItalic = byteParser.NextByteAsBool();
                        break;

                    case 505:
                        mStrike = byteParser.NextByteAsBool();
                        break;

                    case 506:
                        mUnderline = byteParser.NextByteAsBool();
                        break;

                    case 507:
                        mSmallCaps = byteParser.NextByteAsBool();
                        break;

                    default:  // do nothing with these numbers
                        byteParser.SkipByte(fieldLength);
                        break;
                }

                if (shouldLoop)
                {
                    // The next field header is read only while looping continues, so after the end
                    // marker the parser is left just past its header.
                    fieldNumber = byteParser.NextInt16_FromArm();
                    fieldLength = byteParser.NextInt16_FromArm();
                }
            }

            return successfullyCompleted;
        }

        public virtual bool SaveSettings(otByteBuilder byteBuilder)
        {
            // Writes fields in the order face, size, shadow, styles. The reader does not depend on
            // this order, because it dispatches on each field number.
            byteBuilder.EncodeData_WcharString_Arm(501, mFace.ToPlatformString(), 120);
            byteBuilder.EncodeData_WordData_Arm(502, mSize);
            byteBuilder.EncodeData_WordData_Arm(508, mShadowOffsetX);
            byteBuilder.EncodeData_WordData_Arm(509, mShadowOffsetY);
            byteBuilder.EncodeData_WordData_Arm(510, mShadowBlur);
            // The shadow color field header is written with length 0, followed by the color's own
            // saved data. RestoreSettings does not use this length for field 511.
            byteBuilder.PutNextInt16_Arm(511);
            byteBuilder.PutNextInt16_Arm(0);
            mShadowColor.SaveSettings(byteBuilder);
            byteBuilder.EncodeData_BoolAsByteData_Arm(503, mBold);
            byteBuilder.EncodeData_BoolAsByteData_Arm(504, mItalic);
            byteBuilder.EncodeData_BoolAsByteData_Arm(505, mStrike);
            byteBuilder.EncodeData_BoolAsByteData_Arm(506, mUnderline);
            byteBuilder.EncodeData_BoolAsByteData_Arm(507, mSmallCaps);

            // End marker with length 0, which RestoreSettings treats as successful completion.
            byteBuilder.PutNextInt16_Arm(33367);
            byteBuilder.PutNextInt16_Arm(0);

            return true;
        }

        public virtual void SetIgnoringPartialResize(bool ignore)
        {
            ignoringPartialResize = ignore;
        }

        public virtual bool GetIgnoringPartialResize()
        {
            return ignoringPartialResize;
        }

        public virtual void SetIgnoringFaceSetting(bool ignore)
        {
            ignoringFaceSetting = ignore;
        }

        public virtual bool GetIgnoringFaceSetting()
        {
            return ignoringFaceSetting;
        }

        public virtual otMutableString ToCSSString()
        {
            otMutableString str = otMutableString.CreateMutableString();

            // Produces size then face, for example "12pt Arial" for the default font.
            str.AppendInt32(GetSize());
            str.Append("pt ", -1);
            str.Append((string)GetFace(), -1);

            return str;
        }

        /// <summary>
        /// Serializes the font into a JSON string and eturns it back as an otString
        /// </summary>
        /// <returns></returns>
        public virtual otString AsString()
        {
            // Writes every field under a fixed key, and these are the keys SetFromString reads
            // back.
            IJsonObject obj = otJsonUtility.CreateObject();

            obj.AddString("face", mFace.ToPlatformString());
            obj.AddInt("size", mSize);
            obj.AddBoolean("bold", mBold);
            obj.AddBoolean("italic", mItalic);
            obj.AddBoolean("underline", mUnderline);
            obj.AddBoolean("strike", mStrike);
            obj.AddBoolean("smallCaps", mSmallCaps);
            obj.AddBoolean("CGIPhoneFont", mUseCGIPhoneFont);
            obj.AddInt("shadowOffsetX", mShadowOffsetX);
            obj.AddInt("shadowOffsetY", mShadowOffsetY);
            obj.AddInt("shadowBlur", mShadowBlur);
            obj.AddBoolean("ignorePartialResize", ignoringPartialResize);
            obj.AddBoolean("ignoreFaceSetting", ignoringFaceSetting);

            if (mShadowColor != null)
            {
                obj.AddString("color", mShadowColor.AsString().ToPlatformString());
            }

            otString str = obj.Stringify();

            obj = null;

            return str;
        }

        public virtual void SetFromString(otString str)
        {
            // A null string or text that does not parse to a JSON object leaves the font
            // unchanged.
            if (str == null)
                return;

            IJsonObject obj = otJsonUtility.Parse(str.ToPlatformString()) as IJsonObject;

            if (obj == null)
                return;

            mFace = null;
            // A new face buffer replaces the old one, so an object returned earlier by GetFace no
            // longer follows this font.
            mFace = otMutableString.CreateMutableString(obj.GetAsString("face"));

            mSize = obj.GetAsInt("size");
            mBold = obj.GetAsBoolean("bold");
            mItalic = obj.GetAsBoolean("italic");
            mUnderline = obj.GetAsBoolean("underline");
            mStrike = obj.GetAsBoolean("strike");
            mSmallCaps = obj.GetAsBoolean("smallCaps");
            mUseCGIPhoneFont = obj.GetAsBoolean("CGIPhoneFont");

            mShadowOffsetX = obj.GetAsInt("shadowOffsetX");
            mShadowOffsetY = obj.GetAsInt("shadowOffsetY");
            mShadowBlur = obj.GetAsInt("shadowBlur");

            ignoringFaceSetting = obj.GetAsBoolean("ignoreFaceSetting");
            ignoringPartialResize = obj.GetAsBoolean("ignorePartialResize");

            string serializedShadowColor = obj.GetAsString("color");

            // The shadow color is replaced only when a "color" entry is present. Otherwise the
            // current color is kept.
            if (serializedShadowColor != null)
            {
                mShadowColor = null;
                mShadowColor = new otColor();

                otString color = otString.CreateString(serializedShadowColor);

                mShadowColor.SetFromString(color);

                color = null;
            }
        }

    }

    /// <summary>
    /// Wrapper for handling CoreFont creation
    /// </summary>
    public static class Font
    {
        /// <summary>
        /// Creates a place font object.
        /// </summary>
        /// <returns></returns>
        public static IFont Create()
        {
            // Creates a font with the default values set by the parameterless constructor.
            return new otFont();
        }
    }
}

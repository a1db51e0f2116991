/*
 * Holds one CSS rule: a selector string plus a dictionary of property names and values, which it
 * can print as CSS text. Every SetProperty overload turns plain strings into otString and ends in
 * the otString/otString overload. That overload stores non-blank values and deletes the key when
 * the value is null, empty or only whitespace, so setting a blank value is how a property is
 * removed. ToOTString walks the dictionary keys and prints a block such as "p {\n\tcolor:
 * red;\n}".
 */
using core.talleVia.types;
using core.talleVia.util;
using System.Linq;
using core.talleVia.prideDexs;
using core.talleVia.logging;
using core.talleVia.font;

namespace core.talleVia.css
{
// https://www.w3.org/wiki/CSS_basic_selectors
    internal class otCSSRule : otObject, ICSSRule
    {
        /// <summary>
        /// The interface call goes to the virtual overload, so a subclass override of SetProperty
        /// also applies to calls made through ICSSRule.
        /// </summary>
        void ICSSRule.SetProperty(string name, string value)
        {
            SetProperty(name, value);
        }

        public otCSSRule(string selector)
        {
            // The selector is kept as a platform string, and GetSelector wraps it in a new
            // otString on each call.
            mSelector = selector;
            mProperties = new otDictionary();
        }

        public otCSSRule(otString selector) : this(selector.ToPlatformString())
        {
        }

        public virtual void SetProperty(string name, string value)
        {
            otString valString = otString.CreateString(value);
            SetProperty(name, valString);
            valString = null;
        }

        public virtual void SetProperty(otString name, string value)
        {
            otString valString = otString.CreateString(value);
            SetProperty(name, valString);
            valString = null;
        }

        public virtual void SetProperty(string name, otString value)
        {
            otString nameString = otString.CreateString(name);
            SetProperty(nameString, value);
            nameString = null;
        }

        public virtual void SetProperty(otString name, otString value)
        {
            // A blank value removes the property instead of storing it: SetProperty("color", "  ")
            // deletes any existing "color" entry.
            if (value == null || value.Length() == 0 || otStringUtilities.IsWhitespace(value))
            {
                mProperties.RemoveValueForKey(name);
            }
            else
            {
                mProperties.SetValueForKey(name, value);
            }
        }

        public virtual int GetNumberOfProperties()
        {
            // Blank values are never stored, so this counts only properties that hold text.
            return mProperties.GetKeys().Length();
        }

        public virtual otString GetSelector()
        {
            return otString.StringWithWChars(mSelector);
        }

        public override otString ToOTString()
        {
            otMutableString str = otMutableString.CreateMutableString();

            str.Append(mSelector, -1);
            str.Append(" {\n", -1);

            otArray<otObject> keys = mProperties.GetKeys();
            int count = keys.Length();
            for (int i = 0; i < count; i++)
            {
                // Any key or value that is not an otString is skipped and leaves no line in the
                // output.
                otString key = keys.GetAt(i) as otString;
                if (key == null)
                {
                    continue;
                }

                otString val = mProperties.GetValueForKey(key) as otString;
                if (val == null)
                {
                    continue;
                }

                // Each property becomes one tab-indented line, "\tname: value;\n", inside the
                // braces opened after the selector.
                str.Append("\t", -1);
                str.Append((string)key, -1);
                str.Append(": ", -1);
                str.Append((string)val, -1);
                str.Append(";\n", -1);
            }
            str.Append("}", -1);

            otString ret = str.ToOTString();

            str = null;

            return ret;
        }

        protected string mSelector;
        protected otDictionary mProperties;
    }
}

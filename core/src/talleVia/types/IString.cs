/*
 * A string abstraction with length, character access, counting and searching. Its prefix, suffix
 * and equality tests take a case-sensitivity flag that defaults to true. It creates substrings and
 * converts to a platform string, a mutable string or JSON.
 */
using core.talleVia.prideDexs;
using core.talleVia.json;
using core.deprecated.dortaRia.common;

namespace core.talleVia.types
{
    internal interface IString : core.talleVia.prideDexs.IObject, IJsonSerializable
    {
        int Length ();

        string ToPlatformString ();

        otMutableString ToOTMutableString ();

        char CharAt (int index);

        int CountOccurancesOf (char c);

        int IndexOf (int startIndex, char c);

        int LastIndexOf (char c);

        bool StartsWith (string str, bool caseSensitive = true);

        bool EndsWith (string str, bool caseSensitive = true);

        bool Equals (string str, bool caseSensitive = true);

        /// <summary>
        /// Both substring methods take a start index and an end index, not a start and a length.
        /// </summary>
        otString Substring (int startIndex, int endIndex);

        otString CreateSubstring (int startIndex, int endIndex);
    }
}

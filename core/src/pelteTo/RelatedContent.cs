/*
 * A static wrapper that turns a delimited string, a plain string dictionary or an IRCDisplayable
 * into the types RCRelatedContent works with, then passes the call on.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using core;

using core.talleVia.prideDexs;
using core.talleVia.logging;
using core.talleVia.types;
using core.talleVia.util;

using core.pelteTo.displayable;

namespace core.pelteTo
{
    public static class RelatedContent
    {
        static public IRCDisplayable GetDisplayableFromDataString (string dataString)
        {
            otDictionary dataDict = new otDictionary ();
            dataDict.AddKeyValuePairsFromDelimitedString ((otString)dataString, null, null);
            // The cast throws InvalidCastException if the returned object is not an
            // IRCDisplayable.
            return (IRCDisplayable)RCRelatedContent.GetDisplayableFromDataDictionary (dataDict);
        }

        /// <summary>
        /// Copies each pair into an otDictionary and returns the result as object, uncast.
        /// </summary>
        static public object GetDisplayableFromDataDictionary (IDictionary<string, string> dataDict)
        {
            otDictionary newDict = new otDictionary (dataDict.Count);

            foreach (KeyValuePair<string, string> kvPair in dataDict) {
                newDict.SetValueForKey ((otMutableString)kvPair.Key, (otMutableString)kvPair.Value);
            }

            return RCRelatedContent.GetDisplayableFromDataDictionary (newDict);
        }

        static public string GetDataStringForDisplayable (IRCDisplayable displayable)
        {
            // The argument must be an RCDisplayable, or the cast throws InvalidCastException.
            return (string)RCRelatedContent.GetDataStringForDisplayable ((RCDisplayable)displayable);
        }
    }
}

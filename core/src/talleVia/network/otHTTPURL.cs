/*
 * Models an HTTP URL as protocol, host, path, file and a query dictionary, and converts between
 * that form and URL text. Parse splits a string into these parts and unescapes the query keys and
 * values. ToOTString reassembles the parts, escaping the query and skipping empty values. Init
 * creates every part and must run before Clear or Parse, which reuse the existing mutable strings.
 * The getters hand out the stored objects themselves, so editing what they return edits the URL.
 */
using System;

namespace core.talleVia.network
{
    using core.talleVia.prideDexs;
    using core.talleVia.types;
    using core.talleVia.util;


    /* -------------------------------------------------------------------------
     * NOTES ABOUT otHTTPURL SUBSYSTEM:
     * -------------------------------------------------------------------------
     * 
     * The otHTTPURL class represents a web-style URL. Use ToOTString to
     * get a formatted copy of the URL and GetParameterAsString to retrieve
     * URL parameters after an instance has parsed a URL.
     * 
     */
     internal class otHTTPURL : otObject, IHTTPURL
    {
        /// <summary>
        /// Parts are stored without their separators: the protocol without ://, the path without
        /// its trailing '/', and the file without the query.
        /// </summary>
        protected otMutableString mProtocol;
        protected otMutableString mHost;
        protected otMutableString mPath;
        protected otMutableString mFile;
        /// <summary>
        /// Maps query keys to unescaped values; ToOTString escapes them again on output.
        /// </summary>
        protected otDictionary mQuery;

        void convHelper() 
        {
        }



        public otHTTPURL()
        {
            this.Init(true);
        }

        /// <summary>
        /// Init(false) creates empty parts for Parse to fill. Parse needs those objects to exist
        /// because it clears them in place.
        /// </summary>
        public otHTTPURL(otString urlStr)
        {
            this.Init(false);
            this.Parse(urlStr);
        }

        /// <summary>
        /// Creates new objects instead of emptying the old ones, so references previously returned
        /// by the getters no longer reach this URL.
        /// </summary>
        public virtual void Init(bool defaults)
        {
            // Protocol and host are populated with defaults. All others are cleared.
            if (defaults)
            {
                mProtocol = otMutableString.CreateMutableString("http");
                mHost = otMutableString.CreateMutableString("www.ralvolia.com");
            }
            else
            {
                mProtocol = otMutableString.CreateMutableString();
                mHost = otMutableString.CreateMutableString();
            }

            mPath = otMutableString.CreateMutableString();
            mFile = otMutableString.CreateMutableString();
            mQuery = new otDictionary();
        }

        /// <summary>
        /// Empties the existing objects in place, unlike Init, so references obtained from the
        /// getters see the change.
        /// </summary>
        public virtual void Clear()
        {
            mProtocol.Clear();
            mHost.Clear();
            mPath.Clear();
            mFile.Clear();
            mQuery.Clear();
        }

        /// <summary>
        /// The comparison is case-insensitive, so HTTPS counts as secure; any other protocol,
        /// including an empty one, does not.
        /// </summary>
        public virtual bool IsSecure()
        {
            return mProtocol.Equals("https", true);
        }

        /// <summary>
        /// Overwrites the whole protocol, so a protocol such as ftp becomes http when secure is
        /// false.
        /// </summary>
        public virtual void SetSecure(bool secure)
        {
            if (secure)
            {
                mProtocol.Strcpy("https");
            }
            else
            {
                mProtocol.Strcpy("http");
            }
        }

        public virtual otMutableString GetProtocolString()
        {
            return mProtocol;
        }

        public virtual otMutableString GetHost()
        {
            return mHost;
        }

        /// <summary>
        /// Copies the text into the existing host object instead of replacing that object.
        /// </summary>
        public virtual void SetHost(string host)
        {
            mHost.Strcpy(host);
        }

        public virtual otMutableString GetDomain(bool omitSubdomain)
        {
            return null;
        }

        public virtual otMutableString GetSubDomain()
        {
            return null;
        }

        public virtual otMutableString GetPath()
        {
            return mPath;
        }

        public virtual otMutableString GetFile()
        {
            return mFile;
        }

        public virtual otDictionary GetQuery()
        {
            return mQuery;
        }

        /// <summary>
        /// Returns text only for otInt64 or IString values; a missing key or any other value type
        /// yields null.
        /// </summary>
        public virtual otString GetParameterAsString(string paramName)
        {
            if (mQuery.ContainsKey(paramName))
            {
                otObject locObj = mQuery.GetValueForKey(paramName);

                otInt64 locInt64 = locObj as otInt64;
                if (locInt64 != null)
                {
                    return locInt64.ToOTString();
                }

                IString locIString = locObj as IString;
                if (locIString != null)
                {
                    return locIString.ToOTString();
                }
            }

            return null;
        }

        public virtual void SetParameter(otMutableString value, otMutableString paramName)
        {
            mQuery.SetValueForKey(paramName, value);
        }

        public virtual void SetParameter(otMutableString value, string paramName)
        {
            mQuery.SetValueForKey(paramName, value);
        }

        public virtual void SetParameter(string value, string paramName)
        {
            mQuery.SetValueForKey(paramName, otMutableString.StringWithWChars(value));
        }

        /// <summary>
        /// The number is stored as otInt64 and turned into text by GetParameterAsString when the
        /// URL is formatted.
        /// </summary>
        public virtual void SetParameter(long value, string paramName)
        {
            mQuery.SetValueForKey(paramName, otInt64.Int64WithValue(value));
        }


        /// <summary>
        /// Two URLs are equal when their formatted strings match case-insensitively, so parts that
        /// differ but format the same compare equal.
        /// </summary>
        public virtual bool Equals(otObject obj)
        {
            if (obj == null || !(obj is otHTTPURL))
                return false;

            otHTTPURL locUrl = obj as otHTTPURL;
            return this.ToOTString().Equals(locUrl.ToOTString(), true);
        }

        public virtual void Parse(otString urlStr)
        {
            this.Clear();

            otMutableString locUrl = otMutableString.CreateMutableString(urlStr);

            // Protocol and separator "://".
            int locIdx = locUrl.IndexOfSubstring(0, "://");
            // Without :// the protocol stays empty, and the whole string is read as host onward.
            if (locIdx > -1)
            {
                mProtocol.Strncpy(locUrl, locIdx);
                locUrl.SetToSubstring(locIdx + 3, locUrl.Length() - (locIdx + 3));
            }

            // Host and optional path.
            locIdx = locUrl.IndexOf(0, '/');
            if (locIdx > -1)
            {
                // A '/' at index 0 means there is no host, so the host stays empty and the text
                // keeps its leading '/'.
                if (locIdx > 0)
                {
                    mHost.Strncpy(locUrl, locIdx);
                    locUrl.SetToSubstring(locIdx, locUrl.Length() - locIdx);
                }

                // Trailing path and optional filename.
                int locLastOffset = locUrl.LastIndexOf('/');

                // A last '/' beyond index 1 separates the path from the rest. A last '/' at index
                // 0, as in /file.php, means there is no path, and only that slash is dropped.
                if (locLastOffset > 1)
                {
                    mPath.Strncpy(locUrl, locLastOffset);
                    locUrl.SetToSubstring(locLastOffset + 1, locUrl.Length() - (locLastOffset + 1));
                }
                else if (locLastOffset == 0)
                {
                    locUrl.SetToSubstring(1, locUrl.Length() - 1);
                }
            }

            // Is there a filename and a query?
            locIdx = locUrl.IndexOf(0, '?');
            // Text before '?' is the file and text after it is the query; without a '?',
            // everything left becomes the file.
            if (locIdx > -1)
            {
                mFile.Strncpy(locUrl, locIdx);

                // This really trivializes this method, but fine.
                if (mFile.Length() > 0 && mFile.Equals("do_download", true))
                {
                    // A file named do_download, in any letter case, is stored with .php appended,
                    // so ToOTString emits do_download.php.
                    mFile.Append(".php");
                }

                locUrl.SetToSubstring(locIdx + 1, locUrl.Length() - (locIdx + 1));

                // Get all the extraneous data if any.
                if (locUrl.Length() > 0)
                {
                    // Splitting happens before unescaping, so an encoded '&' or '=' inside a value
                    // stays part of that value.
                    otArray<otString> locParamData = locUrl.Explode('&');

                    if (locParamData.Length() > 0)
                    {
                        long locNumPieces = locParamData.Length();
                        for (long i = 0; i < locNumPieces; i++)
                        {
                            otString locParamStr = locParamData.GetAt(i);

                            // Pieces without '=' or with more than one '=' are skipped, as are
                            // pairs whose key or value is empty. For example, a=1&b&c=&d=x=y keeps
                            // only a.
                            if (locParamStr.IndexOf(0, '=') > -1)
                            {
                                otArray<otString> locKeyVal = locParamStr.Explode('=');
                                if (locKeyVal.Length() == 2)
                                {
                                    otString locKey = locKeyVal.GetAt(0);
                                    otString locVal = locKeyVal.GetAt(1);

                                    if (locKey.Length() > 0 && locVal.Length() > 0)
                                    {
                                        mQuery.SetValueForKey(otStringUtilities.CreateStringByUnescapingEntitiesForURL(locKey), otStringUtilities.CreateStringByUnescapingEntitiesForURL(locVal));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // The remainder goes into the mFile without a query.
                mFile.Strcpy(locUrl);
            }
            locUrl = null;
        }

        public override otString ToOTString()
        {
            // Construct the URL, formatting on the way out.
            otMutableString locURL = otMutableString.CreateMutableString(512);

            if (mProtocol.Length() > 0)
            {
                locURL.Append(mProtocol);
                locURL.Append("://");
            }

            if (mHost.Length() > 0)
            {
                locURL.Append(mHost);

                // A path that does not begin with '/' gets one after the host, so host plus a/b
                // becomes host/a/b.
                if (mPath.Length() > 0 && mPath.CharAt(0) != '/')
                {
                    locURL.Append('/');
                }
            }

            if (mPath.Length() > 0)
            {
                locURL.Append(mPath);
                // The path is stored without its trailing '/', so the slash is put back here.
                locURL.Append('/');
            }

            // Make sure there's always the '/' separator before the filename.
            if (mFile.Length() > 0)
            {
                if (locURL.CharAt(locURL.Length() - 1) != '/')
                {
                    locURL.Append('/');
                }

                locURL.Append(mFile);
            }

            if (mQuery.GetNumberOfKeys() > 0)
            {
                bool isFirst = true;

                otArray<otObject> locKeys = mQuery.GetKeys();
                long locNumKeys = locKeys.Length();

                for (long i = 0; i < locNumKeys; i++)
                {
                    otMutableString locUKey = otStringUtilities.CreateStringByEscapingEntitiesForURL(locKeys.GetAt(i) as IString);
                    otMutableString locUVal = otStringUtilities.CreateStringByEscapingEntitiesForURL(GetParameterAsString(locUKey.ToPlatformString()));

                    // Pairs whose escaped value is null or empty are left out, so a parameter set
                    // to an empty string never appears. The first pair kept gets '?' and each
                    // later one gets '&'.
                    if (locUVal != null && locUVal.Length() > 0)
                    {
                        if (isFirst)
                        {
                            locURL.Append('?');
                            isFirst = false;
                        }
                        else
                        {
                            locURL.Append('&');
                        }

                        locURL.Append(locUKey);
                        locURL.Append('=');
                        locURL.Append(locUVal);
                    }

                    locUKey = null;
                    locUVal = null;
                }
            }

            return locURL.ToOTString();
        }
    }
}

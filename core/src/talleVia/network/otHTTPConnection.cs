/*
 * Provides the connection object the download tasks use to open HTTP requests and read the reply
 * as an otInputStream. The string-based Open and OpenAsOutput overloads only reset the handle and
 * error code and return null in this class. They are virtual, so a derived type resolved through
 * IoC.Get in CreateInstance can supply the transfer. The otHTTPURL overloads build header field
 * and value arrays with matching indexes and a method, then forward to those string-based
 * overloads. Dispose calls Close, so a using block ends the connection, and basic-auth credentials
 * are held until replaced or cleared.
 */
using System;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.@file;
using core.talleVia.types;
using core.talleVia.util;
using StructureMap;

namespace core.talleVia.network
{
    class otHTTPConnection : otObject, IDisposable
    {
        /// <summary>
        /// Opaque connection handle; every Open overload here and Close reset it to null.
        /// </summary>
        protected object mhHandle;		// void *
        protected int mErrorCode;
        protected otString mUserName;
        protected otString mPassword;

        /// <summary>
        /// Resolves through the IoC container rather than new, so the registered type decides which
        /// Open implementations run.
        /// </summary>
        public static otHTTPConnection CreateInstance()
        {
            return IoC.Get<otHTTPConnection>();
        }

        public virtual void Dispose()
        {
            Close();
        }

        public otHTTPConnection()
        {
            mhHandle = null;
            mErrorCode = 0;
            mUserName = null;
            mPassword = null;
        }

        /// <summary>
        /// Reports the error code of the last operation; every method in this class resets it to 0.
        /// </summary>
        public virtual int GetLastError()
        {
            return mErrorCode;
        }

        /// <summary>
        /// Returns null in this class, which the fetch task treats as a failed fetch and the
        /// download task turns into a "Network error" exception.
        /// </summary>
        public virtual otInputStream Open(string url, otArray<otObject> headerFields, otArray<otObject> headerValues)
        {
            mhHandle = null;
            mErrorCode = 0;
            return null;
        }

        public virtual otInputStream Open(string url, otArray<otObject> headerFields, otArray<otObject> headerValues, bool encodeInCommand)
        {
            mhHandle = null;
            mErrorCode = 0;
            return null;
        }

        public virtual otInputStream Open(string url, otArray<otObject> headerFields, otArray<otObject> headerValues, string method, otString bodyData)
        {
            mhHandle = null;
            mErrorCode = 0;
            return null;
        }

        public virtual otOutputStream OpenAsOutput(string url, otMutableString method, otArray<otObject> headerFields, otArray<otObject> headerValues)
        {
            mhHandle = null;
            mErrorCode = 0;
            return null;
        }

        /// <summary>
        /// Always reports failure in this class.
        /// </summary>
        public virtual bool Connect()
        {
            mErrorCode = 0;
            return false;
        }

        /// <summary>
        /// Returns false here; Dispose calls this, so closing both explicitly and through using
        /// only resets the fields again.
        /// </summary>
        public virtual bool Close()
        {
            mhHandle = null;
            mErrorCode = 0;
            return false;
        }

        /// <summary>
        /// Replaces each stored credential when the new reference differs; GetUserName and
        /// GetPassword return what was stored.
        /// </summary>
        public virtual void AddBasicAuthentication(otString username, otString password)
        {
            if (username != mUserName)
            {
                mUserName = null;
                mUserName = username;
            }

            if (password != mPassword)
            {
                mPassword = null;
                mPassword = password;
            }
        }

        /// <summary>
        /// Sets both credentials back to null.
        /// </summary>
        public virtual void ClearAuthentication()
        {
            if (mUserName != null)
            {
                mUserName = null;
                mUserName = null;
            }

            if (mPassword != null)
            {
                mPassword = null;
                mPassword = null;
            }
        }

        public virtual otString GetUserName()
        {
            return mUserName;
        }

        public virtual otString GetPassword()
        {
            return mPassword;
        }

        /// <summary>
        /// No headers: null field and value arrays are passed on.
        /// </summary>
        public virtual otInputStream Open(otHTTPURL httpURL)
        {
            return Open(httpURL.ToOTString().ToPlatformString(), null, null);
        }
        public virtual otInputStream Open(otHTTPURL httpURL, otDictionary headers)
        {
            // Values are fetched for the same key array, so header i is keys[i] with vals[i].
            otArray<otObject> keys = headers.GetKeys();
            otArray<otObject> vals = headers.GetValuesForKeys(keys);
            return Open(httpURL.ToOTString().ToPlatformString(), keys, vals);
        }

        public virtual otInputStream Open(otHTTPURL httpURL, otFormPost formPost)
        {
            // Picks GET when formPost is null and POST otherwise.
            return Open(httpURL, formPost == null ? "GET" : "POST", formPost);
        }

        public virtual otInputStream Open(otHTTPURL httpURL, string method, otFormPost formPost)
        {
            otMutableArray<otObject> headerFields = new otMutableArray<otObject>();
            otMutableArray<otObject> headerValues = new otMutableArray<otObject>();

            // Only POST gets a Content-Type of application/x-www-form-urlencoded; a GET sends
            // empty header arrays and a null body.
            if (method == "POST")
            {
                otMutableString keyString = otMutableString.CreateMutableString("Content-Type");
                headerFields.Append(keyString);
                keyString = null;

                otMutableString valString = otMutableString.CreateMutableString("application/x-www-form-urlencoded");
                headerValues.Append(valString);
                valString = null;
            }

            otInputStream stream = Open(httpURL.ToOTString().ToPlatformString(), headerFields, headerValues, method, formPost == null ? null : formPost.ToOTString());

            headerFields = null;
            headerValues = null;

            return stream;
        }

        /// <summary>
        /// Always sends POST with the form body, so formPost must not be null. A Content-Type key
        /// in the headers is forced to application/x-www-form-urlencoded, and if no such key exists
        /// none is added.
        /// </summary>
        public virtual otInputStream Open(otHTTPURL httpURL, otDictionary headers, otFormPost formPost)
        {
            otArray<otObject> keys = headers.GetKeys();
            otArray<otObject> vals = headers.GetValuesForKeys(keys);

            // If a user specifies Content-Type headers, we need to adjust the type to application/x-www-form-urlencoded if it isn't already.
            for (int i = 0, length = keys.Length(); i < length; ++i)
            {
                var key = keys.GetAt(i) as otMutableString;
                // Keys and values are cast to otMutableString, so the loop expects every key and
                // the Content-Type value to be that type; it stops at the first Content-Type key.
                if (key.Equals("Content-Type", false))
                {
                    var val = vals.GetAt(i) as otMutableString;
                    if (val.Equals("application/x-www-form-urlencoded", false))
                        break;

                    // Strcpy rewrites the value object in place rather than replacing it in the
                    // array.
                    val.Strcpy("application/x-www-form-urlencoded");
                    break;
                }
            }

            return Open(httpURL.ToOTString().ToPlatformString(), keys, vals, "POST", formPost.ToOTString());
        }
    }
}

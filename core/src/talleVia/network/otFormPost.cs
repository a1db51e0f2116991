/*
 * Builds the body of a URL-encoded form post from a name-to-value dictionary and hands it out as
 * UTF-8 bytes. Values reach mData through the SetParameter overloads or a constructor.
 * SetStandardParameters adds device, build, credential and mode fields once per instance.
 * SetValidationHashTokenString hashes selected current values into a validationToken entry.
 * ToOTString walks the dictionary to produce the encoded text that GetBytes returns, so values
 * changed after the token is hashed are not reflected in that token.
 */
using System;
using System.Text;

using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.prideDexs;
using core.talleVia.settings;
using core.talleVia.types;
using core.talleVia.util;
using core.melreTor.buildIdDiviner;
using core.melreTor.readerSettings;

namespace core.talleVia.network
{
    /* -------------------------------------------------------------------------
     * NOTES ABOUT otFormPost SUBSYSTEM:
     * -------------------------------------------------------------------------
     * 
     * The otFormPost class provides objects that represent the POST data for
     * the form--exactly the a standard HTML form post. They key-value pair 
     * collection contained in the otFormPost object, is URL-encoded and
     * packaged up at the TCP-level as exactly what we think it is: a standard
     * HTML form post.
     * 
     * To use, instantiate non-standard parameters and then call SetStandardParameters
     * to set the standard reader parameters into the POST header. Then set your input
     * into the object so it can be sent.
     *
     */
    internal class otFormPost : otObject, IFormPost
    {
        /// <summary>
        /// Guards SetStandardParameters so that repeated calls, including the one a constructor may
        /// make, add the standard fields only once.
        /// </summary>
        protected bool mHasSetStandardParams;

        /// <summary>
        /// Values set through this class become otMutableString, otString or otInt64 objects; a
        /// value that is an otArray&lt;otObject&gt; is expanded by ToOTString into repeated key[]
        /// pairs.
        /// </summary>
        protected otDictionary mData;

        /// <summary>
        /// Encodes the form-encoded text from ToOTString as UTF-8, giving the bytes of the request
        /// body.
        /// </summary>
        public byte[] GetBytes()
        {
            return Encoding.UTF8.GetBytes((string)this.ToOTString());
        }

        /// <summary>
        /// Adapts the interface's name-then-value order to this class's value-then-name overloads;
        /// passing the arguments unswapped would store the name under the value's key.
        /// </summary>
        void IFormPost.SetParameter(string paramName, string value)
        {
            this.SetParameter(value, paramName);
        }

        private void convHelper()
        {
        }

        /// <summary>
        /// The flag must be false before SetStandardParameters runs, because that method returns
        /// early once the flag is set.
        /// </summary>
        public otFormPost(bool initializeStandardParameters)
            : base()
        {
            mData = new otDictionary();
            this.mHasSetStandardParams = false;

            if (initializeStandardParameters)
            {
                this.SetStandardParameters();
            }
        }

        /// <summary>
        /// Standard parameters are set first, and the caller's dictionary is appended to them
        /// afterwards.
        /// </summary>
        public otFormPost(bool initializeStandardParameters, otDictionary data)
            : base()
        {
            mData = new otDictionary();
            this.mHasSetStandardParams = false;

            if (initializeStandardParameters)
            {
                this.SetStandardParameters();
            }

            this.mData.Append(data);
        }

        /// <summary>
        /// Splits text such as a=1&amp;b=2 on '&amp;' and '=' into the dictionary. No standard
        /// parameters are added here, but SetStandardParameters can still be called later.
        /// </summary>
        public otFormPost(otMutableString data)
            : base()
        {
            mData = new otDictionary();
            this.mHasSetStandardParams = false;

            mData.AddKeyValuePairsFromDelimitedString(data, "&", "=");
        }

        public virtual otString GetParameterAsString(string paramName)
        {
            // Wraps the name so the lookup uses the same key type as the otMutableString overload.
            otMutableString locParamWCHAR = otMutableString.CreateMutableString(paramName);
            otString locReturnValue = this.GetParameterAsString(locParamWCHAR);
            locParamWCHAR = null;

            return locReturnValue;
        }

        /// <summary>
        /// Returns the stored value's string form, or null when the name is absent.
        /// </summary>
        public virtual otString GetParameterAsString(otMutableString paramName)
        {
            otObject locObject = mData.GetValueForKey(paramName);

            if (locObject != null)
            {
                return locObject.ToOTString();
            }

            return null;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it alter what ToOTString and
        /// GetBytes produce.
        /// </summary>
        public virtual otDictionary GetData()
        {
            return mData;
        }

        /// <summary>
        /// Every SetParameter overload takes the value first and the name second. String values are
        /// stored as otMutableString and long values as otInt64.
        /// </summary>
        public virtual void SetParameter(otMutableString value, otMutableString paramName)
        {
            mData.SetValueForKey(paramName, value);
        }

        public virtual void SetParameter(otMutableString value, string paramName)
        {
            mData.SetValueForKey(paramName, value);
        }

        public virtual void SetParameter(otString value, otString paramName)
        {
            mData.SetValueForKey(paramName, value);
        }

        public virtual void SetParameter(otString value, string paramName)
        {
            mData.SetValueForKey(paramName, value);
        }

        public virtual void SetParameter(string value, string paramName)
        {
            mData.SetValueForKey(paramName, otMutableString.StringWithWChars(value));
        }

        /// <summary>
        /// Numbers stay as otInt64 and become text only when ToOTString builds the body.
        /// </summary>
        public virtual void SetParameter(long value, string paramName)
        {
            mData.SetValueForKey(paramName, otInt64.Int64WithValue(value));
        }

        public virtual void RemoveParameter(string paramName)
        {
            mData.RemoveValueForKey(otMutableString.StringWithWChars(paramName));
        }

        public virtual void RemoveParameter(otMutableString paramName)
        {
            mData.RemoveValueForKey(paramName);
        }

        /// <summary>
        /// A null token removes any existing validationToken. Otherwise the text is wrapped and
        /// handed to the otMutableString overload.
        /// </summary>
        public virtual void SetValidationHashTokenString(string tokenStrWCHAR)
        {
            if (tokenStrWCHAR == null)
            {
                mData.RemoveValueForKey("validationToken");
                return;
            }

            otMutableString locTokenStr = otMutableString.CreateMutableString(tokenStrWCHAR);
            this.SetValidationHashTokenString(locTokenStr);
            locTokenStr = null;
        }

        /// <summary>
        /// The token string lists parameter names separated by ':'. Their current values are joined
        /// with ':' in that order, and the SHA-256 hash of the joined text is stored as
        /// validationToken. Call this after the named parameters are set, because it reads their
        /// values at call time.
        /// </summary>
        public virtual void SetValidationHashTokenString(otMutableString tokenStr)
        {
            // An empty or null token removes the entry instead of hashing an empty string.
            if (tokenStr == null || tokenStr.Length() == 0)
            {
                mData.RemoveValueForKey("validationToken");
                return;
            }

            otArray<otString> locElems = tokenStr.Explode(':');
            if (locElems.Length() == 0)
            {
                mData.RemoveValueForKey("validationToken");
                return;
            }

            otMutableString locValStr = otMutableString.CreateMutableString();

            long locL;
            long locNumElems = locElems.Length();
            for (locL = 0; locL < locNumElems; locL++)
            {
                // The ':' is added before an element only once the buffer is non-empty. Missing
                // values at the start therefore leave no trace, while a missing value after a
                // present one leaves an empty slot, as in a::b. For example, with platform=win and
                // customer id 42, the list platform:customerId hashes win:42; with platform absent
                // it hashes 42.
                if (locValStr.Length() > 0)
                {
                    locValStr.Append(':');
                }

                otString locElem = locElems.GetAt(locL);
                // The name customerId, matched case-insensitively, is replaced by the numeric
                // customer id from otPasswordManager instead of being looked up in the form.
                if (locElem.Equals("customerId", true))
                {
                    long locCustomerId = otPasswordManager.Instance().GetRalvoLiaCustomerId(false);
                    locValStr.AppendInt64(locCustomerId);
                }
                else
                {
                    otObject locO = mData.GetValueForKey(locElem);
                    if (locO != null)
                    {
                        locValStr.Append(locO.ToOTString());
                    }
                }
            }

            mData.SetValueForKey("validationToken", locValStr.GetSHA256Hash());
            locValStr = null;
        }

        /// <summary>
        /// Emits each key and value, escaped for form-post data, as key=value pairs joined by
        /// '&amp;', in the order GetKeys returns the keys.
        /// </summary>
        public override otString ToOTString()
        {
            otMutableString locResult = otMutableString.CreateMutableString();


            otAutoReleasePool locObjects = new otAutoReleasePool();
            otArray<otObject> locKeys = mData.GetKeys();
            if (locKeys != null)
            {
                bool isFirst = true;

                long locNumKeys = locKeys.Length();
                for (long locL = 0; locL < locNumKeys; locL++)
                {
                    otObject locKey = locKeys.GetAt(locL);

                    otMutableString locUKey = otStringUtilities.CreateStringByEscapingEntitiesForFormPostData(locKey.ToOTString());
                    otObject locVal = mData.GetValueForKey(locKey);

                    if (locVal is otArray<otObject>)
                    {
                        // Special handling of vectored form-post parameter.
                        // Creates multiple parameters named the same with the "[]" suffix appended.
                        locUKey.Append("[]", -1);
                        otArray<otObject> locValArray = locVal as otArray<otObject>;

                        // For a key tags holding x and y, this loop yields tags[]=x&tags[]=y,
                        // while an empty array emits no pair at all. The brackets are appended
                        // after escaping, so they are not escaped.
                        long locNumValues = locValArray.Length();
                        for (long locV = 0; locV < locNumValues; locV++)
                        {
                            otMutableString locUVal = otStringUtilities
                                .CreateStringByEscapingEntitiesForFormPostData(
                                    locValArray.GetAt(locV).ToOTString());

                            // isFirst is shared by all keys and array elements, so '&' appears
                            // only between pairs and never before the first one.
                            if (!isFirst)
                            {
                                locResult.Append('&');
                            }

                            isFirst = false;

                            locResult.Append(locUKey);
                            locResult.Append('=');
                            locResult.Append(locUVal);
                        }
                    }
                    else
                    {
                        otMutableString locUVal = otStringUtilities.CreateStringByEscapingEntitiesForFormPostData(locVal.ToOTString());

                        if (!isFirst)
                        {
                            locResult.Append('&');
                        }

                        isFirst = false;
                        locResult.Append(locUKey);
                        locResult.Append('=');
                        locResult.Append(locUVal);
                        locUVal = null;
                    }
                    locUKey = null;
                }
            }

            return locResult.ToOTString();
        }

        /// <summary>
        /// Adds the fields every request carries. After the first call, later calls do nothing, so
        /// parameters overwritten since then are not restored.
        /// </summary>
        public virtual void SetStandardParameters()
        {
            if (mHasSetStandardParams)
                return;

            mHasSetStandardParams = true;

            // Essentials.
            this.SetParameter(otDevice.Instance().GetPlatformId(), "platform");
            this.SetParameter(otDevice.Instance().GetDeviceId(), "platudid");
            this.SetParameter(otDevice.Instance().GetDeviceOSVersionNumber().ToPlatformString(), "OS");

            // The full build id string is sent as ReaderVersion.
            BuildId locBuildIdDiviner = new BuildId();
            otString locBuildId = locBuildIdDiviner.GetFullBuildIdString();
            this.SetParameter(locBuildId.ToPlatformString(), "ReaderVersion");

            otString locOEM = otApplication.Instance().GetBuildIdentifier();
            // OEM and model are sent only when non-empty, while debug and demo are sent whenever
            // their setting exists.
            if (locOEM != null && locOEM.Length() > 0)
            {
                this.SetParameter(locOEM.ToPlatformString(), "OEM");
            }

            // Authentication, if user and pass are present.
            otPasswordManager locPW = otPasswordManager.Instance();
            otString locOtUserName = locPW.GetRalvoLiaUserName();
            otString locOtPassword = locPW.GetRalvoLiaPassword();

            // Both the user name and the password must be non-empty; a user name without a
            // password sends neither.
            if (locOtUserName != null && locOtUserName.Length() > 0
                && locOtPassword != null && locOtPassword.Length() > 0)
            {
                this.SetParameter(locOtUserName.ToPlatformString(), "user");
                this.SetParameter(locOtPassword.ToPlatformString(), "pass");
            }

            // Debug Mode.
            if (otReaderSettings.Instance().StringForIdExists(ReaderSettingsId.kDebugMode))
            {
                this.SetParameter(otReaderSettings.Instance().GetStringForId(ReaderSettingsId.kDebugMode).ToPlatformString(), "debug");
            }

            // Demo Mode.
            if (otReaderSettings.Instance().StringForIdExists(ReaderSettingsId.kDemoMode))
            {
                this.SetParameter(otReaderSettings.Instance().GetStringForId(ReaderSettingsId.kDemoMode).ToPlatformString(), "demo");
            }

            // Device model
            otString locModel = otDevice.Instance().GetDeviceModel();
            if (locModel != null && locModel.Length() > 0)
            {
                this.SetParameter(locModel.ToPlatformString(), "model");
            }

            // The two capability flags are always sent with the value 1.
            this.SetParameter("1", "supportsOtPub");
            this.SetParameter("1", "supportsProductDRM");
        }

        /// <summary>
        /// Switches the form to e-mail login by removing user and setting email and pass; the new
        /// pass replaces any pass added by SetStandardParameters.
        /// </summary>
        public virtual void SetCredentials(otMutableString email, otMutableString pass)
        {
            this.RemoveParameter("user");
            this.SetParameter(email, "email");
            this.SetParameter(pass, "pass");
        }
    }

}

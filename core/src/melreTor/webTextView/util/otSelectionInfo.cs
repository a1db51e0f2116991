/*
 * Wraps the page's report of a text selection: its location range, its on-screen rectangle, the
 * selected text, whether it is a verse selection, and any parsings. The constructor is private,
 * and TryCreateFromJson is the member here that builds instances. The getters return what it read.
 */
using core.talleVia.json;
using core.sybeTor.util;
using core.talleVia.util;
using core.talleVia.types;
using core.sybeTor.location;
using core.talleVia.prideDexs;

namespace core.melreTor.webTextView.util
{
    internal class otSelectionInfo : otObject, ISelectionInfo
    {
        private otLocationRange mLocationRange;
        private otRect          mClientPosition;
        private otString        mSelectedText;
        private bool            mIsVerseSelection;
        private IJsonArray      mParsings;

        ILocationRange ISelectionInfo.GetLocationRange()
        {
            return GetLocationRange();
        }

        private otSelectionInfo(otLocationRange range, otRect rect, otString text)
        {
            mLocationRange = range;
            mClientPosition = rect;
            mSelectedText = text;
        }

        public virtual otLocationRange GetLocationRange()
        {
            return mLocationRange;
        }
        
        /// <summary>
        /// The range is null when its JSON failed to parse, so both endpoint getters return null in
        /// that case rather than dereferencing it.
        /// </summary>
        public virtual otDocumentLocation GetStartLocation()
        {
            if (mLocationRange == null) {
                return null;
            }
            
            return mLocationRange.GetStartLocation();
        }
        
        public virtual otDocumentLocation GetEndLocation()
        {
            if (mLocationRange == null) {
                return null;
            }
            
            return mLocationRange.GetEndLocation();
        }
        
        public virtual otRect GetClientPosition()
        {
            return mClientPosition;
        }
        
        public virtual otString GetSelectedText()
        {
            return mSelectedText;
        }
        
        public virtual IJsonArray GetSelectedParsings()
        {
            return mParsings;
        }
        
        public virtual bool IsVerseSelection()
        {
            return mIsVerseSelection;
        }


        /// <summary>
        /// A null object, or one without a "range" object, gives null. Otherwise an instance is
        /// returned even when the range itself fails to parse. The client position stays null when
        /// "clientPosition" is absent, and its left and top become the rectangle's origin.
        /// </summary>
        public static otSelectionInfo TryCreateFromJson(IJsonObject jsonObject)
        {
            if (jsonObject == null) {
                return null;
            }
            
            IJsonObject rangeJson = jsonObject.GetObject("range");
            
            if (rangeJson == null) {
                return null;
            }
            
            otLocationRange locationRange = otLocationRange.TryCreateFromJson(rangeJson);
            otRect clientPosition = null;
            
            IJsonObject rectJson = jsonObject.GetObject("clientPosition");
            
            if (rectJson != null) {
                int x      = rectJson.GetAsInt("left"),
                    y      = rectJson.GetAsInt("top"),
                    width  = rectJson.GetAsInt("width"),
                    height = rectJson.GetAsInt("height");
                
                clientPosition = new otRect(x, y, width, height);
            }
            
            otString selectedText = otString.CreateString(jsonObject.GetAsString("selectedText"));
            
            // The verse flag and the parsings are set through the initializer because the
            // constructor does not take them.
            return new otSelectionInfo(locationRange, clientPosition, selectedText) {
                mIsVerseSelection = jsonObject.GetAsBoolean("isVerseSelection"),
                mParsings         = jsonObject.GetArray("parsings")
            };
        }
    }
}

using core.talleVia.util;
using core.deprecated.dortaRia.common;
using core.sybeTor.location;
using core.talleVia.xml.sax2.nodes;
using core.talleVia.types;
using core.melreTor;
using core.deprecated.dortaRia;
using core.talleVia.application;
using core.talleVia.prideDexs;

namespace core.sybeTor.dailyReading
{
	/// <summary>
	/// A "next reading" link placed into the reader page, which raises a notification when pressed.
	/// </summary>
	internal class otDRButton : otObject
	{
		protected IDRButtonDelegate mButtonDelegate;
		protected otVerseLocation mLoc;
		protected otVerseLocation mNextLoc;
		// mLoc1 plus the next assignment = mNextLoc 
		protected int mAssignmentIndex;
		// This is the index into the range array of the current reading plan template. 
		private void convHelper()
		{
		}

		/*! 
		    @method init 
		    @abstract Initializes this button.  
		    @param loc This is the location for this button 
		    @param nextLoc This is the visual caption for the button; it is different from the caption of 
		    the loc, because the loc1 + the next assignment = nextLoc 
		    @param assignmentIndex TThis is the index into the range array of the current Reading Plan Template. 
		 */
		public otDRButton (otVerseLocation loc, otVerseLocation nextLoc, int assignmentIndex) : base()
		{
			mButtonDelegate = null;
			mLoc = otVerseLocation.CreateFromCopy (loc);
			mNextLoc = otVerseLocation.CreateFromCopy (nextLoc);
			mAssignmentIndex = assignmentIndex;
			// Registers for the shared pressed notification; every live button receives it, not
			// only the one pressed.
			otNotificationCenter.Instance ().RegisterObjectForNotification (this, DAILY_READING_BUTTON_PRESSED);
		}

		/*! 
		    @method setListener 
		    @abstract 
		    @param handler 
		    @discussion 
		    @result 
		 */
		public virtual bool SetButtonListener (IDRButtonDelegate listener)
		{
			// Returns true only when the listener actually changes.
			if (mButtonDelegate != listener) {
				mButtonDelegate = listener;
				return (true);
			}
			return (false);
		}

		/*! 
		    @method getLocation 
		    @abstract Return the location for this button. 
		    @discussion 
		    @result 
		 */
		public virtual otVerseLocation GetLocation ()
		{
			return (mLoc); 
		}

		public virtual otVerseLocation GetNextLocation ()
		{
			return (mNextLoc); 
		}

		/*! 
		    @method getAssignmentIndex 
		    @abstract Return the index of the assignment for this button. 
		    @discussion 
		    @result The index contained in this object. 
		 */
		public virtual int GetAssignmentIndex ()
		{
			return (mAssignmentIndex);
		}

		public virtual talleVia.xml.sax2.nodes.otXmlElement GetButtonElement ()
		{
			var buttonElement = new otXmlElement ("a", null);
			buttonElement.SetAttr ("class", "button " + DAILY_READING_BUTTON_CLASS);
			// The page script posts the notification back to the core and then removes all daily
			// reading buttons.
			var onClickJs = otString.StringWithFormat (
				                "BiblePlus.Core.postNotification('%1$@', null); BiblePlus.DailyReading.removeDailyReadingButtons();", 
				                DAILY_READING_BUTTON_PRESSED);
			buttonElement.SetAttr ("onClick", onClickJs.ToPlatformString ());
			// With no next location the caption is the localized done text; otherwise the next
			// location is formatted into the caption.
			var nextString = (mNextLoc == null) ? otString.StringWithWChars (IoC.Get<ILocalization> ().Localize ("dr_done")) : otString.StringWithFormat (
				                 IoC.Get<ILocalization> ().Localize ("dr_next_XSX"), mNextLoc.GetFormattedString ().ToPlatformString ());
			buttonElement.SetAttr ("data-content", nextString.ToPlatformString ());

			// The div wrapper means we can set the position to absolute and be in the top right part of the screen 
			var buttonElementWrapper = new otXmlElement ("div", null);
			buttonElementWrapper.SetAttr ("class", DAILY_READING_DIV_CLASS);
			buttonElementWrapper.AppendChild (buttonElement);
			buttonElement = null;
			return (buttonElementWrapper);
		}

		public override void HandleNotification (otObject sender, string notificationName, otObject notificationData)
		{
			if (notificationName == DAILY_READING_BUTTON_PRESSED) {
				// Copied to a local so a later SetButtonListener cannot change which delegate the
				// task calls.
				var buttonDelegate = mButtonDelegate;
				if (buttonDelegate != null) {
					// Runs the delegate on a worker thread, so it must not assume the notifying
					// thread.
					System.Threading.Tasks.Task.Run (() =>
					{
						buttonDelegate.ButtonPressed();
					});
				}
			}
			base.HandleNotification (sender, notificationName, notificationData);
		}

		internal static string DAILY_READING_BUTTON_PRESSED = "DAILY_READING_BUTTON_PRESSED";
		internal static string DAILY_READING_BUTTON_CLASS = "dailyReadingButton";
		internal static string DAILY_READING_DIV_CLASS = "dailyReadingDiv";

	}
}

/*
 * Holds the result of an anonymous sign-in check as an action code and a visibility flag, set
 * either directly or from response text and read back through GetAction and IsVisible.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.talleVia.settings {
	class otAnonymousSignInActionResponse : otObject {
		protected bool mVisible;
		protected int mAction;

		internal const int ACTION_UNDEFINED = -1;
		internal const int ACTION_NONE = 0;
		internal const int ACTION_CREDENTIAL_ANONYMOUS_ACCOUNT = 1;
		internal const int ACTION_MERGE_ANONYMOUS_ACCOUNT = 2;
		internal const int ACTION_INVALID_LOGIN = 3;

		/// <summary>
		/// Starts hidden with ACTION_NONE, so a response that never sets either value reads as no
		/// action.
		/// </summary>
		public otAnonymousSignInActionResponse() {
			this.mVisible = false;
			this.mAction = ACTION_NONE;
		}

		public virtual void SetAction(int action) {
			this.mAction = action;
		}

		public virtual void SetVisible(bool visible) {
			this.mVisible = visible;
		}

		/// <summary>
		/// Maps text onto the ACTION constants; text matching none of the four names leaves the
		/// current action unchanged.
		/// </summary>
		public virtual void SetAction(IString action) {
			if(action.Equals("credential_anonymous_account", true)) {
				SetAction(ACTION_CREDENTIAL_ANONYMOUS_ACCOUNT);
			} else if(action.Equals("merge_anonymous_account", true)) {
				SetAction(ACTION_MERGE_ANONYMOUS_ACCOUNT);
			} else if(action.Equals("invalid_login", true)) {
				SetAction(ACTION_INVALID_LOGIN);
			} else if(action.Equals("none", true)) {
				SetAction(ACTION_NONE);
			}
		}

		/// <summary>
		/// Only "visible" and "hidden" change the flag; any other text keeps the previous value.
		/// </summary>
		public virtual void SetVisible(IString visible) {
			if(visible.Equals("visible", true)) {
				SetVisible(true);
			} else if(visible.Equals("hidden", true)) {
				SetVisible(false);
			}
		}

		public virtual int GetAction() {
			return mAction;
		}

		public virtual bool IsVisible() {
			return mVisible;
		}

	}
}

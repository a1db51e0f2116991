/*
 * Defines the callback base that an evdaTix builder reports to through SetBuilder's reference.
 * Subclasses must supply the message and error-message handlers, while progress and search-index
 * hooks default to doing nothing. Error reports feed a flag that HasErrors reads back.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.evdaTix.builder;
using core.talleVia.exception;

namespace core.evdaTix.builder {
	abstract internal class evdaTixDelegate : otObject {
		protected bool _hasErrors;
		protected evdaTix mBuilder;

		public evdaTixDelegate () {
			_hasErrors = false;
		}

		public virtual void SetBuilder (evdaTix builder) {
			mBuilder = builder;
		}

		/// <summary>
		/// Only records that an error happened and drops the exception, so an override that needs
		/// its details must keep them itself.
		/// </summary>
		public virtual void EPubBuilderException (otException e) {
			SetHasErrors (true);
		}

		public virtual void DidAddWordToSearchIndex (otMutableString word) {}

		public virtual void EPubBuilderProgressUpdate (float progress) {}

		public abstract void EPubBuilderMessage (otString message);

		public abstract void EPubBuilderErrorMessage (otString message);

		public virtual bool HasErrors () {
			return _hasErrors;
		}

		public virtual void SetHasErrors (bool errors) {
			_hasErrors = errors;
		}
	}
}

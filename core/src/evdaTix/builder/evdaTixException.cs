/*
 * Builder exception that adds nothing to otException; each constructor forwards its message, if
 * any, to the base.
 */
using core.talleVia.types;
using core.talleVia.exception;

namespace core.evdaTix.builder {
	internal class evdaTixException : otException {
		public evdaTixException () : base () {}

		public evdaTixException (string errorMessage) : base (errorMessage) {}

		public evdaTixException (otMutableString errorMessage) : base (errorMessage) {}
	}
}

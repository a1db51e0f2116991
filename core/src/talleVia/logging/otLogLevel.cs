using core.talleVia.prideDexs;

namespace core.talleVia.logging
{
    /**
 * Static message verbosity levels.
 * <P>
 * Messages of a category set to the lowest end of this spectrum will always receive a higher probability of logging.
 * Categories of higher verbosity will still be logged, but are more likely to be stripped out at higher
 * verbosities.
 * <P>
 * This convention should encourage developers to set logCategories that gradually increase in verbosity with
 * feature development. This should provide greater control of log messages in a system level solution.
 * <P>
 * For example, at the lowest verbosity setting, the system can report back error logs. At a higher verbosity,
 * debug logs show what took place in the run of the program.
 * <P>
 * NOTE: This is similar to adhering to an interface, but those cannot store static variables.
 */

    internal class otLogLevel : otObject
    {
        /// <summary>
        /// Higher numbers are more severe: DEBUGGING 1 up to FATAL 5.
        /// </summary>
        internal const int DEBUGGING = 1;

        internal const int INFO = 2;

        internal const int WARNING = 3;

        internal const int ERROR = 4;

        internal const int FATAL = 5;
        private void convHelper()
        {
        }
    }
}

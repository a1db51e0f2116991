/*
 * Routes EPub builder callbacks to the injected logger. Exceptions are logged and then passed on
 * to the base handler; messages are logged as info and error messages as errors.
 */
using System;
using core.talleVia.exception;
using core.talleVia.logging;
using core.talleVia.types;
using JetBrains.Annotations;

namespace core.evdaTix.builder
{
    class BuilderDelegate : evdaTixDelegate
    {
        private readonly ILogger _logger;

        public BuilderDelegate([NotNull] ILogger logger)
        {
            if (logger == null) throw new ArgumentNullException("logger");

            _logger = logger;
        }

        public override void EPubBuilderException(otException e)
        {
            _logger.LogException(e);

            base.EPubBuilderException(e);
        }

        public override void EPubBuilderMessage(otString message)
        {
            // The otString is converted explicitly, and TrimEnd drops trailing whitespace such as
            // line breaks before logging.
            var ostring = (string)message;
            
            _logger.LogInfo(ostring.TrimEnd());
        }

        public override void EPubBuilderErrorMessage(otString message)
        {
            var ostring = (string) message;

            _logger.LogError(ostring.TrimEnd());
        }
    }
}

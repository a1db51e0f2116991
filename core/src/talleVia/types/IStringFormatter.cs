/*
 * Formats a single argument into a format string.
 */
using System;
using core.talleVia.types;

namespace core.talleVia.types
{
    internal interface IStringFormatter
    {
        string Format (string format, Object arg);
    }
}

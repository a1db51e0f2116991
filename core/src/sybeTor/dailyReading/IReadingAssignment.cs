/*
 * Minimal contract for a reading assignment: it reports only whether it is complete.
 */
using System;

namespace core.sybeTor.dailyReading
{
    public interface IReadingAssignment
    {
        Boolean IsComplete();
    }
}

/*
 * Telemetry sink covering the start and end of sessions, named events, exceptions and numeric
 * metrics. Properties on events and metrics are optional and default to null.
 */
using System;
using System.Collections.Generic;

namespace core.talleVia.application
{
    public interface ITelemetry
    {
        void StartSession ();

        void EndSession ();

        void TrackEvent (string name, IDictionary<string, string> properties = null);

        void TrackException (Exception exception);

        void TrackMetric (string name, double value, IDictionary<string, string> properties = null);
    }
}

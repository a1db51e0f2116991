// Stand-in for Microsoft.HockeyApp.HockeyClient, a remote telemetry service. Tracked items are kept
// in memory and written to the trace on Flush; nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.HockeyApp
{
    public class HockeyClient
    {
        public static HockeyClient Current { get; } = new HockeyClient();

        private readonly List<string> _pending = new List<string>();

        public void TrackEvent(string eventName, IDictionary<string, string> properties = null)
        {
            Add($"event {eventName}{Format(properties)}");
        }

        public void TrackException(Exception ex)
        {
            Add($"exception {ex}");
        }

        public void TrackMetric(string name, double value, IDictionary<string, string> properties = null)
        {
            Add($"metric {name}={value}{Format(properties)}");
        }

        public void Flush()
        {
            lock (_pending)
            {
                foreach (var item in _pending)
                    Trace.WriteLine(item, "Telemetry");
                _pending.Clear();
            }
        }

        private void Add(string item)
        {
            lock (_pending)
                _pending.Add(item);
        }

        private static string Format(IDictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0)
                return string.Empty;
            var parts = new List<string>();
            foreach (var kv in properties)
                parts.Add(kv.Key + "=" + kv.Value);
            return " (" + string.Join(", ", parts) + ")";
        }
    }
}

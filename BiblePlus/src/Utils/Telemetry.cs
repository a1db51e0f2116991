/*
 * Forwards events, exceptions and metrics to the HockeyApp client and records when a session
 * starts. EndSession overwrites that start time and flushes whatever the client has queued.
 */
using core.talleVia.application;
using Microsoft.HockeyApp;
using System;
using System.Collections.Generic;

namespace BiblePlus.Utils
{
	internal class Telemetry : ITelemetry
	{
		private DateTime _sessionStartTime;

		public void StartSession() { _sessionStartTime = DateTime.UtcNow; }

		public void EndSession()
		{
			_sessionStartTime = DateTime.UtcNow;

			HockeyClient.Current.Flush();
		}

		public void TrackEvent(string name, IDictionary<string, string> properties = null) { HockeyClient.Current.TrackEvent(name, properties); }

		public void TrackException(Exception exception) { HockeyClient.Current.TrackException(exception); }

		public void TrackMetric(string name, double value, IDictionary<string, string> properties = null) { HockeyClient.Current.TrackMetric(name, value, properties); }
	}
}

// Stand-in for the analytics service: it records each event (name and properties) in memory for tests to read.
using System.Collections.Generic;

namespace Analytics {
	public class AnalyticsEvent {
		public string Name { get; private set; }
		public Dictionary<string, object> Properties { get; private set; }

		public AnalyticsEvent(string aName, Dictionary<string, object> aProperties) {
			Name = aName;
			Properties = aProperties;
		}
	}

	public static class AnalyticsService {
		private static readonly List<AnalyticsEvent> s_Events = new List<AnalyticsEvent>();

		/// <summary>A copy of the events recorded so far, oldest first.</summary>
		public static List<AnalyticsEvent> Events {
			get { return new List<AnalyticsEvent>(s_Events); }
		}

		public static void LogEvent(string aName, IDictionary<string, object> aProperties) {
			Dictionary<string, object> properties = aProperties != null ? new Dictionary<string, object>(aProperties) : new Dictionary<string, object>();
			s_Events.Add(new AnalyticsEvent(aName, properties));
		}

		public static void Clear() {
			s_Events.Clear();
		}
	}
}

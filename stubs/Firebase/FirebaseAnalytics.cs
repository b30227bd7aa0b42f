// Stand-in for Firebase Analytics (Firebase.Analytics), offline: every event and user property is kept in memory; an
// event is written to standard error (the game may switch the engine's log off), a user property to the engine's log;
// nothing is sent.
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Analytics {
    public static class FirebaseAnalytics {
        public const string ParameterLevel = "level";

        static readonly List<string> events = new List<string>();
        static readonly Dictionary<string, string> userProperties = new Dictionary<string, string>();

        public static void LogEvent(string name, params Parameter[] parameters) {
            var line = name + (parameters.Length == 0 ? "" : " {" + string.Join(", ", parameters.Select(p => p.ToString())) + "}");
            events.Add(line);
            System.Console.Error.WriteLine("Analytics event: " + line);
        }

        public static void SetUserProperty(string name, string property) {
            userProperties[name] = property;
            UnityEngine.Debug.Log("Analytics user property: " + name + " = " + property);
        }
    }

    /// <summary>One named value of an event.</summary>
    public class Parameter {
        readonly string name;
        readonly object value;

        public Parameter(string parameterName, string parameterValue) {
            name = parameterName;
            value = parameterValue;
        }

        public Parameter(string parameterName, long parameterValue) {
            name = parameterName;
            value = parameterValue;
        }

        public override string ToString() {
            return name + "=" + value;
        }
    }
}

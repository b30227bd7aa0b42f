using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    /// <summary>
    /// The game's clock in whole seconds since 1970 (UTC). It is the device time read once, at the
    /// first use, plus the engine's Time.realtimeSinceStartup since then, so it moves with the
    /// frames the engine runs (and with pauses of the app) rather than with the device clock.
    /// </summary>
    public static class Clocks
    {
        /// <summary>
        /// Seconds in a day.
        /// </summary>
        public const long day = 24 * 60 * 60;

        private static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static bool started;
        private static double startUnixTime;
        private static float startRealtime;
        private static float lastRealtime;

        private static long totalTimeBase;
        private static float totalTimeSetAt;

        /// <summary>
        /// Unix time now, in seconds.
        /// </summary>
        public static long UnixTime
        {
            get
            {
                float realtime = Time.realtimeSinceStartup;
                if (!started)
                {
                    started = true;
                    // Whole seconds, on the engine's whole seconds, so that timers fall on the same
                    // frames from run to run.
                    startUnixTime = Math.Floor((DateTime.UtcNow - Epoch1970).TotalSeconds);
                    startRealtime = Mathf.Floor(realtime);
                }
                else if (realtime < lastRealtime)
                {
                    // The engine was restarted (its realtime began again at zero): the clock goes on
                    // from where it was, in whole seconds as at the start.
                    startUnixTime += Math.Ceiling(lastRealtime - startRealtime);
                    startRealtime = Mathf.Floor(realtime);
                }
                lastRealtime = realtime;
                return (long) (startUnixTime + (realtime - startRealtime));
            }
        }

        /// <summary>
        /// The time game timers are set against (end times of jobs, unlocks, offers). There is no
        /// server time here, so it is UnixTime.
        /// </summary>
        public static long time
        {
            get { return UnixTime; }
        }

        /// <summary>
        /// Seconds played over all sessions: the saved total (set on load) plus the time run since.
        /// </summary>
        public static long totalTimeInGame
        {
            get { return totalTimeBase + (long) (Time.realtimeSinceStartup - totalTimeSetAt); }
            set
            {
                totalTimeBase = value;
                totalTimeSetAt = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// A duration for display: "1d 02:03:04", "02:03:04" or "03:04". Negative durations show as
        /// zero.
        /// </summary>
        public static string SecToTime(long _seconds)
        {
            if (_seconds < 0)
                _seconds = 0;
            long days = _seconds / day;
            long hours = _seconds / 3600 % 24;
            long minutes = _seconds / 60 % 60;
            long seconds = _seconds % 60;
            if (days > 0)
                return string.Format("{0}d {1:00}:{2:00}:{3:00}", days, hours, minutes, seconds);
            if (hours > 0)
                return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
            return string.Format("{0:00}:{1:00}", minutes, seconds);
        }

        /// <summary>
        /// Rounded up, so a job with a fraction of a second left still shows one second.
        /// </summary>
        public static string SecToTime(float _seconds)
        {
            return SecToTime((long) Math.Ceiling(_seconds));
        }

        /// <summary>
        /// Of the given hours of the day (0-23), the next one still to come today on the device
        /// clock; when all have passed, the earliest (which comes tomorrow). -1 for an empty list.
        /// </summary>
        public static int GetClosestHour(IList<int> _hours)
        {
            int now = DateTime.Now.Hour;
            int next = -1, earliest = -1;
            foreach (int hour in _hours)
            {
                if (hour > now && (next < 0 || hour < next))
                    next = hour;
                if (earliest < 0 || hour < earliest)
                    earliest = hour;
            }
            return next >= 0 ? next : earliest;
        }
    }
}

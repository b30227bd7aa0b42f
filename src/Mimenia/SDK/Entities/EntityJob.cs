using System;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// A queued production. The queue chains end times, so a job behind others ends after them;
    /// its length is counted from the moment it was queued.
    /// </summary>
    public class EntityJob : EntityProduction {
        public long startTime;
        public long endingTime;

        public EntityJob(int _id, int _count, long _endingTime) {
            ID = _id;
            Count = _count;
            startTime = Clocks.time;
            endingTime = _endingTime;
        }

        public EntityJob(JsonObject _data) {
            ID = JSONHelper.Get(_data, "i", -1);
            Count = JSONHelper.Get(_data, "c", 0);
            endingTime = JSONHelper.Get(_data, "e", 0L);
            startTime = JSONHelper.Get(_data, "s", endingTime);
        }

        public override int Timer {
            get { return (int)Math.Max(0L, endingTime - Clocks.time); }
        }

        public override int Length {
            get { return (int)Math.Max(0L, endingTime - startTime); }
        }

        public bool CheckJobDone() {
            return Clocks.time >= endingTime;
        }

        public override JsonObject Serialize() {
            var data = new JsonObject {
                {"i", ID},
                {"e", endingTime},
                {"s", startTime},
            };
            if (Count != 0) {
                data["c"] = Count;
            }
            return data;
        }
    }
}

/*
 * Builds the player's event list from server records, attaching names and descriptions from a
 * separately loaded description table. Setup loads that table once (while it is empty),
 * deserializes and sorts the events by id, then converts each event's end time to a local timer
 * value and counts new and completed events. Those counts are dispatched under the NewEvents and
 * CompletedEvents tags. GetEvents re-sorts the shared list for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrario.net;
using velleza.binding;
using velleza;

namespace calrario.model
{
    public class EventModel : JsonModel
    {
        public enum EventOrder
        {
            Complete = 0,
            InComplete = 1,
            Claimed = 2
        };

        public static int NewEvents;
        public static int CompletedEvents;

        public const string TagCompletedEvents = "CompletedEvents";
        public const string TagNewEvents = "NewEvents";

        public int Id;
        public string Description;
        public long Money;
        public long EndTime;
        public int Status;
        public int Progress;
        public int Total;
        public string Name;
        public int Order;
        public string Completion;

        /// <summary>
        /// Shared static list; Setup and ClearEvents replace it, and GetEvents replaces it with a
        /// sorted copy.
        /// </summary>
        private static List<EventModel> Events = new List<EventModel>();

        public static void ClearEvents()
        {
            Events = new List<EventModel>();
        }

        public static List<EventModel> GetEvents()
        {
            // Completed events (Order 0) come first, then not-started, then claimed; within a
            // group higher Progress first, then the earliest EndTime.
            Events = Events.OrderBy(x => x.Order)
                .ThenByDescending(x => x.Progress)
                .ThenBy(x => x.EndTime).ToList();

            return Events;
        }

        public static EventModel Get(int id)
        {
            for (int i = 0; i < Events.Count; i++)
            {
                if (Events[i].Id == id)
                {
                    return Events[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; the counts are reset before the awaited
        /// description fetch and dispatched only after every event has been initialized.
        /// </summary>
        public static async void Setup(List<object> events, long serverTime)
        {
            NewEvents = CompletedEvents = 0;
            if (EventDescModel.EventDescs.Count == 0)
            {
                var res = await Api.GetEventDescriptions<List<EventDescModel>>();
                res = res.OrderBy(c => c.Id).ToList();
                EventDescModel.EventDescs = res;
            }

            // Init must run after this, and only once per event, because it overwrites EndTime
            // with a local timer value.
            Events = JsonModel.Deserialize<List<EventModel>>(events);
            Events = Events.OrderBy(c => c.Id).ToList();

            for (int i = 0; i < Events.Count; i++)
            {
                Events[i].Init(serverTime, i);
            }

            Binding.DispatchByTag(TagCompletedEvents, CompletedEvents);
            Binding.DispatchByTag(TagNewEvents, NewEvents);
        }

        public void Init(long serverTime, int index)
        {
            // Server EndTime and serverTime share one unit, and the difference plus one is turned
            // into 60000-unit steps: EndTime 100 with serverTime 90 gives 11 × 60000 added to the
            // current timer, so RemainingMins starts at 11.
            EndTime = (EndTime + 1 - serverTime) * 60L * 1000L + Platform.GetActualTimer();
            // Status 0 counts as new and status 1 as completed; any other status is ordered last,
            // matching the EventOrder values.
            if(Status == 0)
            {
                Order = 1;
                NewEvents++;
            }
            else if(Status == 1)
            {
                Order = 0;
                CompletedEvents++;
            }
            else
            {
                Order = 2;
            }
            Completion = Progress.ToString() + "/" + Total.ToString();
            // When no description matches the id, Name and Description keep their current values.
            var desc = EventDescModel.EventDescs.Find(d => d.Id == Id);
            if (desc == null)
            {
                return;
            }
            Name = desc.Name;
            Description = desc.Desc;
        }

        public override void Deserialize(object json)
        {
            if (json == null)
                return;
            base.Deserialize(json);
            Id = json.ToInt("i");
            Money = json.ToLong("m");
            EndTime = json.ToLong("t");
            Status = json.ToInt("s");
            Progress = json.ToInt("p");
            Total = json.ToInt("c");
        }

        public int RemainingMins
        {
            get
            {
                // Whole minutes left, rounded down and never negative.
                return Math.Max(0, (int)((this.EndTime - Platform.GetActualTimer()) / (60 * 1000)));
            }
        }
    }

    public class EventDescModel : JsonModel
    {
        public string Name;
        public int Id;
        public string Desc;
        public static List<EventDescModel> EventDescs { get; set; } = new List<EventDescModel>();

        public override void Deserialize(object json)
        {
            if (json == null)
                return;

            base.Deserialize(json);
            Name = json.ToString("name");
            Id = json.ToInt("id");
            Desc = json.ToString("desc");
        }
    }
}

/*
 * Buffers events, sends them in batches grouped by destination URL, and keeps events whose send
 * failed for retry. Callers add events through SendEvent, or Collect them to ride along with the
 * next SendEvent, and a batch is sent when the pending count reaches DispatchSize or the
 * DispatchPeriod timer fires. Each dispatch drains the pending and failed queues into local copies
 * under their locks, so new events keep queuing while the send runs. When a storage stream is
 * supplied, both queues are restored from it at construction and written back by
 * NotifyAppIsClosing. Configure must be called before dispatching, because URLs come from its
 * config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Timer = EventStreaming.Utils.Timer;

namespace EventStreaming
{
    public class EventDispatcher : IDisposable
    {
        /// <summary>
        /// Pending events not yet dispatched; this object is also the lock for them.
        /// </summary>
        private Queue<EventModel> _events = new Queue<EventModel>();
        /// <summary>
        /// Events whose send failed; they are sent ahead of pending events on the next dispatch.
        /// </summary>
        private Queue<EventModel> _eventsFailedToSend = new Queue<EventModel>();
        private Timer _timer;
        private TimeSpan _dispatchPeriod;
        private int _dispatchSize;
        private Stream _queuesStorage;
        /// <summary>
        /// Events held by Collect until the next SendEvent turns them into models.
        /// </summary>
        private readonly Queue<ESEventBase> _eventsCollection = new Queue<ESEventBase>();
        internal readonly EventModelFormatter ModelFormatter;
        internal readonly IEventSender EventSender;
        private EventsConfig _eventsConfig;

        public EventDispatcher(IEventSender eventSender, EventModelFormatter modelFormatter, Stream queuesStorage)
        {
            this.EventSender = eventSender;
            this.ModelFormatter = modelFormatter;
            this._queuesStorage = queuesStorage;
            
            if (_queuesStorage != null)
            {
                if(!_queuesStorage.CanRead)
                    throw new Exception("Stream is not readable");
                if(!_queuesStorage.CanWrite)
                    throw new Exception("Stream is not writeable");
                LoadQueuesFromJson();
            }

        }

        /// <summary>
        /// The stream holds a JSON array with the failed queue at index 0 and the pending queue at
        /// index 1, the same order NotifyAppIsClosing writes. After reading, the stream is
        /// truncated so stale data is not read again, and a missing or null entry leaves that queue
        /// empty.
        /// </summary>
        private void LoadQueuesFromJson()
        {
            string json = null;
            if (_queuesStorage != null)
            {
                StreamReader reader = new StreamReader(_queuesStorage);
                json = reader.ReadToEnd();
                _queuesStorage.SetLength(0);
            }
            if (json != null)
            {
                Queue<EventModel>[] queues = JsonConvert.DeserializeObject(json, typeof(Queue<EventModel>[])) as Queue<EventModel>[];
                if (queues != null)
                {
                    if (queues.Length > 0 && queues[0] != null)
                    {
                        _eventsFailedToSend = queues[0];
                    }
                    if (queues.Length > 1 && queues[1] != null)
                    {
                        _events = queues[1];
                    }
                }
            }
        }

        public void Configure(EventsConfig eventsConfig)
        {
            _eventsConfig = eventsConfig;
        }

        internal TimeSpan DispatchPeriod
        {
            get { return _dispatchPeriod; }
            // Any change stops the old timer, and a positive period dispatches at once and then
            // starts a timer with that period as both first delay and interval; zero or negative
            // leaves no timer, so dispatch then depends on DispatchSize.
            set
            {
                if (_dispatchPeriod != value)
                {
                    _dispatchPeriod = value;
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                    if (_dispatchPeriod > TimeSpan.Zero)
                    {
                        Dispatch();
                        _timer = new Timer(OnTimerTick, null, _dispatchPeriod, _dispatchPeriod);
                    }
                }
            }
        }

        internal int DispatchSize
        {
            get { return _dispatchSize; }
            // A new threshold is checked at once against the queue, e.g. lowering it to 10 with 12
            // pending triggers a dispatch; 0 turns size-based dispatch off.
            set
            {
                if (_dispatchSize != value)
                {
                    _dispatchSize = value;
                    int cnt;
                    lock (_events)
                    {
                        cnt = _events.Count;
                    }
                    if (cnt >= _dispatchSize && _dispatchSize > 0)
                    {
                        Dispatch();
                    }
                }
            }
        }

        /// <summary>
        /// Collected events are drained first and each is looked up in cfg and passed to cond,
        /// which may receive null for a type with no config; rejected ones and null models are
        /// dropped. The event e itself is appended after them without going through cond.
        /// </summary>
        internal void SendEvent(ESEventBase e, EventInfo eventInfo, EventsConfig cfg, Func<EventInfo, bool> cond)
        {
            Queue<ESEventBase> collected;
            lock (_eventsCollection)
            {
                collected = new Queue<ESEventBase>(_eventsCollection);
                _eventsCollection.Clear();
            }
            List<EventModel> models = collected.Select(t =>
            {
                EventInfo eInf = cfg.Get(t);
                
                if(!cond(eInf)) return null;

                return ModelFormatter.GetEventModel(t, eInf, cfg);
            }).Where(m => m != null).ToList();

            EventModel em = ModelFormatter.GetEventModel(e, eventInfo, cfg);
            if (em != null)
            {
                models.Add(em);
            }

            int cnt;
            lock (_events)
            {
                foreach (EventModel eventModel in models)
                {
                    _events.Enqueue(eventModel);
                }
                cnt = _events.Count;
            }
            // The count is read under the lock but compared outside it, so a concurrent dispatch
            // may already have emptied the queue.
            if (cnt >= DispatchSize && DispatchSize > 0)
            {
                Dispatch();
            }
        }

        internal void Collect(ESEventBase e)
        {
            lock (_eventsCollection)
            {
                _eventsCollection.Enqueue(e);
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper: callers such as the timer and setters do not wait for the send
        /// to finish.
        /// </summary>
        private async void Dispatch()
        {
            await DispathcAsync();
        }

        private async Task DispathcAsync()
        {
            // Creating queues to send in one call
            Queue<EventModel> events;
            Queue<EventModel> eventsFailedToSend;
            lock (_events)
            {
                events = new Queue<EventModel>(_events);
                _events.Clear();
            }
            lock (_eventsFailedToSend)
            {
                eventsFailedToSend = new Queue<EventModel>(_eventsFailedToSend);
                _eventsFailedToSend.Clear();
            }
            // And sending them all
            await SendEvents(eventsFailedToSend, events);
            
        }

        /// <summary>
        /// Failed events are concatenated ahead of new ones so retries keep their order. With no
        /// EventSender, nothing is re-queued and the drained snapshots are dropped.
        /// </summary>
        private async Task SendEvents(Queue<EventModel> eventsFailedToSend, Queue<EventModel> events)
        {
            if (EventSender != null)
            {
                Dictionary<string, Queue<EventModel>> urlEvents = new Dictionary<string, Queue<EventModel>>();
                foreach (EventModel ev in Enumerable.Concat(eventsFailedToSend, events))
                {
                    try
                    {
                        // Throws when the event type has no config or there is no "event_type"
                        // key; the catch then keeps that event alone for retry.
                        string url = _eventsConfig.Events[ev.Data["event_type"]].Url;
                        // Events sharing a URL go into one queue so each destination gets a single
                        // SendEvents call.
                        if (urlEvents.ContainsKey(url))
                        {
                            urlEvents[url].Enqueue(ev);
                        }
                        else
                        {
                            Queue<EventModel> q = new Queue<EventModel>();
                            q.Enqueue(ev);
                            urlEvents[url] = q;
                        }
                    }
                    catch
                    {
                        // If Configure was never called, the config lookup throws here too, so
                        // every event is moved to the failed queue.
                        OnSendFailed(new Queue<EventModel>(new[] { ev }));
                    }
                }
                foreach (var urlEvent in urlEvents)
                {
                    try
                    {
                        await EventSender.SendEvents(urlEvent.Key, urlEvent.Value);
                    }
                    catch
                    {
                        // A failure on one URL re-queues only that URL's batch; the other groups
                        // are still sent.
                        OnSendFailed(urlEvent.Value);
                        
                    }
                }
            }
        }

        /// <summary>
        /// Appends in order under the failed-queue lock; the events are retried on the next
        /// dispatch.
        /// </summary>
        private void OnSendFailed(Queue<EventModel> events)
        {
            lock (_eventsFailedToSend)
            {
                foreach (EventModel evm in events)
                {
                    _eventsFailedToSend.Enqueue(evm);
                }
            }
        }

        private void OnTimerTick(Object state)
        {
            Dispatch();
        }

        public void NotifyAppIsClosing()
        {
            if (_queuesStorage == null) return;
            // Order matches what LoadQueuesFromJson expects: failed first, pending second.
            Queue<EventModel>[] queus = { _eventsFailedToSend, _events };
            string json;
            // Both queues are locked together so the snapshot is consistent; dispatch takes these
            // locks one at a time and never nests them, so the nesting order here cannot deadlock
            // with it.
            lock (_events)
            {
                lock(_eventsFailedToSend)
                    json = JsonConvert.SerializeObject(queus);
            }
            // The writer is flushed but not disposed, leaving the stream open until Dispose closes
            // it.
            StreamWriter writer = new StreamWriter(_queuesStorage);
            writer.WriteLine(json);
            writer.Flush();
        }

        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
            }
            if (_queuesStorage != null)
            {
                _queuesStorage.Dispose();
            }
        }
    }

    /// <summary>
    /// Per-type event settings from config; Percent can be overwritten by EventsConfig.Get from an
    /// event's override.
    /// </summary>
    public class EventInfo
    {
        public readonly string EventType;
        public readonly string Group;
        public readonly string SubGroup;
        public IDictionary<string, string> Fields = new Dictionary<string, string>();
        public int Percent;
        public string Url;
        public Range UserIdRange;

        public EventInfo(string eventType, string group, string subGroup)
        {
            this.EventType = eventType;
            this.Group = group;
            this.SubGroup = subGroup;
        }

        /// <summary>
        /// Identity is the event type alone, e.g. two entries with type "click" and different
        /// groups are equal and hash alike.
        /// </summary>
        protected bool Equals(EventInfo other)
        {
            return string.Equals(EventType, other.EventType);
        }

        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((EventInfo) obj);
        }

        public override int GetHashCode()
        {
            return EventType != null ? EventType.GetHashCode() : 0;
        }

        public class Range
        {
            public int min;
            public int max;
        }
    }
}

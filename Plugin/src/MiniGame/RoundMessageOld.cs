/*
 * A round message that keeps most of its values in a string-keyed property bag, so callers can
 * also read and write arbitrary keys through GetPropertyValue and SetValue. The typed properties
 * are views over fixed keys, while AllValues, SetPicksManually, Result, Name, DynamicActions,
 * IsRemoveFromDelayRounds and Force are plain auto-properties outside the bag.
 */
using System;
using System.Collections.Generic;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions;


namespace Plugin.MiniGame
{
    [Obsolete("Old Engine Do not use. Only for BunnyBarn support.")]
    public class RoundMessageOld : IRoundMessage
    {
        /// <summary>
        /// One shared instance, so anything set on it is seen by every later user, such as
        /// RoundOld.PlayFinishAnimation.
        /// </summary>
        private static readonly RoundMessageOld EmptyMessage = new RoundMessageOld();

        private readonly Dictionary<string, Object> _properties = new Dictionary<string, object>();

        /// <summary>
        /// Defaults go through the bag so the value-type getters never unbox null; SelectionArgs
        /// and States stay unset and read as null.
        /// </summary>
        public RoundMessageOld()
        {
            DynamicActions = new Dictionary<string, AbstractAction>();
            TotalWin = 0;
            SelectedValue = 0;
            OtherValues = new List<object>();
            // MiniGameOld starts an unstarted round after a replay only when Picks is above zero,
            // so this default allows it.
            Picks = 1;
            IsShare = true;
            IsRestore = false;
            Result = MessageResult.Win;
        }

        public static RoundMessageOld Empty
        {
            get { return EmptyMessage; }
        }

        public long TotalWin
        {
            // The getter unboxes, so a value stored under this key through SetValue must be a
            // boxed long, not an int; the same holds for the other value-type properties and their
            // own types.
            get { return (long)GetPropertyValue("TotalWin"); }
            set { SetValue("TotalWin", value); }
        }

        public long SelectedValue
        {
            get { return (long)GetPropertyValue("SelectedValue"); }
            set { SetValue("SelectedValue", value); }
        }

        public IEnumerable<Object> OtherValues
        {
            get { return (IEnumerable<object>)GetPropertyValue("OtherValues"); }
            set { SetValue("OtherValues", value); }
        }

        public IEnumerable<Object> AllValues
        {
            get;
            set;
        }

        public int Picks
        {
            get { return (int) GetPropertyValue("Picks"); }
            set { SetValue("Picks", value); }
        }

        public bool SetPicksManually
        {
            get;
            set;
        }

        public bool IsShare
        {
            get { return (bool) GetPropertyValue("IsShare"); }
            set { SetValue("IsShare", value); }
        }

        public bool IsRestore
        {
            get { return (bool)GetPropertyValue("IsRestore"); }
            set { SetValue("IsRestore", value); }
        }

        public MessageResult Result
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public SelectionEventArgs SelectionArgs
        {
            get { return (SelectionEventArgs) GetPropertyValue("SelectionArgs"); }
            set { SetValue("SelectionArgs", value); }
        }

        public object GetPropertyValue(string key)
        {
            // A missing key yields null instead of throwing.
            return _properties.ContainsKey(key) ? _properties[key] : null;
        }

        public void SetValue(string key, object value)
        {
            // Adds a new key or overwrites an existing one.
            if (_properties.ContainsKey(key))
            {
                _properties[key] = value;
            }
            else
            {
                _properties.Add(key, value);
            }
        }

        public void ApplySelection(int index)
        {
            // The index is stored in the bag under its own key; GetSelection returns it boxed, or
            // null if none was applied.
            SetValue("currentSelectedIndex", index);
        }

        public object GetSelection()
        {
            return GetPropertyValue("currentSelectedIndex");
        }

        public Dictionary<string, AbstractAction> DynamicActions
        {
            get;
            private set;
        }

        public IEnumerable<String> States
        {
            get { return (IEnumerable<string>)GetPropertyValue("States"); }
            set { SetValue("States", value); }
        }

        public bool IsRemoveFromDelayRounds
        {
            get;
            set;
        }

        public bool Force
        {
            get;
            set;
        }
    }
}

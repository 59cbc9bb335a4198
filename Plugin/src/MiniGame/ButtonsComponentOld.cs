/*
 * Wraps a fixed list of scene buttons as one selection component. Touches on any button are
 * reported through OnTouch. Round messages passed to ProceedMessage update a shared SelectionInfo
 * that records which button indexes and ids have been chosen, and that selection is then written
 * back onto the message as named values. Enable switches touchability of all buttons at once, and
 * Dispose detaches the touch handlers and empties the list.
 */
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Enums;
using System.Collections.Generic;
using System;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.Input;
using MinigameEngine.Core;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Messaging;
using MinigameEngine.Infrastructure.Executor.Extensions;
using System.Linq;

namespace Plugin.MiniGame
{
    /// <summary>
    /// Selection component used with the older engine; a button's position in the constructor's
    /// list is its selection index.
    /// </summary>
    [Obsolete("Old Engine Do not use. Only for BunnyBarn support.")]
    class ButtonsComponentOld : EventBaseEntity, IButtonsComponent
    {
        List<AbstractButton> _buttons;
        BehaviourType _behaviour;
        private ComponentConfiguration _configuration;
        private SceneObject _scene;
        /// <summary>
        /// Picks remaining, as last received from a round message; touches are ignored for enabling
        /// purposes only once this is zero or less.
        /// </summary>
        private int _picks;
        private bool _enable;
        public event EventHandler<SelectionEventArgs> OnTouch;
        public SendType SendValue { get; private set; }

        /// <summary>
        /// Selection state shared by ProceedMessage, ApplySelection and OnButtonTouch; it is also
        /// handed out through GetSelectionInfo and stored on messages.
        /// </summary>
        private SelectionInfo info;

        public SelectionInfo GetSelectionInfo()
        {
            return info;
        }

        /// <summary>
        /// Buttons start untouchable until Enable is set to true.
        /// </summary>
        public ButtonsComponentOld(List<AbstractButton> buttons, ComponentConfiguration configuration, SceneObject rootScene)
        {
            _scene = rootScene;
            _buttons = buttons;
            _configuration = configuration;
            _behaviour = _configuration.Behaviour;
            Name = configuration.Name;
            // Ids are resolved against the root scene, so the same scene must be used when ids are
            // compared later.
            OthersId = _buttons.Select(x => x.GetUniqueId(rootScene)).ToList();
            foreach (var item in _buttons)
            {
                item.TouchUp += OnButtonTouch;
            }
            Enable = false;

            // Builds the full index and id lists for SelectionInfo; with three buttons the indexes
            // are 0, 1, 2 and the ids follow the same order.
            var ids = new List<string>();
            var idxs = new List<int>();
            foreach (var b in buttons)
            {
                var id = b.GetUniqueId(_scene);
                ids.Add(id);
                idxs.Add(_buttons.IndexOf(b));
            }
            info = new SelectionInfo(idxs, ids);
        }

        public string Name { get; private set; }

        public SceneObject Source { get { return _scene; } }

        /// <summary>
        /// Setting this always pushes the value to every button, even when it is unchanged.
        /// </summary>
        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                _enable = value;
                EnableButtons(_enable);
            }
        }

        /// <summary>
        /// A null message or one of another type is ignored.
        /// </summary>
        public void ProceedMessage(IRoundMessage message)
        {
            if (message != null)
            {
                _picks = message.Picks;
           
                // On restore, the message's saved selection is replayed into info before any
                // restored SelectionInfo is merged.
                if (message.IsRestore)
                {
                    var selection = message.GetSelection();
                    if (selection != null)
                        ApplySelection((int)selection);
                }
                
                //Handle Button State
                var selectionInfo = (SelectionInfo)message.GetPropertyValue("SelectionInfo");
                if (selectionInfo != null)
                {
                    if (selectionInfo.IsRestored)
                    {
                        //add previous selection
                        info.RestoreSelect(selectionInfo);
                    }

                }
                // A live selection carried by the message is recorded before the selection values
                // are copied out, so they include it.
                var args = message.SelectionArgs;
                if (args != null)
                {
                   info.Select(args.Index, args.Id);
                }
                // These named values are what round configuration can reference by name, for
                // example in element ids such as {currentSelectedId}.
                message.SetValue("allId", info.AllId);
                message.SetValue("allIndex", info.AllIndex);
                message.SetValue("currentSelectedId", info.CurrentSelectedId);
                message.SetValue("currentSelectedIndex", info.CurrentSelectedIndex);
                message.SetValue("allSelectedId", info.AllSelectedId);
                message.SetValue("allSelectedIndex", info.AllSelectedIndex);
                message.SetValue("notSelectedId", info.NotSelectedId);
                message.SetValue("notSelectedIndex", info.NotSelectedIndex);
                message.SetValue("SelectionInfo", info);
            }
        }

        /// <summary>
        /// Messages that are not round messages become null after the cast and are ignored.
        /// </summary>
        public void ProceedMessage(MinigameEngine.Infrastructure.Messaging.IMessageCore message)
        {
            ProceedMessage(message as IRoundMessage);
        }

        public void Start()
        {

        }

        protected List<string> OthersId { get; private set; }
        protected string SelectedId { get; private set; }
        public void Dispose()
        {
            foreach (var item in _buttons)
            {
                item.TouchUp -= OnButtonTouch;
            }
            _buttons.Clear();
        }
        

        /// <summary>
        /// Out-of-range indexes at or above the button count are skipped without error.
        /// </summary>
        private void ApplySelection(int selection)
        {
            if (selection < _buttons.Count)
            {
                string id = _buttons[selection].GetUniqueId(_scene);
                info.Select(selection, id);
            }
        }

        /// <summary>
        /// A touched button is made untouchable right away, so each button reports at most one
        /// touch until re-enabled.
        /// </summary>
        void OnButtonTouch(SceneObject obj, Touch touch, Touch upTouch)
        {
            if (_picks <= 0)
            {
                Enable = false;
            }
            if (obj is AbstractButton)
            {
                var button = obj as AbstractButton;
                
                button.IsTouchable = false;
                var index = _buttons.IndexOf(button);
                var id = button.GetUniqueId(_scene);
                // A button whose index and id are both already selected raises no event.
                if (info.AllSelectedIndex.Contains(index) && info.AllSelectedId.Contains(id))
                {
                    return;
                }
                RaiseEvent(OnTouch, new CustomSelectionEventArgs(index, id));
            }
        }


        private void EnableButtons(bool enable)
        {
            foreach (var item in _buttons)
            {
                item.IsTouchable = enable;
            }
        }
    }

    public class CustomSelectionEventArgs : SelectionEventArgs
    {
        /// <summary>
        /// Passes the index on to the base class together with the optional server value.
        /// </summary>
        public CustomSelectionEventArgs(int index, int serverValue = -1)
            : base (index, serverValue)
        {
        }
        /// <summary>
        /// Uses the index as the server value as well and stores the button id for id-based
        /// selection matching.
        /// </summary>
        [Obsolete("Old Engine Do not use. Only for BunnyBarn support.")]
        public CustomSelectionEventArgs(int index, string id)
            : base(index, index)
        {
            Id = id;
        }
       }
}

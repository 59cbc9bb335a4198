/*
 * Wraps one pick item's scene node. A click on its "pick_bonus" button is raised as Clicked,
 * carrying the item itself. The item's state changes go out as state-machine events to the node
 * and to its "labels" children.
 */
using System;
using System.Collections.Generic;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot97
{
    class HalloweenScatterItem
    {
        private readonly SceneObject _scene;
        private readonly Button _button;
        private readonly List<SceneObject> _labels;
        /// <summary>
        /// Starting with an empty handler lets ButtonOnClicked raise the event without a null check
        /// when nothing is subscribed.
        /// </summary>
        public event Action<HalloweenScatterItem> Clicked = _ => { };

        public HalloweenScatterItem(SceneObject scene)
        {
            _scene = scene;
            _button = scene.FindById<Button>("pick_bonus");
            _labels = scene.FindAllById<SceneObject>("labels");
            _button.Clicked += ButtonOnClicked;
        }

        private void ButtonOnClicked()
        {
            Clicked(this);
        }

        public void ToStart(int line)
        {
            foreach (var label in _labels)
            {
                label.PostStateMachineEvent("default");
            }
            _scene.PostStateMachineEvent(string.Format("start_{0}", line));
        }

        public void ToCycle()
        {
            _scene.PostStateMachineEvent("cycle");
        }

        /// <summary>
        /// Each label switches to the name for the revealed id, and the node turns to "win" or
        /// "dim".
        /// </summary>
        public void ToResult(bool isWin, int id)
        {
            var name = GetName(id);
            foreach (var label in _labels)
            {
                label.PostStateMachineEvent(name);
            }
            _scene.PostStateMachineEvent(isWin ? "win" : "dim");
        }

        public void Hide()
        {
            _scene.PostStateMachineEvent("default");
        }

        /// <summary>
        /// Ids 0, 1 and 2 have names, and any other id falls back to "default", the same event
        /// ToStart posts for a reset.
        /// </summary>
        private static string GetName(int id)
        {
            switch (id)
            {
                case 0:
                    return "haunted_helper";
                case 1:
                    return "sticky_pumpkin";
                case 2:
                    return "magic_orb";
                default:
                    return "default";
            }
        }
    }
}

/*
 * Keeps the slot scene's line labels in step with LinesChanged messages. OnGameSceneLoaded gathers
 * the labels on each scene load, and Handle then sets their visibility, so a message that arrives
 * before any load has no labels to change.
 */
using System.Collections.Generic;
using Evtero.Scene;
using Plugin.Common.NameConventions;
using Slots.Common;
using static Plugin.Common.Slot.Events.BetEvents;

namespace Plugin.Common.Slot.Components
{
    /// <summary>
    /// Shows the labels of the active lines ("lines_1", "lines_2" ... in the slot scene) and hides
    /// the others; with hideIfAllLinesActive no label shows while every line is active.
    /// </summary>
    public class LineCountComponent : ListenerSlotComponent, IListener<LinesChanged>
    {
        private readonly bool _hideIfAllLinesActive;
        private readonly List<SceneObject> _labels = new List<SceneObject>();

        public LineCountComponent(bool hideIfAllLinesActive = false)
        {
            _hideIfAllLinesActive = hideIfAllLinesActive;
        }

        public override void OnGameSceneLoaded(SceneObject scene)
        {
            _labels.Clear();
            // The search stops at the first missing number, so with labels 1, 2 and 4 only the
            // first two are kept.
            for (int line = 1; ; line++)
            {
                var label = scene.BFSearch<SceneObject>(NameConvention.Slot.LinesLabel + line);
                if (label == null)
                {
                    break;
                }
                _labels.Add(label);
            }
        }

        public void Handle(LinesChanged message)
        {
            // A count above the label count also counts as all active, e.g. 5 lines with 3 labels.
            var allActive = message.Count >= _labels.Count;
            for (int i = 0; i < _labels.Count; i++)
            {
                // With 5 labels and a count of 3, labels 1 to 3 show and 4 and 5 hide.
                _labels[i].Visible = i < message.Count && !(allActive && _hideIfAllLinesActive);
            }
        }

        public override void Dispose()
        {
            _labels.Clear();
            base.Dispose();
        }
    }
}

/*
 * Builds the touchable scatter game from a scene resource whose pickable items are buttons named
 * item_0, item_1 and so on, and turns the server's scatter response into a round message for the
 * result sequence. A click on any item locks every item and reports its number through
 * RaiseScatterSelected; Start does nothing, so the round begins with that click.
 */
using System;
using System.Collections.Generic;
using MinigameEngine.Core.Messaging;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Scatter
{
    internal class AdvancedTouchableScatterGame : TouchableScatterGame
    {
        /// <summary>
        /// Pairs each item's number, boxed as object, with its button, in the order the ids were
        /// found.
        /// </summary>
        protected readonly List<Tuple<object, AbstractButton>> _buttons = new List<Tuple<object, AbstractButton>>();
        public override void Create(IReadOnlyList<List<int>> viewReels, int scatterId, SceneBuilder sceneBuilder, IContentManager contentManager, string nameScene)
        {
            var sceneResource = contentManager.Load<SceneResource>(nameScene);
            Scene = sceneBuilder.BuildSceneObject<Evtero.Scene.SceneObject>((FastString)"root", sceneResource);

            var index = 0;
            // Scans ids upward from 0 and stops at the first missing one, so a scene with item_0,
            // item_1 and item_3 yields two buttons.
            while (true)
            {
                var btn = Scene.FindById<AbstractButton>((FastString)("item_" + index));
                if (btn == null)
                {
                    break;
                }

                var selectedIndex = 0;
                _buttons.Add(new Tuple<object, AbstractButton>(index, btn));

                #region Proc

                btn.Clicked += () =>
                {
                    // Buttons are added in id order without gaps, so the position found here
                    // equals the item number.
                    for (var j = 0; j < _buttons.Count; j++)
                    {
                        if (_buttons[j].Item2.Equals(btn))
                        {
                            selectedIndex = j;
                            break;
                        }
                    }

                    foreach (var bttn in _buttons)
                    {
                        // Every button is made untouchable so only one pick per game is reported.
                        bttn.Item2.IsTouchable = false;
                    }

                    RaiseScatterSelected(selectedIndex);
                };

                #endregion

                index++;
            }

            // The messager reads its steps from slot/scatterExecutor.xml and runs them against
            // this scene.
            _queueExecuterMessager = new QueueExecuterMessager(contentManager, "slot/scatterExecutor.xml", Scene);
            _queueExecuterMessager.OnMessageEnded += OnOnMessageEnded;
        }

        protected override RoundMessage CreateMessageResult(ScatterResponse scatterResponse, int selection)
        {
            var roundElt = new RoundMessage();
            var scatterInfos = scatterResponse.ScatterInfos;
            var freeSpins = new List<object>();
            var iconIndexes = new List<int>();
            var itemIndexes = new List<int>();

            // Keeps the three lists parallel and skips empty entries. Example: infos [id 2 with 5
            // spins, null, id 7 with 10 spins] give IconIndexes [2, 7], ItemIndexes [0, 2] and
            // AllValues [5, 10].
            for (int i = 0; i < scatterInfos.Count; i++)
            {
                if (scatterInfos[i] != null)
                {
                    iconIndexes.Add(scatterInfos[i].Id);
                    itemIndexes.Add(i);
                    freeSpins.Add(scatterInfos[i].FreeSpinCount);
                }
            }

            // selection is an item number, so the selected icon is read from the full scatter
            // info list rather than the compacted one.
            roundElt.SetValue("SelectedIconIndex", scatterInfos[selection].Id);
            roundElt.SetValue("IconIndexes", iconIndexes);
            roundElt.SetValue("SelectedIndex", selection);
            roundElt.SetValue("ItemIndexes", itemIndexes);
            roundElt.AllValues = freeSpins;

            return roundElt;
        }

        public override void Start()
        {
        }
    }
}

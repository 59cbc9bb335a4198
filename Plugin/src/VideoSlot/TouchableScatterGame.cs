/*
 * Scatter game where the player picks one scatter. After the base scan, each scatter column is
 * linked to the first button in its container, and a click reports that scatter's position in the
 * list. The result message adds the chosen column and the columns not chosen, and runs under the
 * plain SCATTER_RUN name.
 */
using System;
using System.Collections.Generic;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using MinigameEngine.Core.Messaging;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.VideoSlot
{
    public class TouchableScatterGame : AbstractScatterGame
    {
        protected readonly List<Tuple<object, AbstractButton>> _buttons = new List<Tuple<object, AbstractButton>>(); 

        const string CONTAINER_NAME = "scatter_reel_";

        protected override string GetScatterRunName()
        {
            return SCATTER_RUN;
        }

        public override void Create(IReadOnlyList<List<int>> viewReels, int scatterId, SceneBuilder sceneBuilder, IContentManager contentManager, string nameScene)
        {
            base.Create(viewReels, scatterId, sceneBuilder, contentManager, nameScene);
            for (var i = 0; i < _columns.Count; i++)
            {
                // The container id is the prefix plus the column number, so column 2 uses
                // "scatter_reel_2". Each scatter column needs such a container with a button
                // inside it.
                var container = Scene.FindById<SceneObject>(CONTAINER_NAME + _columns[i]);
                var button = container.FindByType<AbstractButton>()[0];
                _buttons.Add(new Tuple<object, AbstractButton>(_columns[i], button));
                button.Clicked += () =>
                {
                    var indexSelection = 0;
                    
                    // Finds the clicked button's position in _buttons, which follows the same
                    // order as _columns.
                    for (var t = 0; t < _buttons.Count; t++)
                    {
                        if (_buttons[t].Item2.Equals(button))
                        {
                            indexSelection = t;
                            break;
                        }
                    }

                    RaiseScatterSelected(indexSelection);
                };
            }
        }

        protected override RoundMessage CreateMessageResult(ScatterResponse scatterResponse, int selection)
        {
            // selection is a position in _buttons. Example: columns {0,2,4} with selection 1 give
            // currentSelectedIndex 2 and notSelectedIndex {0,4}.
            var message = base.CreateMessageResult(scatterResponse, selection);

            message.SetValue("currentSelectedIndex", _buttons[selection].Item1);

            var notSelections = new List<object>();

            for (int i = 0; i < _buttons.Count; i++)
            {
                if (i != selection)
                {
                    notSelections.Add(_buttons[i].Item1);
                }
            }

            message.SetValue("notSelectedIndex", notSelections);

            return message;
        }
    }
}

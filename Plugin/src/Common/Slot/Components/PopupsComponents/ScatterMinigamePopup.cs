/*
 * Runs a pick-a-button minigame popup: the constructor builds the scene and wires every button
 * named item_0, item_1 and onward. Each click records the pressed button, locks input and sends
 * the pick's index through IScatterGameRequestor, then hands the response to the derived class.
 * After Picks answered picks the derived finish sequence runs and TaskCompletionSource completes;
 * a null response completes it at once. StartActionAsync lets derived classes await an action
 * played on the scene's frame pulse.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Evtero;
using Evtero.Content;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;

using Slots.Common;
using Slots.Common.Plugin.Model;

using ReelsEngine.BaseGame.ReelNetAPI;

using Evtero.Scene;

using XLog;
using Evtero.Entities;
using Evtero.Actions;
using System.Runtime.CompilerServices;





namespace Plugin.Common.Slot.Components.PopupsComponents
{
    public abstract class ScatterMinigamePopup : IDisposable
    {
        private const string ROOT_SCENE = "root";
        private const string ITEMS_PATTERN = "item_{0}";

        protected readonly List<Button> Buttons;
        protected readonly List<Button> UnselectedButtons;
        protected int Picks;
        protected int CurrentPick;

        public readonly SceneObject RootSceneObject;
        public TaskCompletionSource<bool> TaskCompletionSource { get; private set; }
        public ScatterResponse MiniGameResult;
        public int SelectedButtonIndex;

        private readonly IScatterGameRequestor _scatterGameRequest;
        private ActionActivator _actionActivator;

        protected Button PressedButton;

        protected ScatterMinigamePopup(IContentManager contentManager, SceneBuilder builder, string scenePath, IScatterGameRequestor scatterGameRequest)
        {
            _scatterGameRequest = scatterGameRequest;
            var sceneResource = contentManager.Load<Evtero.SceneV2.Resource.SceneResource>(scenePath);
            RootSceneObject = builder.BuildSceneObject<SceneObject>(ROOT_SCENE, sceneResource);
            Buttons = new List<Button>();
            UnselectedButtons = new List<Button>();
            // With the default of one pick, the first answered click ends the game.
            Picks = 1;
            TaskCompletionSource = new TaskCompletionSource<bool>();
            Initiliaze();
        }

        private void Initiliaze()
        {
            int currItem = 0;
            Button item;
            do
            {
                // The first lookup is used without a null check, so the scene must contain item_0.
                // The loop stops at the first missing number, so any later items after a gap are
                // never wired.
                item = RootSceneObject.BFSearch<Button>(string.Format(ITEMS_PATTERN, currItem++));
                Buttons.Add(item);
                UnselectedButtons.Add(item);
                // A per-iteration copy is captured because item is reassigned below; capturing
                // item would pick up the next button or null.
                var itemToAssignPressed = item;
                // Subscribed before ButtonClicked so that, with handlers invoked in subscription
                // order, PressedButton is already set when the click is processed.
                item.Clicked += () => PressedButton = itemToAssignPressed;
                item.Clicked += ButtonClicked;
                item = RootSceneObject.BFSearch<Button>(string.Format(ITEMS_PATTERN, currItem));
            } while (item != null);
        }

        protected virtual async void ButtonClicked()
        {
            CurrentPick++;
            UnselectedButtons.Remove(PressedButton);
            // Every button stays untouchable while the request is pending, so a second click
            // cannot start another request.
            PressedButton.IsTouchable = false;

            foreach (var button in UnselectedButtons)
            {
                button.IsTouchable = false;
            }

            var result = await _scatterGameRequest.SendScatterRequestAsync(Buttons.IndexOf(PressedButton));

            if (result != null)
            {
                // A cancelled sequence ends here without re-enabling buttons or completing the
                // task.
                try
                {
                    await ProcessButtonClick(result);

                    if (CurrentPick == Picks)
                    {
                        await FinishMinigame(result);
                    }
                    else
                    {
                        // Remaining buttons are unlocked only after the derived click handling has
                        // finished.
                        foreach (var button in UnselectedButtons)
                        {
                            button.IsTouchable = true;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    //Empty
                }
            }
            else
            {
                Done();
            }
        }

        private void Done() 				
        {
            // TrySetResult makes later calls harmless once the task has completed.
            TaskCompletionSource.TrySetResult(true);
        }

        protected virtual async Task FinishMinigame(ScatterResponse clickResult)
        {
            
            
            // Stored before the finish sequence so callers can read the chosen index and response
            // once the task completes.
            SelectedButtonIndex = Buttons.IndexOf(PressedButton);
            MiniGameResult = clickResult;

            await ProcessFinishSequence(clickResult, SelectedButtonIndex);

            Done();
        }

        protected                       abstract Task       ProcessButtonClick(ScatterResponse result);
        protected                       abstract Task       ProcessFinishSequence(ScatterResponse clickResult, int selectedIndex);
        public                          abstract void       ConfigurePopupComponents(SpinResult response);


        protected Task StartActionAsync(AbstractAction abstractAction)
        {
            var taskSource = new TaskCompletionSource<object>();

            _actionActivator = new ActionActivator(RootSceneObject.FramePulse, abstractAction);

            // Declared before assignment so the handler can unsubscribe itself. Only one activator
            // is tracked, so starting a second action replaces the one that Dispose would stop.
            Action doneAction = null;
            doneAction = () =>
            {
                _actionActivator.Stop();
                _actionActivator = null;
                abstractAction.Done -= doneAction;
                taskSource.TrySetResult(null);
            };

            abstractAction.Done += doneAction;

            _actionActivator.Start();

            return taskSource.Task;
        }

        public void Dispose()
        {
            if (_actionActivator != null) _actionActivator.Stop();
            if (RootSceneObject != null) RootSceneObject.Dispose();
        }
    }
}

/*
 * Drives the pick screen for the scatter bonus. Initialise must run first: it finds the fade, the
 * open and cycle nodes and the items, and subscribes to each item's clicks. ShowStart plays the
 * opening, and WaitForResult returns a task that the next item click completes with that item's
 * index. ShowResult then reveals every item and hides the screen. All sequences run through one
 * ActionLauncher bound to the scene.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Actions;
using Evtero.Scene;
using Slots.Common.Utils;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot97
{
    class HalloweenScatterScene
    {
        private HalloweenScatterItem[] _items;
        private TaskCompletionSource<int> _taskSource;
        private ActionLauncher _actionLauncher;
        private SceneObject _fade;
        private SceneObject _rtOpen;
        private SceneObject _rtCycle;

        public void Initialise(SceneObject scene)
        {
            _actionLauncher = new ActionLauncher(scene);
            _fade = scene.FindById<SceneObject>("fs_minigame_fade");
            _rtOpen = scene.FindById<SceneObject>("rt_minigame_open").FindById<SceneObject>("open");
            _rtCycle = scene.FindById<SceneObject>("rt_minigame_cycle").FindById<SceneObject>("cycle");
            // The order of the items returned by the pattern search fixes each item's index, which
            // is used both for click results and for pairing with the result ids.
            _items = scene.FindById<SceneObject>("fs_minigame").FindAllByPattern("fs_item_{0}")
                .Select(item => new HalloweenScatterItem(item)).ToArray();
            foreach (var item in _items)
            {
                item.Clicked += ItemOnClicked;
            }
        }

        private void ItemOnClicked(HalloweenScatterItem initiator)
        {
            var index = System.Array.IndexOf(_items, initiator);
            // Clicks before WaitForResult, or after the first click has completed its task, are
            // ignored, so only one pick is counted per wait.
            if (_taskSource != null && !_taskSource.Task.IsCompleted)
            {
                _taskSource.SetResult(index);
            }
        }

        public Task ShowStart(List<ReelsEngine.BaseGame.IconIndex> icons)
        {
            var actions = new List<AbstractIntervalAction>
            {
                new FuncAction(() => _fade.PostStateMachineEvent("show")),
                new FuncAction(() =>
                    {
                        for (var i = 0; i < _items.Length; i++)
                        {
                            _items[i].ToStart(icons.Count < _items.Length ? 0 : icons[i].Line);
                        }
                    }),
                _rtOpen.PostStateMachineEventAndWait("show"),
                new FuncAction(() => _rtOpen.PostStateMachineEvent("default")),
                new FuncAction(() => _rtCycle.PostStateMachineEvent("show")),
                new FuncAction(() =>
                    {
                        foreach (var item in _items)
                        {
                            item.ToCycle();
                        }
                    })
            };
            return _actionLauncher.StartActionsAsync(actions);
        }

        public Task<int> WaitForResult()
        {
            // Each call replaces the previous source, so only the most recent wait receives the
            // next click.
            return (_taskSource = new TaskCompletionSource<int>()).Task;
        }

        public Task ShowResult(int winIndex, List<int> winIds)
        {
            var actions = new List<AbstractIntervalAction>
            {
                new FuncAction(() => _rtCycle.PostStateMachineEvent("default")),
                new FuncAction(() =>
                    {
                        for (var i = 0; i < _items.Length; i++)
                        {
                            // winIds must have at least as many entries as there are items,
                            // because they are read by item position.
                            _items[i].ToResult(i == winIndex, winIds[i]);
                        }
                    }),
                new EmptyAction().WithDuration(5625),
                new FuncAction(() => _fade.PostStateMachineEvent("hide")),
                new FuncAction(() =>
                    {
                        foreach (var item in _items)
                        {
                            item.Hide();
                        }
                    })
            };
            return _actionLauncher.StartActionsAsync(actions);
        }
    }
}

/*
 * Runs a pick-a-book scatter minigame popup on the scene loaded from SCENE_PATH. When a book is
 * pressed, ProcessButtonClick reads that book's multiplier from the server response, labels the
 * book, and plays sounds and a particle flight from the book to the total-win object, which then
 * shows the progressive prize. ProcessFinishSequence labels and dims the other books, waits,
 * returns the background sounds to their default state and awaits the optional callback set by
 * WithWinPopup. ConfigurePopupComponents stores the pool size in _winAmount, which is passed to
 * that callback, so it has to run before the finish sequence for a non-zero value to arrive.
 */
namespace Plugin.Common.Slot.Slot.Slot97
{
    using System;
    using System.Threading.Tasks;
    using BrivaRix.Common.Utils;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.SceneV2;
    using Evtero.SceneV2.Widgets;
    using Evtero.States;
    using Plugin.Common.Slot.Components.PopupsComponents;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Slots.Common.Plugin.Model;
    using Slots.Common.Utils;

    public class HalloweenBooksMinigamePopup : ScatterMinigamePopup
    {
        #region Sound & Animations

        /// <summary>
        /// FLY_DURATION goes to WithDuration like the other delays in the click sequence;
        /// SHOW_WIN_POPUP_DELAY goes to GameTimer.Wait.
        /// </summary>
        private const int FLY_DURATION = 700;
        private const int SHOW_WIN_POPUP_DELAY = 3000;
        
        private const string WIN_STATE = "win";
        private const string DIMMED_STATE = "dimmed";
        private const string FLY_STATE = "fly";
        private const string DEFAULT_STATE = "default";

        private const string TOTAL_WIN_OBJECT = "total_win";
        private const string FLY_PARTICAL = "fly_partical";
        private const string TOTAL_WIN_TEXT = "totalwin_text";

        private const string BG_SOUNDS = "bg_sounds";
        private const string BG_SPEAK_SOUND = "shoose_a_book";
        private const string PLAY_STATE = "play";
        private const string BOOK_SOUNDS = "sounds_books";
        private const string DOWN_STATE = "down";
		private const string PARTICLE_SOUND = "partkl_sound";

        #endregion

		private const string SCENE_PATH = @"slot/popups/progressbar/multiplayer/scene.object";
        
        /// <summary>
        /// Optional callback given the multiplier, progressive prize and pool size; when null,
        /// ShowWinPopup returns an already completed task.
        /// </summary>
        private Func<double, double, double, Task> _winPopup;
        private double _winAmount;

        public HalloweenBooksMinigamePopup(IContentManager contentManager, SceneBuilder builder, IScatterGameRequestor scatterGameRequest) : base(contentManager, builder, SCENE_PATH, scatterGameRequest)
        {
            InitIntroScene();
        }

        private void InitIntroScene()
        {
            var introState = RootSceneObject.StateMachine.FindStateById(new FastString("intro"));
            // Declared as null first so the lambda below can refer to itself and unsubscribe.
            Action onEndIntroState = null;

            // One-shot handler: it removes itself before starting the sounds, so a later pass
            // through the intro state does not start them again.
            onEndIntroState = () =>
            {
                introState.EnterAction.Done -= onEndIntroState;
                PlayBgSounds();
            };

            introState.EnterAction.Done += onEndIntroState;
        }

        private void PlayBgSounds()
        {
            RootSceneObject.BFSearch<SceneObject>(new FastString(BG_SOUNDS)).PostStateMachineEvent(PLAY_STATE);
            RootSceneObject.BFSearch<SceneObject>(new FastString(BG_SPEAK_SOUND)).PostStateMachineEvent(PLAY_STATE);
        }

        /// <summary>
        /// The pressed button's position in Buttons picks its entry in result.ScatterInfos, so the
        /// two lists must line up; for example the third button reads ScatterInfos[2] and, with a
        /// multiplier of 5, is labelled "X5".
        /// </summary>
        protected override Task ProcessButtonClick(ScatterResponse result)
        {
            var progressiveMultiplier = result.ScatterInfos[Buttons.IndexOf(PressedButton)].ProgressiveMultiplier;
            
            SetButtonText(PressedButton, $"X{progressiveMultiplier}");

            var particle = RootSceneObject.BFSearch<SceneObject>(new FastString(FLY_PARTICAL));
            var totalWin = RootSceneObject.BFSearch<SceneObject>(new FastString(TOTAL_WIN_OBJECT));
            var bookSounds = RootSceneObject.BFSearch<SceneObject>(new FastString(BOOK_SOUNDS));
            var particleSound = RootSceneObject.BFSearch<SceneObject>(new FastString(PARTICLE_SOUND));

            // In order: press sound, a 50 pause, win sound and button win animation, a wait as
            // long as that animation, a 10-long snap of the particle onto the button, fly
            // animation and sound, then a FLY_DURATION move to the total-win object, which enters
            // its win state, shows the prize and is held for that state's length.
            var waitClickSequence = new SequenceAction(new FuncAction(() => bookSounds.PostStateMachineEvent(DOWN_STATE)),
                                                       new EmptyAction().WithDuration(50f),
                                                       new FuncAction(() => bookSounds.PostStateMachineEvent(WIN_STATE)),
                                                       new FuncAction(() => PressedButton.PostStateMachineEvent(WIN_STATE)),
                                                       new EmptyAction().WithDuration(PressedButton.FindStateDuration(WIN_STATE)),
                                                       new MoveToObject(particle, PressedButton).WithInterpolateFunction(Vector2D.LinearInterpolation).WithDuration(10f),
                                                       new FuncAction(() => particle.PostStateMachineEvent(FLY_STATE)),
                                                       new FuncAction(() => particleSound.PostStateMachineEvent(PLAY_STATE)),
                                                       new EmptyAction().WithDuration(500), // delay until animation is playing
                                                       new MoveToObject(particle, RootSceneObject.BFSearch<SceneObject>(new FastString(TOTAL_WIN_OBJECT))).WithInterpolateFunction(Vector2D.LinearInterpolation).WithDuration(FLY_DURATION),
                                                       new FuncAction(() => totalWin.PostStateMachineEvent(WIN_STATE)),
                                                       new FuncAction(() =>
                                                       {
                                                           // The text is searched inside totalWin when this
                                                           // step runs and replaces the pool size that
                                                           // ConfigurePopupComponents wrote.
                                                           var winTextObject = totalWin.BFSearch<TextSceneObject>(new FastString(TOTAL_WIN_TEXT));
                                                           winTextObject.Text = StringFormater.StringSeparatedByCommaFromNumber(result.ProgressivePrize);
                                                       }),
                                                       new FuncAction(() => particle.PostStateMachineEvent(DEFAULT_STATE)),
                                                       new EmptyAction(totalWin.FindStateDuration(WIN_STATE)));
            
            return StartActionAsync(waitClickSequence);
        }

        /// <summary>
        /// Uses the same response and index mapping as the click; the selected book is skipped
        /// because ProcessButtonClick already labelled it and put it in its win state.
        /// </summary>
        protected override async Task ProcessFinishSequence(ScatterResponse clickResult, int selectedIndex)
        {
            for (int i = 0; i < Buttons.Count; i++)
            {
                if (i != selectedIndex)
                {
                    SetButtonText(Buttons[i], $"X{clickResult.ScatterInfos[i].ProgressiveMultiplier}");
                    Buttons[i].PostStateMachineEvent(DIMMED_STATE);
                }
            }

            // Leaves the revealed multipliers on screen before the background sounds change and
            // the win popup opens.
            await GameTimer.Wait(SHOW_WIN_POPUP_DELAY);

            RootSceneObject.BFSearch<SceneObject>(new FastString(BG_SOUNDS)).PostStateMachineEvent(DEFAULT_STATE);

            // The task returned by the win popup is awaited, so this method completes only after
            // the popup closes.
            await ShowWinPopup(clickResult.ScatterInfos[selectedIndex].ProgressiveMultiplier, clickResult.ProgressivePrize, _winAmount);
        }
        /// <summary>
        /// Returns this so the callback can be attached right after construction; a second call
        /// replaces the first callback.
        /// </summary>
        public HalloweenBooksMinigamePopup WithWinPopup(Func<double, double, double, Task> winPopup)
        {
            _winPopup = winPopup;
            return this;
        }
        private Task ShowWinPopup(double multiplier, double progressivePrize, double winAmount)
        {
            return _winPopup == null ? Task.FromResult(true) : _winPopup(multiplier, progressivePrize, winAmount);
        }

        /// <summary>
        /// The pool size written here is what the total-win text shows until a book is picked.
        /// </summary>
        public override void ConfigurePopupComponents(SpinResult response)
        {
            _winAmount = response.minigamePoolSize;
            RootSceneObject.BFSearch<TextSceneObject>(new FastString(TOTAL_WIN_TEXT)).Text = _winAmount.ToCommaSeparatedString();
        }

        /// <summary>
        /// Writes the same label to every text object found under the button.
        /// </summary>
        private void SetButtonText(Button btn, string text)
        {
            foreach (var textObject in btn.FindByType<TextSceneObject>())
            {
                textObject.Text = text;
            }
        }
	}
}

/*
 * Plays the random-wild feature in every game mode whenever a spin wins. The screen darkens behind
 * the reels, the border and bell animate, and the wilds transform. The fade then lifts and the
 * draw orders are restored. Initialize builds the layering. The bell is lifted by
 * DRAW_ORDER_UPPER, and a work level is set just above the border's old order. The full-screen
 * fade sits at work-1, the animated icons are moved to work during the feature, and the border is
 * moved to work+1. The bell's state machine is also switched between "dis" during free spins and
 * "default" after they end.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Plugin.Common.Slot.Slot.Slot92;
using Evtero.Actions;
using BrivaRix.Common.Utils;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot92.Wilds
{
    internal class BeerFestRandomWildsComponent : BeerFestBaseWildsComponent
    {
        private SceneObject _bell, _iconsAnimHolder;
        private ColoringSceneObject _fade;
        private SceneObject _border;

        private int _iconsNormalDrawOrder;
        private int _workDrawOrder;
        private ActionActivator _activator;

        /// <summary>
        /// Peak alpha, out of 255, of the black fade overlay.
        /// </summary>
        private const byte MAX_FADE = 150;
        /// <summary>
        /// Set from the border's "in" state duration, so the alpha ramp and the border's fade-in
        /// animation take the same time.
        /// </summary>
        private float _fadeDuration;
        private const int DRAW_ORDER_UPPER = 100;

        private const string FADE_IN = "in";
        private const string FADE_OUT = "out";

        protected override int WildIndex => BeerFestConstants.RANDOM_WILD_ICONS.Item2;
        protected override int OrdinaryIconIndex => BeerFestConstants.RANDOM_WILD_ICONS.Item1;
        protected override BeerFestFreeSpinsType FreeSpinsType => BeerFestFreeSpinsType.None;

        protected override bool IsRun(BeerFestFreeSpinsType currentFreeSpinsType)
        {
            // The feature is not tied to a free-spins mode, so the FreeSpinsType value is never
            // compared.
            return true;
        }

        protected override void EndOfFreeSpinsOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            //игнорим (тут нечего делать т.к. иконка это не фриспинов)
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _activator = new ActionActivator(context.Game);
        }

        public override void Initialize()
        {
            base.Initialize();

            _bell = _slotScene.BFSearch<SceneObject>("bell");
            _iconsAnimHolder = _slotScene.BFSearch<SceneObject>("anim_icons_holder");
            _border = _slotScene.BFSearch<SceneObject>("top_slot");

            _bell.DrawOrder += DRAW_ORDER_UPPER;

            _iconsNormalDrawOrder = _iconsAnimHolder.DrawOrder;
            _workDrawOrder = _border.DrawOrder + DRAW_ORDER_UPPER;
            _border.DrawOrder = _workDrawOrder + 1;

            var game = _slotScene.Game;
            var displaySize = game.GraphicsDevice.CoordinateSystem;
            var parent = _bell.SceneParent;
            // The rectangle is offset by the negative of the parent's position, so in the parent's
            // space it starts at the screen origin and covers the whole display. It starts fully
            // transparent.
            _fade = new ColoringSceneObject(game, new Color(0, 0, 0, 0),
                new RectangleF(-parent.Model.Position.X, -parent.Model.Position.Y, displaySize.Width,
                    displaySize.Height));

            parent.AddChild(_fade);
            // Placed one step under the work level, so the fade covers everything below the raised
            // icons while the border stays above both.
            _fade.DrawOrder = _workDrawOrder - 1;
            _fade.SetVisibility(false);

            _additionalSound =
                _sounds.BFSearch<SceneObject>("special_feature").Components.All[0] as BaseSoundSceneObject;

            _fadeDuration = _border.FindStateDuration(FADE_IN);
            _gameStateMachine.EndOfFreeSpins.Exited += EndOfFreeSpinsOnExited;
            _gameStateMachine.FreeSpin.Entered += FreeSpinOnEntered;
        }

        private void FreeSpinOnEntered()
        {
            _bell.PostStateMachineEvent("dis");
        }

        private void EndOfFreeSpinsOnExited()
        {
            _bell.PostStateMachineEvent("default");
        }

        /// <summary>
        /// Only these two handlers are removed here, and base.Unsubscribe is not called.
        /// </summary>
        public override void Unsubscribe()
        {
            if (_gameStateMachine != null)
            {
                _gameStateMachine.EndOfFreeSpins.Exited -= EndOfFreeSpinsOnExited;
                _gameStateMachine.FreeSpin.Entered -= FreeSpinOnEntered;
            }
        }

        /// <summary>
        /// Builds an action that linearly moves the fade's alpha from start to stop over
        /// _fadeDuration. For example, 0 to 150 reaches about 75 halfway through. Each
        /// ActionActivator plays only the one action assigned to it.
        /// </summary>
        private InterpolateAction<float> CreateFadeAction(byte start, byte stop)
        {
            var action = new InterpolateAction<float>().WithParameters(_fadeDuration, start, stop, MathHelper.LinearInterpolation);
            action.ValueChange += (f) =>
            {
                if (_fade != null)
                {
                    _fade.Color.A = (byte)f;
                }
            };
            return action;
        }

        protected override async Task FeatureAnimation(List<Entity> entities, SpinResponse response)
        {
            // Spins with no winnings skip the whole feature, even when wilds were found.
            if (_cancellationTokenSource.Token.IsCancellationRequested || response.WinAmount == 0)
                return;

            // The bell animation is started without being awaited, so it runs alongside the fade
            // and transformation. It is awaited only at the end, before the layering is restored.
            var bellTask = _bell.PostStateMachineEventAsync("anim");
            _fade.SetVisibility(true);
            _iconsAnimHolder.DrawOrder = _workDrawOrder;
            _additionalSound.Play();

            _activator.Action = CreateFadeAction(0, MAX_FADE);
            _activator.Start();

            if (_cancellationTokenSource.Token.IsCancellationRequested)
                return;

            await _border.PostStateMachineEventAsync(FADE_IN);

            // The ordinary icon's sound plays once the border's fade-in has finished, right before
            // the wilds transform.
            _iconSound?.Play();

            if (_cancellationTokenSource.Token.IsCancellationRequested)
                return;
            await TransformationIcon(entities);


            // Stops the fade-in action before a new fade-out action replaces it on the same
            // activator.
            _activator.Stop();

            _activator.Action = CreateFadeAction(MAX_FADE, 0);
            _activator.Start();

            if (_cancellationTokenSource.Token.IsCancellationRequested)
                return;

            await _border.PostStateMachineEventAsync(FADE_OUT);

            if (_cancellationTokenSource.Token.IsCancellationRequested)
                return;
            await bellTask;
            _fade.SetVisibility(false);
            // Puts the icon holder back at the draw order saved in Initialize, below the border
            // again.
            _iconsAnimHolder.DrawOrder = _iconsNormalDrawOrder;
        }
    }
}

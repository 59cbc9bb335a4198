/*
 * Customises the touchable slot's scatter sequence. The win-video text appears before the win
 * video, reel icons are swapped for a second sprite set during the scatter, hidden scatter objects
 * are shifted, and anticipation stops after a short delay. StartScatterAnimation installs the
 * replacement sprites on every reel before the base animation runs, and ScatterFinished removes
 * them once the base has finished. BuildScatterAnimation creates the delay action and its
 * activator lazily; Dispose shares them and ends the activator only if it is running.
 */
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Plugin.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin
{
    public class Slot26 : TouchableSlot
    {
        /// <summary>
        /// Created on the first BuildScatterAnimation call and reused afterwards; its Done handler
        /// is attached on each call and detaches itself when it fires.
        /// </summary>
        private EmptyAction beforeScatterAction;
        private ActionActivator beforeScatterActivartor;

        public Slot26(SlotsGame game, IContentManager commonContentManager)
            : base(game, commonContentManager)
        {

        }

        protected override bool IsNeedInitialVideo()
        {
            return true;
        }

        protected override bool IsNeedFinalVideo()
        {
            return true;
        }

        protected override bool IsNeedStartFinalVideo()
        {
            return false;
        }

        protected override AbstractIntervalAction CreateWinVideoAction(AbstractIntervalAction winVideoAction, AbstractIntervalAction textAppear)
        {
            // Sequence, not parallel: textAppear finishes before winVideoAction starts.
            return new SequenceAction(textAppear, winVideoAction);
        }

        protected override void BuildScatterAnimation(WinLineResult resultWinLine, int iconIndex, SlotsGame game, SceneObject components)
        {
            base.BuildScatterAnimation(resultWinLine, iconIndex, game, components);

            // With exactly three added videos, every hidden scatter object is moved by the fourth
            // entry of IconsOffsets.
            if (m_addedVideos.Count == 3)
            {
                foreach (SceneObject scatterObject in m_scatterObjectsToHide)
                {
                    scatterObject.Model.Position = Vector2D.Add(scatterObject.Model.Position, IconsOffsets[3]);
                }
            }

            if( beforeScatterAction == null )
            {
                beforeScatterAction = new EmptyAction { Duration = 500.0f };
            }
            // Attached on every call; BeforeScatterActionOnDone removes it when it fires, so each
            // completed run invokes the handler once.
            beforeScatterAction.Done += BeforeScatterActionOnDone;

            if( beforeScatterActivartor == null )
            {
                beforeScatterActivartor = new ActionActivator(m_game) { Action = beforeScatterAction };
            }
            // Anticipation is stopped only when this 500-duration delay finishes, not when the
            // scatter animation is built.
            beforeScatterActivartor.Start();
        }

        private void BeforeScatterActionOnDone()
        {
            beforeScatterAction.Done -= BeforeScatterActionOnDone;
            foreach (var keyValue in m_anticipationMap)
            {
                keyValue.Value.ResetAnticipation();
                keyValue.Value.Stop();
            }
        }

        public override void StartScatterAnimation(SpinResult spinResult, IScattterAction action)
        {
            Sprite[] sprites = new Sprite[12];
            sprites = sprites.Select(x => new Sprite()).ToArray();

            // Loads sheets _i_13 to _i_24 into slots 0 to 11: i = 13 fills sprites[0] and i = 24
            // fills sprites[11], and D2 pads the number to two digits.
            for (int i = 13; i < 25; i++)
            {
                sprites[i - 13].SpriteFrameSheet = Scene.ContentManager.Load<SpriteFrameSheet>(string.Format("slot/_i_{0:D2}.spr", i));
            }

            foreach (ReelSceneObject reelSceneObject in m_reelsSceneObjects)
            {
                reelSceneObject.SetReplacedSprites(sprites);
            }
            
            base.StartScatterAnimation(spinResult, action);
        }

        protected override void ScatterFinished(bool wonBonusGame, long totalWin, ScatterMiniGameMessage response)
        {
            base.ScatterFinished(wonBonusGame, totalWin, response);
            foreach (ReelSceneObject reelSceneObject in m_reelsSceneObjects)
            {
                reelSceneObject.SetReplacedSprites(null);
            }
        }

        public override void Dispose()
        {
            // If the activator exists but hasn't started, nothing is ended and both fields are
            // kept.
            if( beforeScatterActivartor != null && beforeScatterActivartor.Started )
            {
                beforeScatterActivartor.End();
                beforeScatterAction = null;
                beforeScatterActivartor = null;
            }

            base.Dispose();
        }
    }
}

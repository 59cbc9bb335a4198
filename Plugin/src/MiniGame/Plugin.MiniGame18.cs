/*
 * Runs a multi-round pick game in which the player advances to the next round only by picking the
 * item the server marks as the key. Create builds the scene for the current round number, and
 * ProcessResponse locks the picked item and records whether it was the key. When the round's
 * finish animation completes, the game either ends or, if a key was recorded, GoToRound builds the
 * next round underneath the old one and plays a shrinking-and-growing hole transition before the
 * old scene is removed. The round number m_currRound drives the config node, the asset path and
 * the music track names.
 */
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common.Plugin;

namespace Plugin.MiniGame
{
    public class MiniGame18 : SmartMiniGamePluginV2
    {
        public MiniGame18(GameService gameService, StartParams startParams)
            : base(1, 18, gameService, startParams)
        {
        }

        /// <summary>
        /// Decremented for every round created, so each new round scene is drawn below the previous
        /// one (0, -1, -2, …) until the old round is removed.
        /// </summary>
        private int m_drawOrder;

        public override void Create(global::Slots.Common.SlotsGame game, Evtero.Content.IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            // The round is built before any restore so that Restore has a scene to apply the saved
            // state to.
            CreateRound();

            if (m_startParams.IsRestored)
            {
                m_currentRound.Restore(m_bonusStartGameMessage);
            }
        }

        protected override void HandleRestore(global::Slots.Common.Plugin.Model.BonusLevelResponse bonusStartGameMessage)
        {
            base.HandleRestore(bonusStartGameMessage);

            m_response = bonusStartGameMessage;

            // When the flag is false and the saved round is past the first, the round number is
            // stepped back by one, so a restore resumes the earlier round rather than the next
            // one.
            var isIntroShown = bonusStartGameMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false);
            if (!isIntroShown && m_currRound > 1)
            {
                m_currRound--;
            }
        }

        private void CreateRound()
        {
            XmlNode findNode = null;
            if (m_configFile != null)
            {
                // Looks up the config element for the current round, for example "round2" when
                // m_currRound is 2; it stays null when there is no config file.
                findNode = m_configFile.Root.Element("round" + m_currRound);
            }

            m_currentRound = new RoundWithKey(m_game, GetRoundPath() + "scene.object", findNode)
            {
                ShareResult = this._socialService.IsSharingEnabled(),
                IsSharingActive = this._socialService.IsSharingActive
            };
            m_currentRound.Create(m_roundContentManager, m_response, m_soundManager, m_startParams);
            m_currentRound.RoundItemSelected += RoundItemSelected;
            m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            m_currentRound.Scene.DrawOrder = m_drawOrder--;
            m_rootScene.AddChild(m_currentRound.Scene);
        }

        public override void Start()
        {
            // Only a fresh start in round 1 plays the shared "bg_music" track, with true as its
            // second argument; restored games and later rounds play the round's own track with
            // false.
            if (!m_startParams.IsRestored && m_currRound == 1)
            {
                m_soundManager.Play("bg_music", true, false);
            }
            else
            {
                m_soundManager.Play(string.Format("round{0}_bg_music", m_currRound), false, false);
            }
        }

        protected override void ProcessResponse(global::Slots.Common.Plugin.Model.BonusLevelResponse response, int localSelection)
        {
            // The key position is the first zIcon's position, or -1 when there are none, so a
            // selection (never negative as an index) cannot match a missing key.
            var key = response.zIcons != null && response.zIcons.Count > 0 ? response.zIcons[0].position : -1;
            var userSelection = response.userSelection;

            // The picked item is locked before its animation starts, so it cannot be picked again.
            this.m_currentRound.GetItemByIndex(userSelection).IsTouchable = false;

            if (key == userSelection)
            {
                ((RoundWithKey)this.m_currentRound).KeyIndex = key;
            }

            this.m_currentRound.StartSelectedAnimation(userSelection, response, false);
        }

        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, System.EventArgs eventArgs)
        {
            // Unsubscribed at once so the handler runs only once per round; CreateRound subscribes
            // it again on each new round.
            m_currentRound.FinishAnimationCompleted -= CurrentRoundOnFinishAnimationCompleted;
            if (m_isMinigameFinished)
            {
                // The third argument is true only when the game finished in round 4; the result is
                // passed with 2000 as the second argument.
                Finish(new FinishResult(m_response.totalWin, m_response.totalbet, m_currRound == 4, true), 2000);
            }
            else
            {
                // A KeyIndex of 0 or more means the key was found in this round; otherwise nothing
                // happens here.
                if (((RoundWithKey)this.m_currentRound).KeyIndex >= 0)
                {
                    GoToRound();
                }
            }
        }

        private void GoToRound()
        {
            m_currRound++;

            var prevRound = m_currentRound;
            // The new round is created and added to the scene before the old round's end
            // animation, so it is already in place under the old one.
            CreateRound();
            ((RoundWithKey)m_currentRound).SetTotalWin(((RoundWithKey)prevRound).TotalWin);

            prevRound.RoundEndAnimationFinished += (sender, args) =>
            {
                // The hole radius is half the diagonal of the new round's scene; for an 800 by 600
                // scene it is sqrt(400² + 300²) = 500.
                var r = (float)System.Math.Sqrt(System.Math.Pow(m_currentRound.Scene.Model.Size.Width / 2d, 2) + System.Math.Pow(m_currentRound.Scene.Model.Size.Height / 2d, 2));

                var holeBegin = new HoleTransitionEffectBeginSceneObject(m_game, m_globalContentManager);
                var size = prevRound.Scene.Model.Size;
                var position = new Vector2D(Utils.CoordinateSystem.Width + Utils.CoordinateSystem.Left * 2 - size.Width, Utils.CoordinateSystem.Height - size.Height);
                holeBegin.Model.Position = new Vector2D((size.Width + System.Math.Abs(position.X)) * 0.5f, (size.Height + System.Math.Abs(position.Y)) * 0.5f);
                holeBegin.R = r;
                Utils.FixSlotCoordinateSystemPosition(holeBegin);

                var holeEnd = new HoleTransitionEffectEndSceneObject(m_game, m_globalContentManager);

                // These draw orders put holeBegin behind every other scene object and holeEnd in
                // front of them.
                holeBegin.DrawOrder = int.MinValue;
                holeEnd.DrawOrder = int.MaxValue;

                // The first half shrinks the radius from r to 4. Its time function is replaced by
                // sqrt(t), so most of the change comes early.
                var r1 = new InterpolateAction<float>().WithParameters(600, r, 4, MathHelper.LinearInterpolation);
                r1.TimeFunction = (t, min, max) => (float)System.Math.Sqrt(t);
                r1.ValueChange += (v) => holeBegin.R = v;
                // The music switch and the hole objects wait until the transition actually starts.
                // m_currRound has already been incremented, so the previous track is m_currRound -
                // 1.
                r1.Beginning += () =>
                {
                    var currRound = m_currRound - 1;

                    this.m_soundManager.Stop(string.Format("round{0}_bg_music", currRound));
                    this.m_soundManager.Play(string.Format("round{0}_bg_music", m_currRound), false, false);

                    m_rootScene.AddChild(holeBegin);
                    m_rootScene.AddChild(holeEnd);
                };
                // The old round's scene is removed only when the hole is at its smallest.
                r1.Done += () => RemoveFromMainScene(prevRound.Scene, true);
                var r2 = new InterpolateAction<float>().WithParameters(600, 4, r, MathHelper.LinearInterpolation);
                // The second half grows the radius back from 4 to r, with t² easing, and then
                // removes both hole objects.
                r2.TimeFunction = (t, min, max) => t * t;
                r2.ValueChange += (v) => holeBegin.R = v;
                r2.Done += () =>
                {
                    m_rootScene.RemoveChild(holeBegin);
                    m_rootScene.RemoveChild(holeEnd);
                };

                AddActivator(new ActionActivator(m_game, new SequenceAction(r1, r2)), true);
            };

            prevRound.StartRoundEndAnimation();
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return m_bonusPath + "/win/";
        }

        /// <summary>
        /// For round 3 this returns m_bonusPath + "/round3/"; it reads m_currRound at call time, so
        /// it must be called after the round number changes.
        /// </summary>
        protected override string GetRoundPath()
        {
            return m_bonusPath + string.Format("/round{0}/", m_currRound);
        }
    }
}

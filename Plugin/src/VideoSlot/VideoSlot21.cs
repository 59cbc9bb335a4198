/*
 * Plays background songs over spins and uses a fade effect to silence them after each spin stops.
 * In plain spins, a random song from song_0 to song_4 plays and is replaced by another when it
 * ends. When free spins or auto spins need it, song_5 takes over. Entering a spin state stops the
 * fade and resumes the song. StopSpin applies the fade, whose Done handler pauses the player until
 * the next spin. The three flags feed NeedPlayFreeSpinsSong. Additional videos from Slot21 and the
 * free-spin intro video stop other sounds and stream their own clips for as long as they play.
 */
namespace Plugin.VideoSlot
{
    using Evtero;
    using Evtero.Audio;
    using Evtero.AudioPlayers;
    using Evtero.Content;
    using Evtero.Events;
    using Evtero.Scene;
    using Plugin.Common;
    using Plugin.Common.Slot.Events;
    using Slots.Common;
    using Slots.Common.Events;
    using Slots.Common.Plugin;
    using Slots.Common.Plugin.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class VideoSlot21 : Plugin.VideoSlot.VideoSlotPlugin, IListener<AutoSpinEvents.End>
    {
        /// <summary>
        /// Fade-out tied to the current song; its Beginning resumes the player and its Done pauses
        /// it.
        /// </summary>
        private PluginFadeEffect m_songEffect;
        private AbstractPlayer m_song;
        /// <summary>
        /// True once song_5 has been started for free or auto spins; cleared by StopFreeSpinsSong.
        /// </summary>
        private bool _freeSpinsSongRunning;
        private bool _freeSpinsRunning;
        private bool _autoSpinsRunning;
        /// <summary>
        /// A value of -1 means no valid config value was given, so GetElvisSong falls back to 8.
        /// </summary>
        private int m_fadeOutEffectParam = -1;

        public VideoSlot21(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession) : 
            base(0x15, gameService, userSettings, gameSession, true)
        {
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot21(game, commonContentManager);
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            this.Slot21.AdditionalVideoStarted += new Action<int>(this.OnAdditionalVideoStarted);
            this.Slot21.AdditionalVideoDone += new Action<int>(this.AdditionalVideoDone);
            // A non-numeric config value makes Convert.ToInt32 throw; a negative one is stored but
            // treated as unset.
            string str = this.m_slot.Configuration.GetValue(Windows.Plugins.Plugin.ConfigurationSectionType.MachineMap, "FadeOutEffectParam");
            if (!string.IsNullOrEmpty(str))
            {
                this.m_fadeOutEffectParam = Convert.ToInt32(str);
            }
        }

        protected override void FixSlotPositionForIpad(Slot slot)
        {
        }

        public override void Destroy()
        {
            if (this.Slot21 != null)
            {
                // Removal with new delegate instances works because delegates are matched by
                // target and method.
                this.Slot21.AdditionalVideoStarted -= new Action<int>(this.OnAdditionalVideoStarted);
                this.Slot21.AdditionalVideoDone -= new Action<int>(this.AdditionalVideoDone);
            }
            if (this.m_songEffect != null)
            {
                this.m_songEffect.Stop();
                this.m_songEffect = null;
            }
            if (this.m_song != null)
            {
                this.m_song.Dispose();
                this.m_song = null;
            }
            base.Destroy();
        }

        /// <summary>
        /// Called when a song ends: the old player and its fade are released, and the next song is
        /// song_5 if free spins are running, otherwise a random one. It re-subscribes itself, so
        /// songs keep chaining.
        /// </summary>
        private void ElvisSongFinished()
        {
            if (this.m_song != null)
            {
                this.m_song.PlayingFinished -= new Action(this.ElvisSongFinished);
                if (this.m_songEffect != null)
                {
                    this.m_songEffect.Stop();
                    this.m_songEffect = null;
                }
                this.m_song.Dispose();
                this.m_song = null;
            }
            this.m_song = this.GetElvisSong(this._freeSpinsRunning ? 5 : -1);
            if (this.m_song != null)
            {
                this.m_song.Volume = 1f;
                this.m_song.PlayingFinished += new Action(this.ElvisSongFinished);
                this.m_song.Play();
            }
        }

        private void AdditionalVideoDone(int i)
        {
            if (this.m_soundManager != null)
            {
                // With i = 2 the name is "_i_02_big", the same clip OnAdditionalVideoStarted
                // streamed.
                this.m_soundManager.StopStreamedSound(string.Format("_i_{0:00}_big", i));
            }
        }

        private void OnAdditionalVideoStarted(int i)
        {
            if (this.m_soundManager != null)
            {
                // Stops all manager sounds before streaming the video's clip, so the clip plays
                // alone.
                this.m_soundManager.Stop();
                this.m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}_big", i), false);
            }
        }

        protected override void OnFreeSpinsStarted()
        {
            _freeSpinsRunning = true;
            base.OnFreeSpinsStarted();
        }

        public override void Handle(AutoSpinEvents.Start message)
        {
            _autoSpinsRunning = true;
            base.Handle(message);
        }

        public void Handle(AutoSpinEvents.End message)
        {
            _autoSpinsRunning = false;
            // Once auto spins end, the song is stopped unless free spins are running and song_5
            // has not started yet, so in that case music carries on.
            if (!NeedPlayFreeSpinsSong)
            {
                StopFreeSpinsSong();
            }
        }

        protected override void OnFreeSpinsFinished()
        {
            _freeSpinsRunning = false;
            if (!NeedPlayFreeSpinsSong)
            {
                StopFreeSpinsSong();
            }
            base.OnFreeSpinsFinished();
        }

        /// <summary>
        /// Releases both the fade and the song and clears the running flag, so
        /// NeedPlayFreeSpinsSong can become true again.
        /// </summary>
        private void StopFreeSpinsSong()
        {
            if (m_songEffect != null)
            {
                m_songEffect.Stop();
                m_songEffect = null;
            }
            if (m_song != null)
            {
                m_song.Stop();
                m_song.Dispose();
                m_song = null;
            }
            _freeSpinsSongRunning = false;
        }

        protected override void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed, string nameState)
        {
            VideoSceneObject additionalVideo = ((Slot21)this.m_slot).GetAdditionalVideo("slot/video_big.bik", 0, 5);
            // When free spins are active and freeSpins equals totalFreeSpins (for example 10 and
            // 10), the base intro popup is shown dimmed after the video. Otherwise the scatter
            // action finishes as soon as the video ends.
            if ((this.IsFreeSpins(this.m_spinResult) && (this.m_spinResult.freeSpins == this.m_spinResult.totalFreeSpins)))
            {
                additionalVideo.VideoPlayer.Done += () => base.ShowFreeSpinIntroPopup(action, true, nameState);
            }
            else
            {
                additionalVideo.VideoPlayer.Done += new Action(action.Finish);
            }
            // The song is paused, not disposed, so OnEnterState can resume it after the intro.
            additionalVideo.VideoPlayer.Started += () => {
                if (this.m_songEffect != null)
                {
                    this.m_songEffect.Stop();
                }
                if (this.m_song != null)
                {
                    this.m_song.Pause();
                }
                this.m_soundManager.Stop();
                this.m_soundManager.PlayStreamedSound("startFreeSpins", false);
            };
            additionalVideo.VideoPlayer.Done += () => this.m_soundManager.StopStreamedSound("startFreeSpins");
            // Playback starts only after all handlers are attached.
            additionalVideo.VideoPlayer.Start(0);
        }

        /// <summary>
        /// Left empty; the music here comes from the song handling in OnEnterState.
        /// </summary>
        protected override void PlayFreeSpinsSound()
        {
        }

        protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            base.OnEnterState(videoSlotPluginState);
            if (((videoSlotPluginState == VideoSlotPluginState.Spin) || (videoSlotPluginState == VideoSlotPluginState.FreeSpin)) || (videoSlotPluginState == VideoSlotPluginState.AutoSpin))
            {
                // song_5 replaces whatever is playing only once per run, because
                // _freeSpinsSongRunning is set here and blocks the branch until StopFreeSpinsSong
                // clears it.
                if (this.NeedPlayFreeSpinsSong)
                {
                    if (this.m_song != null)
                    {
                        this.m_song.Stop();
                    }
                    this.m_soundManager.Stop();
                    this.m_song = this.GetElvisSong(5);
                    this._freeSpinsSongRunning = true;
                    this.m_song.PlayingFinished += new Action(this.ElvisSongFinished);
                }
                else
                {
                    if (this.m_song == null)
                    {
                        this.m_song = this.GetElvisSong(-1);
                        this.m_song.PlayingFinished += new Action(this.ElvisSongFinished);
                    }
                }
                // Stopping the fade keeps it from pausing the song that is being resumed.
                if (this.m_songEffect != null)
                {
                    this.m_songEffect.Stop();
                }
                // Resume restarts a song that the fade or the intro video had paused; Play starts
                // a newly created one.
                this.m_song.Resume();
                this.m_song.Play();
            }
        }

        protected override void OnFreeSpin()
        {
            this.UpdateFreeSpins();
            this.m_footer.SetFreeSpinMode(true);
            // The experience reported is TotalFeatureValue multiplied by the session's
            // XpMultiplierValue.
            this.FireExpierenceChanged(this.GameFeatureManager.TotalFeatureValue * this._gameSession.XpMultiplierValue);
            this.StartSpin(NewReelsEngine.SpinType.FreeSpin);
        }

        private AbstractPlayer GetElvisSong(int index = -1)
        {
            // Next(0, 5) excludes 5, so random picks are song_0 to song_4; song_5 is reached only
            // through an explicit index.
            if (index == -1)
            {
                index = global::Plugin.MiniGame.StaticRandom.Instance.Next(0, 5);
            }
            else if (this.m_songEffect != null)
            {
                this.m_songEffect.Stop();
                this.m_songEffect = null;
            }
            StreamingPlayer player = this.m_soundManager.CreateStreamedSound(string.Format("song_{0}", index));
            if (player == null)
            {
                return null;
            }
            player.Looping = false;
            // A fade is created only when none exists, binding it to this player; callers release
            // the old fade first when they swap songs.
            if (this.m_songEffect == null)
            {
                this.m_songEffect = new PluginFadeEffect(player);
                // The config value is used if it is zero or more; otherwise the fade parameter is
                // 8.
                this.m_songEffect.SetParams(this.m_game, global::Plugin.Common.Fade.Out, (this.m_fadeOutEffectParam >= 0) ? this.m_fadeOutEffectParam : 8);
                this.m_songEffect.Beginning += new Action(player.Resume);
                this.m_songEffect.Done += new Action(player.Pause);
            }
            return player;
        }

        protected override void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels, bool isExpandingWild)
        {
            HashSet<int> source = new HashSet<int>(icons);
            // Icons {2, 2, 2} collapse to the set {2}, so the big clip for icon 2 plays only when
            // every winning icon is 2.
            if ((source.Count == 1) && (source.First<int>() == 2))
            {
                this.m_soundManager.PlayStreamedSound(string.Format("_i_{0:00}_big", 2), false);
            }
            base.OnWinLineAnimationStarted(icons, resultWinLineIcons, viewReels, isExpandingWild);
        }

        protected override void StopSpin(SpinGameResponse spinResult, bool force)
        {
            base.StopSpin(spinResult, force);
            if (m_songEffect != null)
            {
                // Fades the song out after the reels stop; the fade's Done handler then pauses it.
                m_songEffect.Apply();
            }
        }

        public override void Pause(bool pause)
        {
            base.Pause(pause);
            if (this.m_slot != null)
            {
                ((Slot21) this.m_slot).Pause(pause);
            }
        }

        private bool NeedPlayFreeSpinsSong
        {
            get
            {
                // True when song_5 is not yet playing and either free spins or auto spins are
                // running.
                return (!_freeSpinsSongRunning && (_freeSpinsRunning || _autoSpinsRunning));
            }
        }

        private Slot21 Slot21
        {
            get
            {
                return (Slot21) this.m_slot;
            }
        }
    }
}

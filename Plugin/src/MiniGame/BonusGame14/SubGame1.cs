/*
 * Runs one round of a door-picking bonus with fifteen door buttons. Each door reveals a random win
 * or loss character video. A "pinkometer" video advances to a frame set by the running win total,
 * a column of value labels highlights one row, and each loss adds an X mark to a tally. Create
 * builds the scene, doors and labels, then either prepares an intro video or stores a response to
 * replay; Start must follow it to initialize the scene and run the intro or the replay. A pick
 * disables its button and raises ItemSelected, and the public ShowResult then plays the server's
 * result. Destroy nulls m_scene, which deferred callbacks check first.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Evtero.Video;
using Slots.Common;
using Slots.Common.Plugin.Model;
using ValvoRix.Infrastructure.Sound;
using XLog;

namespace Plugin.MiniGame.BonusGame14 {
    /// <summary>
    /// The class implements ISubGame14 and is driven through Create, Start, ShowResult,
    /// GetWinningPopup and Destroy, reporting back through its three events.
    /// </summary>
    public class SubGame1 : ISubGame14 {
        private const int         DoorsCount = 15;
        private const string      Path = "bonus/subgame1/round/";
        private const string      VideosPath = "bonus/subgame1/round/videos/";

        /// <summary>
        /// Videos played inside a door. GetVideoId picks indices 0 to 2 for a win and 3 to 6 for a
        /// loss, so the order of this array decides which clip goes with which outcome.
        /// </summary>
        private readonly string[] m_videos = new[] { "panther_win_2.bik", "panther_win_3.bik", "panther_win_1.bik", "white_man.bik", "red_man.bik", "blue_man.bik", "detective.bik" };
        /// <summary>
        /// Pinkometer frame to stop at for each division, indexed by the running win total.
        /// SetPinkometer plays to the end of the video for a division of 10 or more, and Create
        /// fills Length + 1 label rows.
        /// </summary>
        private readonly int[] PinkometerFrames = new int[] { 0, 15, 31, 47, 62, 79, 95, 110, 128, 143 };

        private SceneObject                             m_scene;

        private BonusLevelResponse                      m_restoreResponse;

        private ISoundManager                           m_soundManager;

        private Button[]                                m_buttons;
        private SceneObject[]                           m_doorPlaceholders;
        private Random                                  m_randomVideo;

        private VideoSceneObject                        m_startVideo;
        private VideoSceneObject                        m_pinkometer;
        /// <summary>
        /// Frame at which OnPinkometrFrameChanged stops playback. Set by SetPinkometer.
        /// </summary>
        private int                                     m_pinkometerTargetFrame;
        /// <summary>
        /// Running sum of winning door values, used as the pinkometer division.
        /// </summary>
        private int                                     m_pinkometerCurrDivision;

        /// <summary>
        /// Losses so far. It is incremented before PlayFail is called, so the first loss uses the
        /// x1 and xvideo1 placeholders.
        /// </summary>
        private int                                     m_failsCount;
        /// <summary>
        /// Pending result animations. ShowResult raises the count through FireAnimationStarted and
        /// FireAnimationFinished lowers it.
        /// </summary>
        private int                                     m_animationsCount;

        private ActionBuilder                           m_actionBuilder;
        private Animation                               m_dimCharacterAnimation;
        private Animation                               m_dimDoorAnimation;

        /// <summary>
        /// Every ActionActivator started by this class is kept here so Destroy can stop it.
        /// </summary>
        private List<ActionActivator>                   m_actvtrs;

        /// <summary>
        /// Video id of the previous reveal, so the next reveal can stop that clip's loss sound
        /// before playing its own.
        /// </summary>
        private int                                     m_previosVideoId;

        private const string TEXT_WIN_SELECTED = "win{0}selected.text";
        private const string TEXT_SELECTED = "win{0}.text";

        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof(SubGame1).Name);

        #region ISubGame14 Members

        public event Action<int>                        ItemSelected;
        public event Action<bool>                       ControlsEnabled;
        public event Action                             AnimationFinished;

        public SceneObject                              Scene {
            get {
                return m_scene;
            }
        }

        public void                                     Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response, StartParams startParams, SceneObject rootScene) {

            // Supplies the label texts below, which read indices 0 through 10.
            var  doorValues = response.values;

            m_randomVideo = new Random();

            m_actvtrs = new List<ActionActivator>(5);

            SceneResource   mainResource = contentManager.Load<SceneResource>(Path + "scene.object");
            SceneResource   secondaryResource = contentManager.Load<SceneResource>(Path + "door/scene.object");

            var corpBuilder = new SceneBuilder();
            m_scene = corpBuilder.BuildScene(game, contentManager, mainResource);

            m_soundManager = null;
            m_soundManager = BaseSoundManager.Manager(game, ValvoRix.Infrastructure.State.StateType.MiniGame, new PackageInfo(@"game14_common.zip", @"bonus/round1"));

            m_buttons = new Button[DoorsCount];
            m_doorPlaceholders = new SceneObject[DoorsCount];

            // Each door gets its own copy of the door sub-scene under doorN.placeholder, with N
            // counted from 1. Its button captures a copy of i, so each lambda reports its own
            // index rather than the loop's final value.
            for(var i = 0; i < DoorsCount; i++) {

                SceneObject placeholder = m_scene.FindById<SceneObject>(string.Format(@"door{0}.placeholder", i + 1));
                m_doorPlaceholders[i] = placeholder;

                SceneObject door = corpBuilder.BuildScene(game, contentManager, secondaryResource);
                placeholder.AddChild(door);

                var button = door.FindById<Button>("door.button");
                m_buttons[i] = button;
                int index = i;
                button.BuildButton(() => OnItemSelected(index), true);
            }

            // The meter plays forward in steps. SetPinkometer sets a target frame and starts from
            // the current frame, and the FrameChanged handler stops playback once that frame is
            // reached.
            m_pinkometer = new VideoSceneObject(game, contentManager);
            m_pinkometer.VideoName = Path + "videos/pinkometer.bik";
            m_pinkometer.VideoPlayer.Loop = false;
            m_pinkometer.VideoPlayer.FrameChanged += OnPinkometrFrameChanged;

            // Add pinkometer to place holder
            SceneObject pinkometerPlaceholder = m_scene.FindById<SceneObject>("pinkometer.placeholder");
            pinkometerPlaceholder.AddChild(m_pinkometer);

            // Fills 11 label rows, setting both winN.text and winNselected.text to
            // doorValues[N-1]. Row 1 starts with its selected variant shown and all others with
            // their plain variant. ChangeTextColor later moves that highlight.
            for (var i = 0; i <= PinkometerFrames.Length; i++) {
                var textSelectedObj = m_scene.FindById<TextSceneObject>(string.Format(TEXT_SELECTED, i + 1));
                textSelectedObj.TextLineRenderer.Text = doorValues[i].ToString();

                var textWin = m_scene.FindById<TextSceneObject>(string.Format(TEXT_WIN_SELECTED, i + 1));
                textWin.TextLineRenderer.Text = doorValues[i].ToString();

                (i <= 0 ? textSelectedObj : textWin).SetVisibility(false);
            }

            // The intro plays on a fresh start and on a restore where no door was picked yet. A
            // restore with picks skips it, and Start replays those picks instead.
            if (!startParams.IsRestored || startParams.IsRestored && (response.icons == null || response.icons.Count <= 0)) {

                var videoBig = MiniGamePlugin.CreateFullScreenVideo(Path + "videos/intro.bik", game, contentManager);
                if (Utils.IsIPad)
                {
                    videoBig.Model.Position = new Vector2D(videoBig.Model.Position.X + Utils.CoordinateSystem.Left, videoBig.Model.Position.Y);
                }


                // Started plays the intro sound. Stopped and Done both swap it for looping
                // background music, and Done also hides the video and enables the controls.
                videoBig.VideoPlayer.Started += () => { 
                    m_soundManager.Play("start_bonus");
                };

                // stop sounds
                videoBig.VideoPlayer.Stopped += () => {
                    m_soundManager.Stop("start_bonus");
                    m_soundManager.Play("bg_music", true);
                };

                videoBig.VideoPlayer.Done += () => {
                    videoBig.SetVisibility(false);
                    ControlsEnabled.Invoke(true);

                    // stop sounds
                    m_soundManager.Stop("start_bonus");
                    m_soundManager.Play("bg_music", true);
                };

                // Makes the video touchable with no click action. A tap finishes it early and
                // enables the controls.
                videoBig.BuildButton(null, false);
                videoBig.TouchUp += (o, touch, upTouch) => {
                    videoBig.VideoPlayer.Finish();
                    ControlsEnabled.Invoke(true);
                };

                videoBig.Model.Origin += rootScene.Model.Position; 

                // Held until Start launches it. Start then clears the field, so GetStartVideo
                // returns null after Start.
                m_startVideo = videoBig;
            }

            if(startParams.IsRestored && response.icons != null && response.icons.Count > 0 ) {
                // Consumed and cleared by RestoreResults when Start runs.
                m_restoreResponse = response;

                // start sound
                m_soundManager.Play("bg_music", true);
            }
        }

        public void                                   Start() {

            // The scene must be initialized before the meter frame is presented or any video is
            // started.
            m_scene.Initialize();

            m_pinkometer.VideoPlayer.PresentFrame(0);

            if(m_startVideo != null) {
                m_startVideo.VideoPlayer.Start();
                m_startVideo = null;
            }

            if(m_restoreResponse != null) {
                RestoreResults();
            }
        }

        /// <summary>
        /// Disabling the button blocks a second pick of the same door. The public ShowResult
        /// re-enables it if the server reports a different selection.
        /// </summary>
        private void OnItemSelected(int index) {

            Log.Debug("SubGame1.OnItemSelected: " + index);

            m_buttons[index].IsTouchable = false;

            ItemSelected.Invoke(index);
        }

        public string GetContentPath() {
            return Path;
        }

        /// <summary>
        /// Replays the picks of a restored session. icons holds door indices in pick order and
        /// additionalIcons the matching values, where a value above zero is a win. Each pick
        /// becomes a sequence of a delay of i*1000, its reveal clip and, for a loss, its fail
        /// animation. All sequences then run in parallel, so the picks play staggered. Example:
        /// icons [4, 9] with values [2, 0] reveal door index 4 at once, moving the meter to
        /// division 2, and door index 9 after 1000, adding X mark 1.
        /// </summary>
        private void                                   RestoreResults()
        {
            List<int> localIds = m_restoreResponse.icons;
            if (localIds == null) {
                return;
            }

            List<object> localValues = m_restoreResponse.additionalIcons;
            int localTotal = 0;

            m_scene.Update(GameTime.Zero);     // update world
            var actions = new List<AbstractIntervalAction>(localIds.Count);
            for (int i = 0; i < localIds.Count; i++) {

                int doorId = localIds[i];

                m_buttons[doorId].IsTouchable = false;

                var success = ((int)localValues[i]) > 0;
                var sequenceActions = new List<AbstractIntervalAction>(2);

                if(i > 0) {
                    var delayAction = new EmptyAction();
                    delayAction.Duration = i * 1000.0f;
                    sequenceActions.Add(delayAction);
                }

                var video = ShowResult(doorId, success, false,false);
                var animationAction = new VideoAction(video.VideoPlayer);
                sequenceActions.Add(animationAction);

                if (success) {

                    var value = (int)localValues[i];
                    localTotal += value;

                    // Copies the running total at this pick, so the Started handler, which fires
                    // later, uses this pick's total and not the final one.
                    var pinkometerPositionLoc = localTotal;

                    video.VideoPlayer.Started += () => {
                        if(m_scene != null) {
                            m_pinkometerCurrDivision = pinkometerPositionLoc;
                            SetPinkometer(pinkometerPositionLoc);
                            
                            ChangeTextColor( pinkometerPositionLoc + value );
                        }
                    };

                }
                else {
                    m_failsCount++;
                    // Built with autoStart false, so this sequence runs it instead of its own
                    // activator, and it does not call FireAnimationFinished.
                    AbstractIntervalAction a = PlayFail(doorId, m_failsCount, false, false);
                    sequenceActions.Add(a);
                }

                actions.Add(new SequenceAction(sequenceActions));
            }

            // Doors still touchable here were not picked. They are locked while the replay runs
            // and unlocked when the parallel action is done, unless Destroy has already nulled the
            // scene.
            var unselected = new List<int>(m_buttons.Length - localIds.Count);
            for (int i = 0; i < m_buttons.Length; i++) {
                var button = m_buttons[i];
                if (button.IsTouchable) {
                    unselected.Add(i);
                    button.IsTouchable = false;
                }
            }

            var pa = new ParallelAction(actions);
            pa.Done += () => {
                if (m_scene != null) {
                    foreach (var id in unselected) {
                        m_buttons[id].IsTouchable = true;
                    }
                }
            };

            // Tracked so Destroy can stop the replay.
            var aa = new ActionActivator(m_scene.Game, pa);
            m_actvtrs.Add(aa);
            aa.Start();

            m_restoreResponse = null;
        }

        /// <summary>
        /// Reveals one door by choosing a random win or loss clip, placing it in the door's
        /// picN.placeholder and returning it unstarted. With silent, the button and number are
        /// hidden at once and the clip shows its last frame. Otherwise they are hidden and the
        /// sounds switched when the clip starts. darken also runs the dim tweens. Returns null when
        /// the door's button is already hidden, as it is after an earlier reveal.
        /// </summary>
        private VideoSceneObject                                       ShowResult(int doorId, bool success, bool silent, bool darken) {

            var game = m_scene.Game;
            var content = m_scene.ContentManager;

            var doors = m_doorPlaceholders[doorId];
            var button = m_buttons[doorId];
            if (!button.Visible) {
                return null;
            }

            var videoId = GetVideoId(success);
            var number = m_scene.FindById<SceneObject>(string.Format("door{0}.textsprite", doorId + 1));
            var picPlaceholder = doors.FindById<SceneObject>(string.Format("pic{0}.placeholder", videoId + 1));

            SpriteSceneObject spr = null;
            // A win also gets a purple door sprite, added with draw order -1.
            if(success) {
                spr = new SpriteSceneObject(game, content, Path + "_i_doorpurple.spr");
                spr.DrawOrder = -1;
                doors.AddChild(spr);
            }

            var video = new VideoSceneObject(game, content);
            video.VideoName = VideosPath + m_videos[videoId];
            video.Effect = new Mask(game.RenderSupport);

            picPlaceholder.AddChild(video);
            video.VideoPlayer.Loop = false;

            if(!silent) {
                video.VideoPlayer.Started += () => {
                    button.SetVisibility(false);
                    number.SetVisibility(false);
                    // The conditional binds looser than +, so a win stops and plays "item_win",
                    // while a loss uses "item_lose" followed by a video id, such as "item_lose5".
                    // The stop uses the previous reveal's id.
                    m_soundManager.Stop(success ? "item_win" : "item_lose" + m_previosVideoId);
                    m_soundManager.Play(success ? "item_win" : "item_lose" + videoId );
                    m_previosVideoId = videoId;
                };
            }
            else {
                button.SetVisibility(false);
                number.SetVisibility(false);
                video.VideoPlayer.PresentFrame((int)video.VideoPlayer.VideoDecoder.Description.TotalFrames - 1);
            }

            if(darken) {
                // animation to darken showed door
                if (m_dimCharacterAnimation == null) {
                    // load if necessary
                    m_dimCharacterAnimation = content.Load<Animation[]>(Path + "dim_character.tween")[0];
                    m_dimDoorAnimation = content.Load<Animation[]>(Path + "dim_door.tween")[0];
                    m_actionBuilder = new ActionBuilder();
                }

                AbstractIntervalAction a = video.BuildAction(m_dimCharacterAnimation, m_actionBuilder, game);
                if (spr != null) {
                    a = new ParallelAction(a, spr.BuildAction(m_dimDoorAnimation, m_actionBuilder, game));
                }

                var aa = new ActionActivator(game, a);
                m_actvtrs.Add(aa);
                aa.Start();
            }

            return video;
        }

        /// <summary>
        /// Handles the server's answer to a pick. userSelection is the door actually opened and
        /// values[0] is its value, where zero means a loss. A win advances the meter and the label
        /// highlight 1000 after its clip starts, then ends the animation. A loss runs PlayFail once
        /// the clip is done, and that animation ends itself. When zIcons is present, every listed
        /// door is revealed silently and darkened after the loss's fail animation.
        /// </summary>
        public void                                             ShowResult(BonusLevelResponse response, int localSelection) {

            FireAnimationStarted();

            int selectionId = response.userSelection;
            var doorValues = response.values;

            // OnItemSelected disabled the local pick. If the server opened another door, the local
            // one becomes pickable again.
            if (selectionId != localSelection) {
                m_buttons[localSelection].IsTouchable = true;
            }

            var doorValue = doorValues[0];
            var success = doorValue != 0;

            var showAll = response.zIcons != null;

            if(!success) {
                m_failsCount++;
            }

            // Copied so the Done handler uses this loss's tally slot even if m_failsCount changes
            // before the clip finishes.
            var failsCount = m_failsCount;
            var video = ShowResult(selectionId, success, false,false);
            if(success) {
                video.VideoPlayer.Started += () => {
                    // The delayed work is posted to the game thread's synchronization context, and
                    // it checks m_scene because Destroy may have nulled it meanwhile.
                    Utils.BuildDelayedAction(() => {

                        if( m_scene != null ) {
                            m_pinkometerCurrDivision += doorValue;
                            SetPinkometer(m_pinkometerCurrDivision);
                            ChangeTextColor(m_pinkometerCurrDivision + doorValue);
                            FireAnimationFinished();
                        }              
                    }, duration: 1000.0, context: m_scene.Game.Platform.GameThreadEnvironment.SynchronizationContext);
                };
            }
            else {
                video.VideoPlayer.Done += () => {

                    var a = PlayFail(selectionId, failsCount, false);
                    if(showAll) {
                        a.Done += () => {
                            foreach (Icon icon in (List<object>)response.zIcons) {
                                ShowResult(icon.position, icon.value > 0,true, true);   
                            }
                        };
                    }
                };
            }

            video.VideoPlayer.Start();
        }

        /// <summary>
        /// Moves the label highlight from row value-1 to row value by hiding the previous row's
        /// selected and this row's plain text, then showing their counterparts. Example: value 3
        /// returns row 2 to plain and shows row 3 as selected.
        /// </summary>
        private void ChangeTextColor(int value)
        {
            m_scene.FindById<TextSceneObject>(string.Format(TEXT_WIN_SELECTED, value - 1)).SetVisibility(false);
            m_scene.FindById<TextSceneObject>(string.Format(TEXT_WIN_SELECTED, value)).SetVisibility(true);
            m_scene.FindById<TextSceneObject>(string.Format(TEXT_SELECTED, value)).SetVisibility(false);
            m_scene.FindById<TextSceneObject>(string.Format(TEXT_SELECTED, value - 1)).SetVisibility(true);
            
        }

        /// <summary>
        /// Stops the meter on the first frame at or past the target, so the next step continues
        /// from where this one stopped.
        /// </summary>
        private void                                            OnPinkometrFrameChanged(VideoFrame frame) {

            if(frame.FrameNumber >= m_pinkometerTargetFrame) {
                m_pinkometer.VideoPlayer.Stop();
            }
        }

        /// <summary>
        /// Builds the win popup from its own scene with two looping character videos and starts
        /// them. It also replaces the background music with looping win music. Each call loads and
        /// builds a new popup.
        /// </summary>
        public SceneObject GetWinningPopup() {

            var game = m_scene.Game;
            var content = m_scene.ContentManager;

            SceneResource   popupResource = content.Load<SceneResource>("bonus/popups/scene.object");
            var corpBuilder = new SceneBuilder();
            var scene = corpBuilder.BuildScene(game, content, popupResource);

            // man1.placeholder - man1
            var man1 = new VideoSceneObject(game, content);
            man1.VideoName = Path + @"videos/win_popup_man.bik";
            man1.Initialize();
            man1.VideoPlayer.Loop = true;
            scene.FindById<SceneObject>("man1.placeholder").AddChild(man1);

            // panther1.placeholder - panther1
            var panther1 = new VideoSceneObject(game, content);
            panther1.VideoName = Path + @"videos/win_popup_panther.bik";
            panther1.Initialize();
            panther1.VideoPlayer.Loop = true;
            scene.FindById<SceneObject>("panther1.placeholder").AddChild(panther1);

            man1.VideoPlayer.Start();
            panther1.VideoPlayer.Start();

            // stop sound
            m_soundManager.Stop("bg_music");
            m_soundManager.Play("general_win", true);
            return scene;
        }

        public VideoSceneObject                                 GetStartVideo() {
            return m_startVideo;
        }

        public double                                           GetWinningPopupDelay() {
            return 3000.0;
        }

        #endregion ISubGame14 Members

        private void                                        FireAnimationStarted() {
            m_animationsCount++;
        }
        /// <summary>
        /// AnimationFinished is raised only when the counter reaches zero or below, so overlapping
        /// results report once, after the last one ends.
        /// </summary>
        private void                                        FireAnimationFinished() {
            m_animationsCount--;
            if (m_animationsCount <= 0) {
                AnimationFinished.Invoke();
            }
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so a win gets 0, 1 or 2 and a loss gets 3 to 6,
        /// since m_videos.Length is 7.
        /// </summary>
        private int                                         GetVideoId(bool success) {
            return !success ? m_randomVideo.Next(3, m_videos.Length) : m_randomVideo.Next(0, 3);
        }

        /// <summary>
        /// Plays the loss animation. A clip appears centred on the door's x.placeholder and plays
        /// fail_show, then fail_spin. It then flies to xvideoN.placeholder while shrinking from 1
        /// to 0.1 over 600 and plays fail_end at full scale. Finally an X sprite is left in
        /// xN.placeholder. silent only adds the X and returns null. With autoStart the sequence is
        /// started and tracked here and ends with FireAnimationFinished; without it, the caller
        /// must run the returned sequence.
        /// </summary>
        private AbstractIntervalAction                      PlayFail(int selectionId, int failId, bool silent, bool autoStart = true) {

            SceneObject container = m_scene.FindById<SceneObject>(string.Format(@"x{0}.placeholder", failId));

            // build X
            var x = new SpriteSceneObject(m_scene.Game, m_scene.ContentManager, Path + "_i_x1.spr");

            if (silent) {
                container.AddChild(x);
                return null;
            }

            // container is offset by random point!
            var videoContainer = m_scene.FindById<SceneObject>("container");

            // X-placeholder 
            var doorContainer = m_doorPlaceholders[selectionId];
            var xPlaceholderScene = doorContainer.FindById<SceneObject>("x.placeholder");

            // X-video 
            var xVideoPlaceholder = m_scene.FindById<SceneObject>(string.Format(@"xvideo{0}.placeholder", failId));

            var video = new VideoSceneObject(m_scene.Game, m_scene.ContentManager);
            video.VideoName = Path + "videos/fail_show.bik";
            video.VideoPlayer.Loop = false;

            // Centre of the door's X placeholder in scene coordinates: half its size plus the
            // positions of the door placeholder, the X placeholder and the shared container. The
            // origin at half the tally placeholder's size centres the clip on that point.
            var videoPos = new Vector2D(xPlaceholderScene.Model.Size.Width / 2f, xPlaceholderScene.Model.Size.Height / 2f) + doorContainer.Model.Position + xPlaceholderScene.Model.Position + videoContainer.Model.Position;
            var videoOrigin = new Vector2D(xVideoPlaceholder.Model.Size.Width / 2f, xVideoPlaceholder.Model.Size.Height / 2f);

            m_scene.AddChild(video);

            var marker = new VideoAction(video.VideoPlayer);
            // Position and origin are applied only when the sequence begins. Between the video
            // actions the clip is swapped by deinitializing, renaming and reinitializing the same
            // video object.
            marker.Beginning += () => {
                video.Model.Position = videoPos;
                video.Model.Origin = videoOrigin;
            };
            marker.Done += () => {

                video.Deinitialize();
                video.VideoName = Path + "videos/fail_spin.bik";
                video.Initialize();
            };

            var videoAction = new VideoAction(video.VideoPlayer);

            float duration = 600f;

            var pa1 = new InterpolateAction<Vector2D>().WithParameters(duration, videoPos, xVideoPlaceholder.Model.Position + videoOrigin + videoContainer.Model.Position, Vector2D.LinearInterpolation);
            var pa2 = new InterpolateAction<float>().WithParameters(duration, 1, 0.1f, MathHelper.LinearInterpolation);

            pa1.ValueChange += (v) => {
                video.Model.Position = v;
            };

            pa2.ValueChange += (v) => {
                video.Model.Scale = new Vector2D(v, v);
            };

            var videoClose = new VideoAction(video.VideoPlayer);
            videoClose.Beginning += () => {
                // Resets the 0.1 scale left by the shrink before the closing clip plays.
                video.Model.Scale = Vector2D.One;

                video.Deinitialize();
                video.VideoName = Path + "videos/fail_end.bik";
                video.Initialize();
            };

            videoClose.Done += () => {

                container.AddChild(x);

                // A new video object is made for every loss, so this one is removed and disposed
                // once the X is in place.
                m_scene.RemoveChild(video, ComponentRemoveMode.DisposeChild); 
                video.Dispose();

                // ANIMATION FINISHED!
                if(autoStart) {
                    FireAnimationFinished();
                }
            };

            var sa = new SequenceAction(marker, videoAction, new ParallelAction(pa1, pa2), videoClose);

            if(autoStart) {
                var a = new ActionActivator(m_scene.Game, sa);
                m_actvtrs.Add(a);
                a.Start();
            }

            return sa;
        }

        /// <summary>
        /// Maps a division to a target frame and plays from the current frame, or from 0 if there
        /// is none. Example: division 3 targets frame 47, so a meter stopped at 15 plays from 15
        /// until frame 47 is reached. Divisions of 10 or more target the total frame count and play
        /// to the end.
        /// </summary>
        private void                                        SetPinkometer(int division) {

            m_pinkometerTargetFrame = division < PinkometerFrames.Length ? PinkometerFrames[division] : (int)m_pinkometer.VideoPlayer.VideoDecoder.Description.TotalFrames;
            m_pinkometer.VideoPlayer.Start( m_pinkometer.VideoPlayer.CurrentFrame != null ? m_pinkometer.VideoPlayer.CurrentFrame.FrameNumber : 0 );
        }

        /// <summary>
        /// Stops every tracked activator, then disposes the sound manager and the scene. Setting
        /// m_scene to null makes pending callbacks that test it skip their work.
        /// </summary>
        public void                                         Destroy() {

            if (m_actvtrs != null) {
                foreach (var actn in m_actvtrs) {
                    actn.Stop();
                }
                m_actvtrs = null;
            }

            if(m_soundManager != null) {
                m_soundManager.Dispose();
                m_soundManager = null;
            }

            m_scene.Dispose();
            m_scene = null;
        }
    }
}

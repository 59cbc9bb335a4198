/*
 * Runs a five-round bonus mini-game in which the player picks one of five fences per round, a
 * panther walks to it and paints it, and the server's values are then revealed. Create builds the
 * shared scene, sounds and, when needed, an intro video; Start then plays the intro or restores a
 * saved round; PlayRound swaps in the round's own scene and content. A touch goes through
 * OnFenceSelected to WalkPanthera, while the server result comes in through ShowResult. Because
 * either can finish first, ShowResultInternal is called again from OnFencePainted and
 * OnWalkedBack, and it acts only once the matching flags are set. A win schedules the next round;
 * a loss runs PlayFail. Every started action is tracked in m_activators so that rounds and Destroy
 * can stop them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.State;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Input;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Plugin.Model;
using AbstractAction = Evtero.Actions.AbstractAction;
using AbstractIntervalAction = Evtero.Actions.AbstractIntervalAction;
using ActionActivator = Evtero.Actions.ActionActivator;
using SequenceAction = Evtero.Actions.SequenceAction;

namespace Plugin.MiniGame.BonusGame14
{
    public class SubGame2 : ISubGame14
    {
        /// <summary>
        /// Holds every action started through RunAction; PlayRound stops and clears them before
        /// building a round, and Destroy stops them when tearing down.
        /// </summary>
        private List<ActionActivator> m_activators = new List<ActionActivator>();
        /// <summary>
        /// Turns the highlight tween into one action per button, used only when the scene has no
        /// blinking video.
        /// </summary>
        private readonly ActionBuilder m_actionBuilder = new ActionBuilder();

        private const string Path = "bonus/subgame2/common/";
        /// <summary>
        /// Formatted with the 1-based round number; round index 2 gives "bonus/subgame2/round3/".
        /// </summary>
        private const string RoundMask = "bonus/subgame2/round{0}/";
        private const string VideosPath = "bonus/subgame2/common/videos/";
        private const int RoundsCount = 5;
        private const int ButtonsCount = 5;
        /// <summary>
        /// Takes the 1-based round number and then the 1-based button number; round index 0 with
        /// button index 4 gives "botton15.button".
        /// </summary>
        private const string ButtonMask = "botton{0}{1}.button";
        private const string ButtonPlaceholderMask = "botton{0}{1}.placeholder";
        private const string CollectMask = "collect{0}.textsprite";
        private const string CollectSelectedMask = "collectselected{0}.textsprite";
        private const string TEXT_MASK = "icon{0}.text";
        private const string TEXT_SELECTED_MASK = "icon{0}selected.text";
        private const string EyeMask = "eye{0}.placeholder";

        private SceneObject m_scene;
        private BonusLevelResponse m_result;

        private VideoSceneObject m_panther;
        private VideoSceneObject m_pantherStart;
        /// <summary>
        /// Recorded once in Create so each PlayRound can put the panther back after a walk or a
        /// run-off has moved it.
        /// </summary>
        private Vector2D m_pantherStartPosition;
        private VideoSceneObject m_fail;

        /// <summary>
        /// Each mask is formatted with round numbers 1 to 5 in PlayRound, so only the current
        /// round's set of these elements stays visible.
        /// </summary>
        private readonly string[] Masks = new[] { TEXT_MASK, TEXT_SELECTED_MASK, "round{0}.textsprite" };

        /// <summary>
        /// One reusable sprite per button; ShowAllResults attaches it under the eye placeholder of
        /// a zero-value slot, and PlayRound detaches it again.
        /// </summary>
        private SpriteSceneObject[] m_eyes;
        /// <summary>
        /// Set to null once stopped, so the null checks elsewhere mean "highlight already ended".
        /// </summary>
        private ActionActivator m_btnsHighlightActvtr;
        private Animation m_highlightAnimation;
        private readonly List<VideoSceneObject> m_videos = new List<VideoSceneObject>();

        private VideoSceneObject m_startVideo;

        private ISoundManager m_soundManager;
        /// <summary>
        /// Set when the paint clip ends; ShowResultInternal shows nothing until it is true.
        /// </summary>
        private bool m_fencePainted;
        /// <summary>
        /// True from the start of the walk sequence until winEvent ends; while true, OnRoundStarted
        /// does not restart the idle clip.
        /// </summary>
        private bool m_pantherWalking;
        /// <summary>
        /// Set when the panther is back; only then does ShowResultInternal reveal the outcome or
        /// play the fail sequence.
        /// </summary>
        private bool m_walkedBack;
        /// <summary>
        /// Restored server response; while set, Start replays the last played round and
        /// OnRoundStarted walks to the stored selection without waiting for a touch.
        /// </summary>
        private BonusLevelResponse m_recoveryResponse;
        private VideoSceneObject m_videoBlinking;

        public event Action<int> ItemSelected;
        public event Action AnimationFinished;
        public event Action<bool> ControlsEnabled;

        /// <summary>
        /// 0-based round index.
        /// </summary>
        private int m_currentRound;
        private IContentManager m_roundContentManager;
        private SceneObject m_roundScene;

        public SceneObject Scene
        {
            get { return m_scene; }
        }

        public void Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response,
                           StartParams startParams, SceneObject rootScene)
        {
            // The count of stored choices is the index of the next round; two stored choices give
            // round index 2, the third round.
            m_currentRound = response.userChoices == null
                                 ? 0
                                 : response.userChoices.Count;

            var sceneResource = contentManager.Load<SceneResource>(Path + "scene.object");

            var builder = new SceneBuilder();
            m_scene = builder.BuildScene(game, contentManager, sceneResource);

            m_soundManager = BaseSoundManager.Manager(game, StateType.MiniGame,
                                                      new PackageInfo("game14_common.zip", "bonus/round2"));

            m_panther = m_scene.FindById<VideoSceneObject>("panther_idle.video");
            m_pantherStartPosition = m_panther.Model.Position;

            // A separate video under its own placeholder plays the start clip at every round
            // start; OnRoundStarted then hides it and shows m_panther.
            m_pantherStart = new VideoSceneObject(m_scene.Game, m_scene.ContentManager, null);
            m_scene.FindById<SceneObject>("panteraidle.placeholder").AddChild(m_pantherStart);

            SetAnimation(m_pantherStart, VideosPath + "panther_start.bik", false);
            // Created once here but attached only by PlayFail, and detached again by PlayRound.
            m_fail = new VideoSceneObject(m_scene.Game, m_scene.ContentManager, null);
            m_fail.VideoName = VideosPath + "white_man.bik";
            m_fail.VideoPlayer.Loop = false;

            m_eyes = new SpriteSceneObject[ButtonsCount];
            for (var i = 0; i < ButtonsCount; i++)
            {
                m_eyes[i] = new SpriteSceneObject(m_scene.Game, m_scene.ContentManager, Path + "_i_eye.spr");
            }
            // Only the first animation in the tween file is used.
            m_highlightAnimation = m_scene.ContentManager.Load<Animation[]>(Path + "highlight_selections.tween")[0];

            // Controls are reported as disabled until PlayRound enables the round's buttons.
            ControlsEnabled.Invoke(false);

            // This reduces to "not restored, or restored with no choices yet"; in both cases the
            // intro plays, otherwise the response is kept for recovery.
            if (!startParams.IsRestored || (startParams.IsRestored && m_currentRound == 0))
            {
                var videoBig = MiniGamePlugin.CreateFullScreenVideo(Path + "videos/intro.bik", game, contentManager);
                if (Utils.IsIPad)
                {
                    // On iPad the video is shifted right by the coordinate system's left edge.
                    videoBig.Model.Position = new Vector2D(videoBig.Model.Position.X + Utils.CoordinateSystem.Left,
                                                           videoBig.Model.Position.Y);
                }
                // Stopped and Done both switch from the intro sound to looping background music,
                // so either ending leaves the music running; Done also hides the video.
                videoBig.VideoPlayer.Started += () => m_soundManager.Play("start_bonus");
                videoBig.VideoPlayer.Stopped += () =>
                    {
                        m_soundManager.Stop("start_bonus");
                        m_soundManager.Play("bg_music", true);
                    };
                videoBig.VideoPlayer.Done += () =>
                    {
                        Utils.SetVisibility(videoBig, false);
                        m_soundManager.Stop("start_bonus");
                        m_soundManager.Play("bg_music", true);
                    };
                Utils.BuildButton(videoBig);
                // Tapping the intro finishes it early, which leads to the same round start as
                // letting it end.
                videoBig.TouchUp += (o, touch, upTouch) => videoBig.VideoPlayer.Finish();
                // The origin is offset by the root scene position so the full-screen video lines
                // up with the root.
                videoBig.Model.Origin = videoBig.Model.Origin + rootScene.Model.Position;
                // Kept until Start plays it; GetStartVideo hands it out to callers until then.
                m_startVideo = videoBig;
            }
            else
            {
                m_recoveryResponse = response;
            }
            // The amount is truncated to int for the total-win label.
            SetTotalWin((int) response.amount);
        }

        public void Start()
        {
            // There are three ways in: intro, then round; recovery replay; or a direct round
            // start.
            if (m_startVideo != null)
            {
                m_startVideo.VideoPlayer.Start();
                // The first round starts only when the intro is done, whether by finishing or by a
                // tap.
                m_startVideo.VideoPlayer.Done += () => PlayRound(m_currentRound);
                // Cleared so that a second Start does not replay the intro and GetStartVideo
                // returns null.
                m_startVideo = null;
            }
            else if (m_recoveryResponse != null)
            {
                // m_currentRound counts choices already made, so the last played round is one
                // less; with 3 choices it replays round index 2 to show the stored selection
                // there. A count of 0 takes the intro path instead, so this never gets -1.
                PlayRound(m_currentRound - 1);
                // PlayRound has just enabled the buttons; they are turned off again because the
                // restored walk plays without input.
                EnableControls(false);
                m_soundManager.Play("bg_music", true);
            }
            else
            {
                PlayRound(m_currentRound);
            }
        }

        public string GetContentPath()
        {
            return Path;
        }

        /// <summary>
        /// Reloads the clip by deinitializing, renaming and reinitializing it, then sizes the model
        /// to the decoded frame. The mirrored origin used for walking back depends on that width.
        /// </summary>
        private bool SetAnimation(VideoSceneObject video, string anim, bool loop)
        {
            video.Deinitialize();
            video.VideoName = anim;
            video.Initialize();
            video.VideoPlayer.Loop = loop;
            if (video.VideoPlayer.VideoDecoder != null)
            {
                video.Model.Size = new Size((int) video.VideoPlayer.VideoDecoder.Description.FrameWidth,
                                            (int) video.VideoPlayer.VideoDecoder.Description.FrameHeight);
            }
            return m_panther.VideoPlayer.VideoDecoder != null;
        }

        /// <summary>
        /// For every button except the selected one, this sets the button's layout state to 1 and
        /// shows either the value text (value above 0) or the collect marker plus an eye sprite. It
        /// then raises AnimationFinished. values is indexed by button and needs at least five
        /// entries; with values [0, 50, 0, 20, 10] and selection 1, buttons 0 and 2 get eyes while
        /// 3 and 4 show numbers.
        /// </summary>
        private void ShowAllResults(int selectionId, List<int> values)
        {
            if (m_scene == null)
            {
                return;
            }

            for (var i = 0; i < ButtonsCount; i++)
            {
                if (i != selectionId)
                {
                    m_scene.FindById<StackedButton>(string.Format(ButtonMask, m_currentRound + 1, i + 1)).
                        Layout.CurrentState = 1;
                    var value = values[i];
                    if (value > 0)
                    {
                        var text = m_scene.FindById<TextSceneObject>(string.Format(TEXT_MASK, i + 1));
                        text.Visible = true;
                        text.Text = value.ToString();
                    }
                    else
                    {
                        m_scene.FindById<SceneObject>(string.Format(CollectMask, i + 1)).Visible = true;
                        var eyeLocator = m_scene.FindById<SceneObject>(string.Format(EyeMask, i + 1));
                        var eye = m_eyes[i];
                        eyeLocator.AddChild(eye);
                    }
                }
            }

           AnimationFinished.Invoke();
        }

        /// <summary>
        /// Registers the activator before starting it, so PlayRound and Destroy can stop it.
        /// </summary>
        private void RunAction(AbstractAction action)
        {
            var activator = new ActionActivator(m_scene.Game, action);
            m_activators.Add(activator);
            activator.Start();
        }

        /// <summary>
        /// Called from ShowResult, OnFencePainted and OnWalkedBack, because the server result and
        /// the panther animation finish in either order. The reveal branch runs only once both
        /// flags are set.
        /// </summary>
        private void ShowResultInternal(BonusLevelResponse response)
        {
            // Until the paint clip ends, nothing is shown; OnFencePainted calls back in later.
            if (m_scene == null || !m_fencePainted)
            {
                return;
            }
            var fence = response.userSelection;
            var values = response.icons;
            // A selection beyond the icon list is clamped to the last icon; selection 7 with 5
            // icons uses index 4.
            if (fence >= values.Count)
                fence = values.Count - 1;
            // During recovery the selection is treated as a win whatever its value.
            var hasWin = m_recoveryResponse != null || values[fence] > 0;
            if (hasWin)
            {
                var text = m_scene.FindById<TextSceneObject>(string.Format(TEXT_SELECTED_MASK, fence + 1));
                text.Visible = true;
                text.Text = StringFormater.StringSeparatedByCommaFromNumber(values[fence]);
            }
            if (m_walkedBack)
            {
                if (!hasWin)
                {
                    PlayFail(fence);
                }
                else
                {
                    ShowAllResults(fence, values);
                    // The next round is scheduled 2000 after the reveal unless this was round
                    // index 4, the last; round 3 leads to round 4, and round 4 schedules nothing.
                    if (m_currentRound < RoundsCount - 1)
                    {
                        var delay = new EmptyAction();
                        delay.Duration = 2000;
                        delay.Done += () => PlayRound(m_currentRound + 1);
                        RunAction(delay);
                    }
                }
            }
            // The total is refreshed on every call, including the early calls made before the
            // reveal.
            SetTotalWin((int)response.amount);
        }

        public void ShowResult(BonusLevelResponse response, int localSelection)
        {
            // The response is stored so that OnFencePainted, OnWalkedBack and OnRunnedOut can use
            // it later.
            m_result = response;
            ShowResultInternal(response);
        }

        /// <summary>
        /// Runs when the fail run-off ends and reveals the other buttons from the stored result.
        /// </summary>
        private void OnRunnedOut()
        {
            ShowAllResults(m_result.userSelection, m_result.icons);
        }

        /// <summary>
        /// Plays the fail video at the chosen fence's eye placeholder. In parallel, a 2500 delay
        /// shows that fence's selected collect marker. The mirrored panther then runs left with the
        /// run clip for 2000, and OnRunnedOut reveals the rest. No further round is scheduled on
        /// this path.
        /// </summary>
        private void PlayFail(int fence)
        {
            if (m_scene == null)
            {
                return;
            }

            // The placeholder id uses the 1-based fence; fence 2 gives "3eye.placeholder".
            m_scene.FindById<SceneObject>(string.Format("{0}eye.placeholder", fence + 1)).AddChild(m_fail);
            m_fail.VideoPlayer.Start();
            var failAction = new VideoAction(m_fail.VideoPlayer);
            var delay = new EmptyAction();
            delay.Duration = 2500;
            delay.Done += () => Utils.SetVisibility(
                m_scene.FindById<SceneObject>(string.Format(CollectSelectedMask, fence + 1)), true);
            var panther = m_panther;
            var walkAction = new VideoAction(panther.VideoPlayer);
            walkAction.Beginning += () =>
                SetAnimation(panther, VideosPath + "panther_run.bik", true);
            // An origin at the clip width with x scale -1 flips the panther horizontally in place;
            // Done restores both values.
            walkAction.Beginning += () => panther.Model.Origin = new Vector2D(m_panther.Model.Size.Width, 0);
            walkAction.Beginning += () => panther.Model.Scale = new Vector2D(-1, 1);
            walkAction.Done += () => panther.Model.Origin = Vector2D.Zero;
            walkAction.Done += () => panther.Model.Scale = Vector2D.One;
            var background = m_scene.FindById<SceneObject>("bg.sprite");
            // The panther moves left by the background width; with a width of 1024 starting at
            // x=600, it ends at x=-424.
            var walk = new InterpolateAction<Vector2D>().WithParameters(2000, panther.Model.Position,
                                panther.Model.Position - new Vector2D(background.Model.Size.Width, 0),
                                Vector2D.LinearInterpolation);
            walk.ValueChange += v => panther.Model.Position = v;
            AbstractIntervalAction walkAndWin = new TimedAction(
                new ParallelAction(walkAction, walk), 2000);
            walkAndWin.Done += OnRunnedOut;
            var a = new SequenceAction(new ParallelAction(failAction, delay), walkAndWin);
            RunAction(a);
        }

        /// <summary>
        /// Looks up the five buttons in the current round scene, so this is only valid after
        /// PlayRound has built it.
        /// </summary>
        private void EnableControls(bool enable)
        {
            for (var i = 0; i < ButtonsCount; i++)
            {
                var button = m_roundScene.FindById<SceneObject>(string.Format(ButtonMask, m_currentRound + 1, i + 1));
                button.IsTouchable = enable;
            }
            ControlsEnabled.Invoke(enable);
        }


        /// <summary>
        /// Builds a fresh popup scene with looping man and panther videos and swaps the background
        /// music for the win music. It returns null after Destroy.
        /// </summary>
        public SceneObject GetWinningPopup()
        {
            if (m_scene == null)
            {
                return null;
            }

            var game = m_scene.Game;
            var contentManager = m_scene.ContentManager;
            var resource = contentManager.Load<SceneResource>("bonus/popups/scene.object");
            var builder = new SceneBuilder();
            var scene = builder.BuildScene(game, contentManager, resource);

            var man = new VideoSceneObject(game, contentManager, null);
            man.VideoName = VideosPath + "win_popup_man.bik";
            man.Initialize();
            man.VideoPlayer.Loop = true;
            var panther = new VideoSceneObject(game, contentManager, null);
            panther.VideoName = VideosPath + "win_popup_panther.bik";
            panther.Initialize();
            panther.VideoPlayer.Loop = true;

            scene.FindById<SceneObject>("man2.placeholder").AddChild(man);
            scene.FindById<SceneObject>("panther2.placeholder").AddChild(panther);

            man.VideoPlayer.Start();
            panther.VideoPlayer.Start();
            m_soundManager.Stop("bg_music");
            m_soundManager.Play("general_win", true);
            return scene;
        }

        public VideoSceneObject GetStartVideo()
        {
            return m_startVideo;
        }

        /// <summary>
        /// Tears down the previous round in this order: stop the running actions, dispose its
        /// content manager, then detach and dispose its scene. It then builds the new round from
        /// its own content manager layered on the shared one, and resets the per-round state.
        /// </summary>
        private void PlayRound(int round)
        {
            foreach (var activator in m_activators)
            {
                activator.Stop();
            }
            m_activators.Clear();

            if (m_roundContentManager != null)
            {
                m_roundContentManager.Dispose();
            }
            if (m_roundScene != null)
            {
                m_roundScene.SceneParent.RemoveChild(m_roundScene);
                m_roundScene.Dispose();
            }

            // Set before anything else reads it, because EnableControls and the button ids below
            // format with m_currentRound.
            m_currentRound = round;

            var scene = m_scene;
            var game = scene.Game;
            m_roundContentManager = CompositeContentManager.Build(game, scene.ContentManager, "game14");
            // Round index 0 loads from the "round1" folder.
            var path = string.Format(RoundMask, round + 1);
            var sceneResource = m_roundContentManager.Load<SceneResource>(path + "scene.object");

            var builder = new SceneBuilder();
            m_roundScene = builder.BuildScene(game, m_roundContentManager, sceneResource);
            scene.FindById<SceneObject>("scene.placeholder").AddChild(m_roundScene);

            // Clearing the flags and m_result makes a late result or callback from the old round
            // unable to reveal in this one.
            m_fencePainted = false;
            m_walkedBack = false;
            m_result = null;
            // For round index 2, only the elements numbered 3 stay visible and the others are
            // hidden.
            for (var i = 0; i < RoundsCount; i++)
            {
                var visibilityValue = round == i;
                foreach (var mask in Masks)
                {
                    scene.FindById<DrawableGameComponent>(string.Format(mask, i + 1)).Visible = visibilityValue;
                }
            }

            var actions = new List<AbstractIntervalAction>(ButtonsCount);
            // If the shared scene has a blinking video, it becomes the highlight; otherwise each
            // button gets a tween on its pressed layer.
            m_videoBlinking = scene.FindById<VideoSceneObject>("blinking.video");
            for (var i = 0; i < ButtonsCount; i++)
            {
                var fence = m_roundScene.FindById<AbstractButton>(string.Format(ButtonMask, round + 1, i + 1));
                // Copied so each closure keeps its own button index rather than the loop variable.
                var index = i;
                fence.Up += (b, t1, t2) => OnFenceSelected(index);
                // Pressing any button stops the highlight at once, before the Up that selects it.
                fence.StateChanged += (button, down) =>
                    {
                        if (down && m_btnsHighlightActvtr != null)
                        {
                            StopBlinkingAnimation();
                        }
                    };
                if (m_videoBlinking == null)
                {
                    // Layout component 3 of the StackedButton is taken as the pressed-state layer;
                    // the cast requires every button to be a StackedButton.
                    var statePressed = (SceneObject)((StackedButton)fence).Layout.GetComponent(3);
                    // The color is saved so Done can undo the tween; Done also hides the pressed
                    // layer unless the button is held down.
                    var colorOld = statePressed.Model.Color.ARGB;
                    var action = m_actionBuilder.BuildAction(statePressed, m_highlightAnimation);
                    action.Beginning += () => Utils.SetVisibility(statePressed, true);
                    action.Done += () =>
                        {
                            statePressed.Model.Color = new Color(colorOld);
                            if (statePressed.Visible && !fence.Down)
                            {
                                statePressed.Visible = false;
                            }
                        };
                    actions.Add(action);
                }
                scene.FindById<SceneObject>(string.Format(CollectMask, i + 1)).Visible = false;
                scene.FindById<SceneObject>(string.Format(CollectSelectedMask, i + 1)).Visible = false;
                scene.FindById<SceneObject>(string.Format(TEXT_MASK, i + 1)).Visible = false;
                scene.FindById<SceneObject>(string.Format(TEXT_SELECTED_MASK, i + 1)).Visible = false;
            }

            if (m_videoBlinking != null)
            {
                m_videoBlinking.VideoPlayer.Loop = false;
                // The blinking video runs three times, not looped.
                m_btnsHighlightActvtr = new ActionActivator(game,
                                                            new RepeatAction(
                                                                new VideoAction(m_videoBlinking.VideoPlayer), 3));
            }
            else
            {
                // All button tweens run together as one highlight.
                m_btnsHighlightActvtr = new ActionActivator(game, new ParallelAction(actions));
            }
            // The start clip shows first and the idle panther stays hidden until OnRoundStarted
            // swaps them.
            m_pantherStart.Visible = true;
            m_panther.Visible = false;

            EnableControls(true);

            var videoAction = new VideoAction(m_pantherStart.VideoPlayer);
            videoAction.Done += OnRoundStarted;

            // Undoes any move or mirroring left from the previous round's walk or run-off.
            m_panther.Model.Position = m_pantherStartPosition;
            m_panther.Model.Origin = Vector2D.Zero;
            m_panther.Model.Scale = Vector2D.One;
            // Detaches the fail video and the eye sprites attached in the previous round.
            if (m_fail.Parent != null)
            {
                m_fail.SceneParent.RemoveChild(m_fail);
            }
            for (var i = 0; i < ButtonsCount; i++)
            {
                var eye = m_eyes[i];
                if (eye.Parent != null)
                {
                    eye.SceneParent.RemoveChild(eye);
                }
            }

            // OnRoundStarted runs when this start clip is done.
            RunAction(videoAction);
        }

        /// <summary>
        /// Swaps the start clip for the panther, restarts idle unless a walk is running, and shows
        /// the tutorial arrows in the first round. It then either replays the restored choice or
        /// starts the highlight.
        /// </summary>
        private void OnRoundStarted()
        {
            m_pantherStart.Visible = false;
            m_panther.Visible = true;
            if (!m_pantherWalking)
            {
                // The idle clip loops normally and plays once during recovery.
                SetAnimation(m_panther, Path + "panther_idle.bik", m_recoveryResponse == null);
                m_panther.VideoPlayer.Start();
            }

            if (m_currentRound == 0)
            {
                for (var i = 0; i < ButtonsCount; i++)
                {
                    var arrowVideo = new VideoSceneObject(m_roundScene.Game, m_roundScene.ContentManager, null);
                    arrowVideo.VideoName = VideosPath + "arrow.bik";
                    var arrowLocator = m_roundScene.FindById<SceneObject>(string.Format("arrow{0}.video", i + 1));
                    arrowVideo.VideoPlayer.Loop = false;
                    arrowLocator.AddChild(arrowVideo);
                    // Each arrow removes and disposes itself after a single play.
                    arrowVideo.VideoPlayer.Done += () =>
                        {
                            arrowVideo.Visible = false;
                            arrowLocator.RemoveChild(arrowVideo);
                            arrowVideo.Dispose();
                        };
                    arrowVideo.VideoPlayer.Start();
                }
            }

            // The stored selection is walked and its response applied, then cleared so later
            // rounds wait for touches again.
            if (m_recoveryResponse != null)
            {
                WalkPanthera(m_recoveryResponse.userSelection);
                ShowResult(m_recoveryResponse, m_recoveryResponse.userSelection);
                m_recoveryResponse = null;
            }
            else if (m_btnsHighlightActvtr != null && !m_btnsHighlightActvtr.Started)
            {
                m_btnsHighlightActvtr.Start();
            }
        }

        private void OnFencePainted()
        {
            m_fencePainted = true;
            // If no result is in yet, ShowResult finishes the job later; the sound plays only when
            // a result is present here.
            if (m_result == null && m_recoveryResponse == null)
            {
                return;
            }
            ShowResultInternal(m_result);
            // The win or lose sound follows levelAmount.
            m_soundManager.Play(m_result.levelAmount != 0 ? "item_win" : "item_lose");
        }

        private void OnWalkedBack()
        {
            m_walkedBack = true;
            // Reveals now if the result is already in; otherwise ShowResult does it when the
            // result arrives.
            if (m_result != null || m_recoveryResponse != null)
            {
                ShowResultInternal(m_result);
            }
        }

        [SuppressMessage("Gendarme.Rules.Maintainability", "AvoidUnnecessarySpecializationRule")]
        private void OnFenceSelected(int fence)
        {
            ItemSelected.Invoke(fence);
            WalkPanthera(fence);
            StopBlinkingAnimation();
        }

        /// <summary>
        /// Calling this twice is harmless, because both fields are nulled after use.
        /// </summary>
        private void StopBlinkingAnimation()
        {
            if (m_btnsHighlightActvtr != null)
            {
                m_btnsHighlightActvtr.End();
                m_btnsHighlightActvtr = null;
            }
            if (m_videoBlinking != null)
            {
                m_videoBlinking.Dispose();
                m_videoBlinking = null;
            }
        }

        /// <summary>
        /// Builds one sequence on the panther's player: walk to the fence, paint, walk back
        /// mirrored, winEvent, idle. Fence 0 skips both walks, so fence 0 plays paint, winEvent,
        /// idle, and fence 3 plays walk_4, paint_4, walk_4 back, winEvent, idle.
        /// </summary>
        private void WalkPanthera(int fence)
        {
            if (m_scene == null)
            {
                return;
            }

            EnableControls(false);

            if (m_currentRound == 0)
            {
                for (var i = 0; i < ButtonsCount; i++)
                {
                    m_scene.FindById<SceneObject>(string.Format("arrow{0}.video", i + 1)).Visible = false;
                }
            }

            bool needsWalk = fence > 0;
            AbstractIntervalAction walkToFenceAction = null;
            if (needsWalk)
            {
                walkToFenceAction = new VideoAction(m_panther.VideoPlayer);
                walkToFenceAction.Beginning += () =>
                    SetAnimation(m_panther, VideosPath + string.Format("panther_walk_{0}.bik", fence + 1), false);
            }
            var paintAction = new VideoAction(m_panther.VideoPlayer);
            paintAction.Beginning += () =>
                {
                    SetAnimation(m_panther, VideosPath + string.Format("panther_paint_{0}.bik", fence + 1), false);
                    var fenceVideo = new VideoSceneObject(m_scene.Game, m_scene.ContentManager, null);
                    // The fence clip uses the 0-based round and 1-based fence, so round 1, fence 2
                    // gives "fence_1_3.bik", while the placeholder is "botton23.placeholder".
                    fenceVideo.VideoName = VideosPath + string.Format("fence_{0}_{1}", m_currentRound, fence + 1) + ".bik";
                    var placeholder = m_scene.FindById<SceneObject>(string.Format(ButtonPlaceholderMask,
                                                                                  m_currentRound + 1, fence + 1));
                    placeholder.AddChild(fenceVideo);
                    fenceVideo.VideoPlayer.Loop = false;
                    fenceVideo.VideoPlayer.Start();
                    m_videos.Add(fenceVideo);
                };
            // Painting done sets m_fencePainted and may show the selected value.
            paintAction.Done += OnFencePainted;


            AbstractIntervalAction walkBackAction = null;
            if (needsWalk)
            {
                walkBackAction = new VideoAction(m_panther.VideoPlayer);
                walkBackAction.Beginning += () =>
                    {
                        SetAnimation(m_panther,
                                     VideosPath + string.Format("panther_walk_{0}.bik", fence + 1), false);
                        m_panther.Model.Origin = new Vector2D(m_panther.Model.Size.Width, 0);
                        m_panther.Model.Scale = new Vector2D(-1, 1);
                    };
                walkBackAction.Done += () =>
                    {
                        m_panther.Model.Origin = Vector2D.Zero;
                        m_panther.Model.Scale = Vector2D.One;
                    };
            }

            var winEvent = new VideoAction(m_panther.VideoPlayer);
            winEvent.Beginning += () =>
                {
                    // Without a walk back, OnWalkedBack waits 400 on the game thread's
                    // synchronization context; otherwise it runs as soon as winEvent begins.
                    if (!needsWalk)
                        Utils.BuildDelayedAction(OnWalkedBack, 400, m_scene.Game.Platform.GameThreadEnvironment.SynchronizationContext, null);
                    else
                        OnWalkedBack();
                    SetAnimation(m_panther, VideosPath + "panther_idle_2.bik", false);
                };
            var idleAction = new VideoAction(m_panther.VideoPlayer);
            // Captured when the sequence is built, because OnRoundStarted clears
            // m_recoveryResponse right after starting a restored walk; the final idle loops only
            // when the sequence was built during recovery.
            var isLoop = m_recoveryResponse == null;
            idleAction.Beginning += () => SetAnimation(m_panther, Path + "panther_idle.bik", !isLoop);
            var action = needsWalk
                             ? new SequenceAction(walkToFenceAction, paintAction, walkBackAction, winEvent, idleAction)
                             : new SequenceAction(paintAction, winEvent, idleAction);
            // m_pantherWalking covers the span from the first step through winEvent, which stops
            // OnRoundStarted from overriding the clip.
            action.Beginning += () => m_pantherWalking = true;
            winEvent.Done += () => m_pantherWalking = false;

            RunAction(action);
        }

        /// <summary>
        /// Does nothing after Destroy, because m_scene is null then.
        /// </summary>
        private void SetTotalWin(int total)
        {
            if (m_scene == null)
            {
                return;
            }
            m_scene.FindById<TextSceneObject>("totalwin.text").Text = StringFormater.StringSeparatedByCommaFromNumber(total);
        }

        /// <summary>
        /// Returns a fixed 3000 whatever the round or win.
        /// </summary>
        public double GetWinningPopupDelay()
        {
            return 3000;
        }

        /// <summary>
        /// Stops all actions, then disposes the sound manager, the round scene, the round content
        /// manager, the shared scene and the blinking video. Nulling m_scene makes the
        /// scene-guarded methods return early if late callbacks arrive.
        /// </summary>
        public void Destroy()
        {
            foreach (var activator in m_activators)
            {
                activator.Stop();
            }
            m_activators = null;
            if (m_soundManager != null)
            {
                m_soundManager.Dispose();
                m_soundManager = null;
            }
            if (m_roundScene != null)
            {
                m_roundScene.Dispose();
                m_roundScene = null;
            }
            if (m_roundContentManager != null)
            {
                m_roundContentManager.Dispose();
                m_roundContentManager = null;
            }
            m_scene.Dispose();
            m_scene = null;
            if (m_videoBlinking != null)
            {
                m_videoBlinking.Dispose();
                m_videoBlinking = null;
            }
        }
    }
}

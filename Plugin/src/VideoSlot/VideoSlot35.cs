/*
 * Drives slot 35's video-slot plugin. It rotates through batches of streamed reel-spin sounds and
 * adds overlays for reels stacked with icon id 2. When a spin result carries random wilds, it
 * plays a smoke and flipping-wild sequence before the reels stop: StopSpin builds paths from the
 * result grid, wraps a FlippingWildSceneObject per path in actions and runs them through the
 * executor. Only when that run ends does the base StopSpin execute. Overlays added along the way
 * are tracked in m_objectsToRemove, then detached and disposed on entering any state but Init, or
 * on Destroy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Executor;
using Evtero;
using Evtero.Actions;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.VideoSlot
{
    internal class VideoSlot35 : VideoSlotPlugin
    {
        /// <summary>
        /// Counts spins in the current sound batch. It goes up on each entry to the Spin state and
        /// restarts once it has reached SpinsSoundMax.
        /// </summary>
        private int m_spinSoundsCounter;

        /// <summary>
        /// Index of the current spin-sound batch, cycling 0, 1, 2 and substituted into
        /// SpinSoundPattern.
        /// </summary>
        private int m_currentSpinBatchSound;
        const string SpinSoundPattern = "ReelSpin{0}";
        const int SpinsSoundMax = 30;

        /// <summary>
        /// The streamed spin sound for the current batch. It is paused between spins and resumed by
        /// PlaySpinSpund, then disposed and nulled when a new batch starts, so the next play
        /// creates the next batch's sound.
        /// </summary>
        private AbstractPlayer m_spinsSound;

        private SceneObject m_freeSpinsBgScene;

        protected MiniGameExecute m_executor;

        /// <summary>
        /// Smoke scene of the random-wild sequence in progress. It is set in StopSpin and nulled in
        /// OnSlotStopped, and Pause and OnSlotStopped test it before touching the free-spins song.
        /// </summary>
        private SceneObject m_fogScene;

        public VideoSlot35(GameService gameService, UserSettings userSettings, GameSession gameSession):base(35, gameService, userSettings, gameSession, true)
        {          
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            // Built after base.Create from slot/stateMachineExecutor.xml in the plugin content;
            // StopSpin needs it to run random-wild spins.
            m_executor = new MiniGameExecute(m_contentManager.OpenStream("slot/stateMachineExecutor.xml"));
        }

        protected override void FixSlotPositionForIpad(Slot slot)
        {
            if (slot.Scene != null)
            {
                // Shifts the slot scene 36 units further along Y and keeps X.
                slot.Scene.Model.Position = new Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 36);
            }
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot35(game, commonContentManager);
        }

        protected override void PlaySpinSpund()
        {
            // The sound is created lazily for the current batch. A null result from the sound
            // manager leaves the spin silent.
            if (m_spinsSound == null)
            {
                m_spinsSound = m_soundManager.CreateStreamedSound(string.Format(SpinSoundPattern, m_currentSpinBatchSound));
            }
            if (m_spinsSound != null)
            {
                // A paused stream is resumed so it continues where the previous spin stopped
                // instead of restarting.
                if (m_spinsSound.State == PlayerState.Paused)
                {
                    m_spinsSound.Resume();
                }
                else
                {
                    m_spinsSound.Play();
                }
            }
        }

        protected override void OnSlotStopped()
        {
            if (m_spinsSound != null) m_spinsSound.Pause();
            base.OnSlotStopped();
            // This is true only after the last spin of a batch. The 30th spin sets the counter to
            // 30, and the 31st resets it before counting, so the station-change sound plays once
            // per batch.
            if (m_spinSoundsCounter == SpinsSoundMax)
            {
                m_soundManager.PlayStreamedSound("StationChange" + StaticRandom.Instance.Next(1, 3), false);
            }
            if (m_fogScene != null)
            {
                // Ends the random-wild sequence: the smoke returns to "default", the free-spins
                // song paused in StopSpin resumes, and the reference is dropped. The scene stays
                // in m_objectsToRemove until the next clear.
                m_fogScene.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
                if (_freeSpinsLoopingSong != null)
                {
                    _freeSpinsLoopingSong.Resume();
                }
                m_fogScene = null;
            }
        }

        public override void Pause(bool pause)
        {
            base.Pause(pause);
            // The free-spins song is paused here only while a random-wild sequence runs, matching
            // the resume in OnSlotStopped.
            if (m_fogScene != null)
            {
                if (_freeSpinsLoopingSong != null)
                {
                    _freeSpinsLoopingSong.Pause();
                }               
            }
            if (m_spinsSound != null) m_spinsSound.Pause();
        }

        protected override void OnFreeSpinsPopupClosed()
        {
            if (m_slot != null)
            {
                m_slot.ClearLines();
            }
            base.OnFreeSpinsPopupClosed();
        }

        /// <summary>
        /// Holds each overlay built at runtime (stacked wild, smoke, flipping objects, stamped
        /// wilds) so ClearWildFlippingObjects can detach and dispose it.
        /// </summary>
        private readonly List<SceneObject> m_objectsToRemove = new List<SceneObject>();

        protected override void OnReelStopped(int reelIndex)
        {
            var reelSceneObject = m_slot.ReelsSceneObjects[reelIndex];
            // One distinct icon with id 2 means the whole visible reel shows it. A stackedwild
            // overlay is then attached to that reel and started.
            var reelIcons = reelSceneObject.DisplayedIcons.Distinct().ToList();
            if (reelIcons.Count == 1 )
            {
                if (reelIcons.FirstOrDefault() == 2)
                {
                    var aditionalObject = BuildAditionalScene("stackedwild");
                    reelSceneObject.AddChild(aditionalObject);
                    m_objectsToRemove.Add(aditionalObject);
                    aditionalObject.StateMachine.PostEvent(new ParamEvent<FastString>("anim"));
                }
            }
        }

        protected override void StopSpin(SpinGameResponse spinResult, bool force)
        { 
            if (spinResult != null && spinResult.spinResult.randomWilds)
            {
                // The smoke scene is parented to smoke.placeholder and tracked for cleanup before
                // the executor runs on it.
                SceneObject fogPlaceHolder = m_scene.FindById<SceneObject>("smoke.placeholder");
                m_fogScene = BuildAditionalScene("smoke");
                fogPlaceHolder.AddChild(m_fogScene);
                m_objectsToRemove.Add(m_fogScene);

                var message = new RoundMessage();
                // The flipping actions reach the executor as one SequenceAction named
                // WildFlippingAction, so the paths play one after the other.
                message.DynamicActions.Add("WildFlippingAction", new SequenceAction(BuildFlippingAnimation(spinResult.spinResult)));
                // The real stop is deferred to this handler. It cleans up the executor and calls
                // base.StopSpin once the flippingWildAnim run has ended.
                m_executor.OnExecuteEnded += (sender, args) =>
                {
                    m_executor.CleanUp(false);
                    base.StopSpin(spinResult,force);
                };
                m_executor.Execute(m_fogScene, "flippingWildAnim", message);
                if (_freeSpinsLoopingSong != null)
                {
					_freeSpinsLoopingSong.Pause ();
                }
            }
            else
            {
                base.StopSpin(spinResult, force);
            }
        }

        private List<AbstractIntervalAction> BuildFlippingAnimation(SpinResult spinResult)
        {
            var resultList = new List<AbstractIntervalAction>();
            // viewReels is indexed by row first, then by reel: i runs over the IconsCount rows and
            // j over the ReelsCount columns.
            var reels = spinResult.viewReels;
            List<Node> WildList = new List<Node>();
            List<Node> AntiWildList = new List<Node>();
            for (int i = 0; i < Slot.IconsCount; i++)
            {
                for (int j = 0; j < Slot.ReelsCount; j++)
                {
                    if (reels[i][j] == 2)
                    {
                        // Cells are split by checkerboard parity. Row 1, column 1 sums to 2 and
                        // joins WildList, while row 0, column 1 sums to 1 and joins AntiWildList.
                        // Nodes keep the column as X and the row as Y.
                        if ((i+j) % 2 == 0)
                        {
                            WildList.Add(new Node(j, i,true));
                        }
                        else
                        {
                            AntiWildList.Add(new Node(j, i, true));
                        }
                    }
                }
            }
            // Each parity group gets its own path, and an empty path adds no action. The result
            // therefore holds zero, one or two actions, with the white path first.
            FlippingPathFinder generator = new FlippingPathFinder();
            var blackList = generator.CalculateFlippingPath(AntiWildList);
            var whiteList = generator.CalculateFlippingPath(WildList);
            if (whiteList.Count > 0) 
            {
                var flippingWildAnimation = CreateFlippingWildAnimation(whiteList);
                resultList.Add(new FlippingWildAction(whiteList,flippingWildAnimation));                
            }
            if (blackList.Count > 0)
            {
                var flippingWildAnimation = CreateFlippingWildAnimation(blackList);
                resultList.Add(new FlippingWildAction(blackList, flippingWildAnimation));                 
            }
            // The loop starts at index 1, so only a second action, present when both paths exist,
            // plays a flipping_wild sound as it begins.
            for (int i = 1; i < resultList.Count; i++)
            {
                resultList[i].Beginning += () => m_soundManager.PlayStreamedSound("flipping_wild" + StaticRandom.Instance.Next(1, 4), false);
            }
            return resultList;
        }

        protected override void OnFreeSpinsStarted()
        {
            // OnFreeSpinsFinished removes and disposes this same instance, so it needs this method
            // to have run first.
            SceneObject freeSpinsSceneHolder = m_scene.FindById<SceneObject>("freespins.placeholder");
            m_freeSpinsBgScene = BuildFreeSpinsBgScene();
            freeSpinsSceneHolder.AddChild(m_freeSpinsBgScene);
            base.OnFreeSpinsStarted();
        }

        protected override void OnFreeSpinsFinished()
        {
            SceneObject freeSpinsSceneHolder = m_scene.FindById<SceneObject>("freespins.placeholder");
            freeSpinsSceneHolder.RemoveChild(m_freeSpinsBgScene);
            m_freeSpinsBgScene.Dispose();
            base.OnFreeSpinsFinished();
        }

        protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            // Every state except Init clears the previous round's overlays, so they stay visible
            // until the plugin moves on.
            if (videoSlotPluginState != VideoSlotPluginState.Init)
            {
                ClearWildFlippingObjects();
            }
            if (videoSlotPluginState == VideoSlotPluginState.Spin)
            {
                // The batch rolls over on entering Spin. After SpinsSoundMax spins the counter
                // restarts, the batch index advances and wraps after 2, and the old sound is
                // disposed so PlaySpinSpund builds the next batch's stream.
                if (m_spinSoundsCounter >= SpinsSoundMax)
                {
                    m_spinSoundsCounter = 0;
                    m_currentSpinBatchSound++;
                    if (m_currentSpinBatchSound >= 3)
                    {
                        m_currentSpinBatchSound = 0;
                    }
                    if (m_spinsSound != null)
                    {
                        m_spinsSound.Dispose();
                        m_spinsSound = null;
                    }

                }
                m_spinSoundsCounter++;
            }
            base.OnEnterState(videoSlotPluginState);
        }

        private SceneObject BuildFreeSpinsBgScene()
        {
            var builder = new SceneBuilder(m_game, m_contentManager);
            var recource = m_contentManager.Load<SceneResource>("slot_addition/scene2.object");
            var scene = builder.BuildSceneObject<SceneObject>("root", recource);
            scene.Model.Position = Vector2D.Zero;
            scene.Id = "freeSpinsBgScene";
            return scene;
        }

        private FlippingWildSceneObject CreateFlippingWildAnimation(List<Node> path)
        {
            var container = Scene.FindById<SceneObject>("container");
            var sceneFlip = BuildAditionalScene("flip");
            var sceneWild = BuildAditionalScene("wild");
            // The path needs at least two nodes. The object is sized to and centred on path[1]'s
            // cell, and it starts in path[0]'s InitState.
            var initNode = path[0];
            var targetNode = path[1];
            // Placeholder ids are one-based, row then column, so a node with X = 2 and Y = 0 maps
            // to slot13.placeholder.
            var targetModel = m_scene.FindById<SceneObject>(string.Format("slot{0}{1}.placeholder", targetNode.Y + 1, targetNode.X + 1)).Model;
            var flipingWild = new FlippingWildSceneObject(m_game, m_contentManager, sceneWild, sceneFlip, path[0].InitState);
            flipingWild.Offset = CalculateWildAnimationOffset();
            targetModel.Position = new Vector2D(targetModel.Position.X, targetModel.Position.Y);
            // The cell centre is its position minus its origin plus half its size. The flipping
            // object is then placed so its own centre lands there.
            Vector2D centerPosition = targetModel.Position - new Vector2D(targetModel.Origin) + new Vector2D(targetModel.Size.Width * 0.5f, targetModel.Size.Height * 0.5f);
            flipingWild.Model.Size = targetModel.Size;
            flipingWild.Model.Position = new Vector2D(centerPosition.X - flipingWild.Model.Size.Width * 0.5f,
                centerPosition.Y - flipingWild.Model.Size.Height * 0.5f);
            // When path[0] lies outside the grid, the object is pushed one cell plus the gap
            // toward that side, so it starts just off the board. Only the first matching side
            // applies.
            if (initNode.X >= Slot.ReelsCount)
            {
                flipingWild.Model.Position = new Vector2D(flipingWild.Model.Position.X + flipingWild.Model.Size.Width + flipingWild.Offset.X, flipingWild.Model.Position.Y);
            }
            else if (initNode.X < 0)
            {
                flipingWild.Model.Position = new Vector2D(flipingWild.Model.Position.X - flipingWild.Model.Size.Width - flipingWild.Offset.X, flipingWild.Model.Position.Y);
            }
            else if (initNode.Y >= Slot.IconsCount)
            {
                flipingWild.Model.Position = new Vector2D(flipingWild.Model.Position.X, flipingWild.Model.Position.Y + flipingWild.Model.Size.Height + flipingWild.Offset.Y);
            }
            else if (initNode.Y < 0)
            {
                flipingWild.Model.Position = new Vector2D(flipingWild.Model.Position.X, flipingWild.Model.Position.Y - flipingWild.Model.Size.Height - flipingWild.Offset.Y);
            }
             
            // Draws on top, one level above the stamped wilds that FlippingMovementFinished adds
            // at int.MaxValue - 1.
            flipingWild.DrawOrder = int.MaxValue;
            container.AddChild(flipingWild);
            m_objectsToRemove.Add(flipingWild);
            flipingWild.MovementFinished += FlippingMovementFinished;
            return flipingWild;
        }

        private Vector2D CalculateWildAnimationOffset()
        {
            // Measures the gap between cells from slot11, slot12 and slot21. For example, slot11
            // at X = 0 with width 200 and slot12 at X = 211 give a horizontal gap of 11. It needs
            // at least two rows and two columns of placeholders.
            var reel00 = m_scene.FindById<SceneObject>(string.Format("slot{0}{1}.placeholder", 1, 1));
            var reel01 =  m_scene.FindById<SceneObject>(string.Format("slot{0}{1}.placeholder", 1, 2)); 
            var reel10 =  m_scene.FindById<SceneObject>(string.Format("slot{0}{1}.placeholder", 2, 1));
            return new Vector2D(reel01.Model.Position.X -reel00.Model.Position.X - reel00.Model.Size.Width, reel10.Model.Position.Y - reel00.Model.Position.Y - reel00.Model.Size.Height);
        }

        private void FlippingMovementFinished(Node node, SceneObjectModel model)
        {  
            // Only nodes flagged HasStamp leave a wild behind, copying the flipping object's size
            // and position after the move.
            if (node.HasStamp)
            {
                var container = Scene.FindById<SceneObject>("container");
                var scene = BuildAditionalScene("wild");
                scene.Model.Size = model.Size;
                scene.Model.Position = model.Position;
                scene.DrawOrder = int.MaxValue - 1;
                container.AddChild(scene);
                m_objectsToRemove.Add(scene);
                scene.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
            }
        }

        /// <summary>
        /// Loads slot_addition/{name}.object, builds its root at the origin with the name as id and
        /// initializes it. Callers attach the scene and post its starting state.
        /// </summary>
        private SceneObject BuildAditionalScene(string name)
        {
            var builder = new SceneBuilder(m_game, m_contentManager);
            var recource = m_contentManager.Load<SceneResource>(string.Format("slot_addition/{0}.object",name));
            var scene = builder.BuildSceneObject<SceneObject>("root", recource);
            scene.Model.Position = Vector2D.Zero;
            scene.Id = name;
            scene.Initialize();
            return scene;
        }

        private void ClearWildFlippingObjects()
        {
            if (m_objectsToRemove != null)
            {
                foreach (var obj in m_objectsToRemove)
                {
                    // Each overlay is detached from its own parent (reel, placeholder or
                    // container) before disposal. The list is then emptied so nothing is disposed
                    // twice.
                    obj.SceneParent.RemoveChild(obj);
                    obj.Dispose();
                }
                m_objectsToRemove.Clear();
            }
           
        }


        public override void Destroy()
        {
            if (m_spinsSound != null)
                m_spinsSound.Dispose();
            if (m_executor != null) m_executor.Dispose();
            ClearWildFlippingObjects();
            base.Destroy();
         }



    }

    /// <summary>
    /// A grid cell on a flipping path, with X as the reel column and Y as the row. Values outside
    /// the grid mark start points off the board.
    /// </summary>
    public class Node
    {
        public bool HasStamp;
        public int X { get; set; }

        public int Y { get; set; }

        /// <summary>
        /// The scene a FlippingWildSceneObject starts in when this node is first on its path.
        /// </summary>
        public AnimationState InitState { get; set; }

        public Node(int x, int y,bool hasStamp = false)
        {
            X = x;
            Y = y;
            HasStamp = hasStamp;
        }
    }
}

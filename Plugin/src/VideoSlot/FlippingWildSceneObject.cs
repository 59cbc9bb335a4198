/*
 * Animates one wild that travels across the reel grid a cell per move by switching between two
 * child scenes, a wild scene and a flip scene. Each Move call picks the scene from the current
 * state and queues a step. That step posts the direction state, and when the state's enter action
 * is done, it jumps the object one cell plus the gap in that direction and resets the scene to
 * "empty". The state then toggles, so the next call uses the other scene. Steps go through one
 * queue in call order, and Finish queues a final reset that raises AnimationFinished.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common.Plugin;

namespace Plugin.VideoSlot
{
    public class FlippingWildSceneObject:SceneObject
    {
        
        private readonly SceneObject m_flipScene;

        private readonly SceneObject m_wildScene;

        public event System.Action AnimationFinished;

        public event System.Action<Node, SceneObjectModel> MovementFinished;

        
        /// <summary>
        /// Picks the child scene for the next Move. It toggles when a step is queued, not when it
        /// runs, so queued steps alternate wild, flip, wild and so on in call order.
        /// </summary>
        private AnimationState m_currentAnimationState;

        /// <summary>
        /// The gap added between cells. VideoSlot35 replaces this default with the measured spacing
        /// of its reel placeholders.
        /// </summary>
        private Vector2D m_offset = new Vector2D(11f,0f);

        /// <summary>
        /// Each move step and the final reset from Finish are added to this one queue in the order
        /// the calls are made.
        /// </summary>
        private readonly QueueAnimationManager m_queueManager = new QueueAnimationManager(null);

        public FlippingWildSceneObject(Game game, IContentManager contentManager, SceneObject wildScene, SceneObject flipScene,AnimationState initState) : base(game, contentManager)
        {
            m_wildScene = wildScene;
            m_flipScene = flipScene;
            m_currentAnimationState = initState;
            AddChild(wildScene);
            AddChild(flipScene);
        }

        public Vector2D Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        private void Move(string stateName,Node node)
        {
            if (m_currentAnimationState == AnimationState.Wild)
            { 
                var state = m_wildScene.StateMachine.FindStateById<State>(stateName);
                m_queueManager.AddToQueue(() =>
                {
                    // The handler is subscribed once to the enter action's completion before the
                    // state event is posted. The jump therefore happens only after that
                    // direction's animation has played, and the "empty" event then returns the
                    // scene to idle.
                    Utils.SubscribeFireOnceEvent(a => state.EnterAction.Done += a, a => state.EnterAction.Done -= a, () =>
                    {
                        // GetDestinationPos reads Model.Position when the animation finishes, so
                        // chained moves build on wherever the previous move left the object.
                        Model.Position = GetDestinationPos(stateName);
                        m_wildScene.StateMachine.PostEvent(new ParamEvent<FastString>("empty"));
                    }); 
                    m_wildScene.StateMachine.PostEvent(new ParamEvent<FastString>(state.Id));
                }, state.EnterAction);
                m_currentAnimationState = AnimationState.flip;
            }
            else if (m_currentAnimationState == AnimationState.flip)
            {
                var state = m_flipScene.StateMachine.FindStateById<State>(stateName);
                m_queueManager.AddToQueue(() =>
                {
                    Utils.SubscribeFireOnceEvent(a => state.EnterAction.Done += a, a => state.EnterAction.Done -= a, () =>
                    {
                        Model.Position = GetDestinationPos(stateName);
                        // Only flip-scene steps raise MovementFinished, passing the node and the
                        // moved model. VideoSlot35 uses this to stamp a wild at the new position.
                        if (MovementFinished != null) MovementFinished(node, Model);
                        m_flipScene.StateMachine.PostEvent(new ParamEvent<FastString>("empty"));
                    });
                    m_flipScene.StateMachine.PostEvent(new ParamEvent<FastString>(state.Id));
                   
                }, state.EnterAction );
                m_currentAnimationState = AnimationState.Wild;
            }
        }


        public void Finish()
        {
            // This is queued with no action to wait on. It resets both scenes to "empty" and then
            // raises AnimationFinished.
            m_queueManager.AddToQueue(() =>
            {
                m_flipScene.StateMachine.PostEvent(new ParamEvent<FastString>("empty"));
                m_wildScene.StateMachine.PostEvent(new ParamEvent<FastString>("empty"));
                if (AnimationFinished != null) AnimationFinished();
            }, null );           
        }

        /// <summary>
        /// Returns the current position moved by one cell plus the gap. With X = 100, Width = 200
        /// and Offset.X = 11, "right" gives X = 311 and "left" gives X = -111. Any other name
        /// returns Vector2D.Zero.
        /// </summary>
        private Vector2D GetDestinationPos(string pos)
        {
            if (pos == "right")
            {
                return new Vector2D(Model.Position.X + Model.Size.Width + Offset.X, Model.Position.Y); 
            }
            if (pos == "left")
            {
                return new Vector2D(Model.Position.X  - Model.Size.Width - Offset.X, Model.Position.Y); 
            }
            if (pos == "down")
            {
                return new Vector2D(Model.Position.X, Model.Position.Y + Model.Size.Height + Offset.Y); 
            }
            if (pos == "up")
            {
                return new Vector2D(Model.Position.X, Model.Position.Y - Model.Size.Height - Offset.Y); 
            }
            return Vector2D.Zero;
        }

        public void MoveRight(Node node)
        {
            Move("right",node);
        }

        public void MoveLeft(Node node)
        {
            Move("left",node);
        }

        public void MoveDown(Node node)
        {
            Move("down",node);
        }

        public void MoveUp(Node node)
        {
            Move("up",node);
        }
    }
}

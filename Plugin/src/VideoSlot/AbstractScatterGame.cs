/*
 * Builds a scatter bonus scene from a scene resource, finds where the scatter symbol sits on the
 * visible reels, and drives the scene by sending named round messages through a queued executor.
 * Create must run first, because it makes the scene and the messager and fills the column, row and
 * position lists that Start and ShowResults read. Start sends an "Init" message with the columns
 * and rows. ShowResults sends a result message whose name the subclass picks, and asks the
 * messager to report when that run ends, which raises ScatterGameEnded. Subclasses call
 * RaiseScatterSelected to report a choice, and Dispose unhooks the end handler and tears down the
 * messager and scene.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Executor;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.VideoSlot
{
    public abstract class AbstractScatterGame : IDisposable
    {
        /// <summary>
        /// Both events start with empty delegates, so raising them with no subscriber does not
        /// throw.
        /// </summary>
        public event Action ScatterGameEnded = () => { };
        public event Action<int> OnSelectionScatter = (int i) => { };

        protected QueueExecuterMessager _queueExecuterMessager;
        /// <summary>
        /// _columns and _rows are parallel: index i in each belongs to the same scatter hit. They
        /// hold boxed ints so they can go straight into message values.
        /// </summary>
        protected readonly List<object> _columns = new List<object>();
        protected readonly List<object> _rows = new List<object>();
        public SceneObject Scene { get; set; }

        public List<Tuple<int, int>> Positions { get; protected set; }

        protected const string SCATTER_RUN = "Win";

        public virtual void Create(IReadOnlyList<List<int>> viewReels, int scatterId, SceneBuilder sceneBuilder, IContentManager contentManager, string nameScene)
        {
            var newScene = contentManager.Load<SceneResource>(nameScene, null);
            Scene = sceneBuilder.BuildSceneObject<SceneObject>("root", newScene);
            _queueExecuterMessager = new QueueExecuterMessager(contentManager, "slot/scatterExecutor.xml", Scene);
            _queueExecuterMessager.OnMessageEnded += OnOnMessageEnded;

            
            Positions = new List<Tuple<int, int>>();

            // Scans column by column, so hits are ordered by column and then by row. Example:
            // viewReels {{1,5},{5,2}} with scatterId 5 gives columns {0,1}, rows {1,0} and
            // Positions {(0,1),(1,0)}.
            for (var col = 0; col < viewReels.Count; col++)
            {
                for (var row = 0; row < viewReels[col].Count; row++)
                {
                    if (viewReels[col][row] == scatterId)
                    {
                        _columns.Add(col);
                        _rows.Add(row);
                        Positions.Add(new Tuple<int, int>(col, row));
                    }
                }
            }
        }

        /// <summary>
        /// This runs only when a message sent with the end flag set finishes, which in this class
        /// is the ShowResults message.
        /// </summary>
        protected void OnOnMessageEnded(object sender, EventArgs eventArgs)
        {
            ScatterGameEnded();
        }

        public virtual void Start()
        {
            var message = new RoundMessage();

            message.SetValue("columns", _columns);
            message.SetValue("rows", _rows);

            message.Name = "Init";

            _queueExecuterMessager.Proceed(message);
        }

        public void ShowResults(ScatterResponse scatterResponse, int selection)
        {
            // A null response sends nothing, so ScatterGameEnded is not raised from this call.
            if (scatterResponse != null)
            {
                var message = CreateMessageResult(scatterResponse, selection);
                message.Name = GetScatterRunName();

                // The true flag asks for OnMessageEnded when this run ends. If Init is still
                // running, the result waits in the messager's queue.
                _queueExecuterMessager.Proceed(message, true);
            }
        }

        protected abstract string GetScatterRunName();

        /// <summary>
        /// Pairs the i-th scatter with PossibleWins[i], so PossibleWins needs at least one entry
        /// per scatter. Example: columns {0,2} give index0=0, index1=2 and AllValues
        /// {PossibleWins[0], PossibleWins[1]}.
        /// </summary>
        protected virtual RoundMessage CreateMessageResult(ScatterResponse scatterResponse, int selection)
        {
            var message = new RoundMessage();

            var bonus = new List<object>();
            for (int i = 0; i < _columns.Count; i++)
            {
                bonus.Add(scatterResponse.PossibleWins[i]);
                message.SetValue("index" + i, _columns[i]);
            }

            message.SetValue("columns", _columns);

            message.AllValues = bonus;

            return message;
        }

        protected void RaiseScatterSelected(int iconId)
        {
            OnSelectionScatter(iconId);
        }

        public virtual void Dispose()
        {
            // The null checks let Dispose run even if Create never did.
            if (_queueExecuterMessager != null)
            { 
                _queueExecuterMessager.OnMessageEnded -= OnOnMessageEnded;
                _queueExecuterMessager.Destroy();
            }

            if (Scene != null)
            { 
                Scene.Dispose();
            }
        }
    }
}

namespace BrivaRix.Common.Screens.DOS
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using BrivaRix.Common.Stages;

    using Evtero;
    using Evtero.Events;
    using Evtero.Scene;
    using Evtero.States;

    /// <summary>
    /// Component that controls history panel states and behaviour
    /// </summary>
    internal class DosHistoryPanel
    {
        /// <summary>
        /// The string values below double as state names posted to card and panel state machines,
        /// so they must match the resources.
        /// </summary>
        private const string CARD_SHIRT = "flippedCard";
        private const string CARD_DIAMONDS = "diamondsCard";
        private const string CARD_SPADES = "spadesCard";
        private const string CARD_HEARTS = "heartsCard";
        private const string CARD_CLUBS = "clubsCard";
        private const string CARD_DISABLED = "disabledCard";
        private const string HISTORY_APPEAR = "history_appear";
        private const string HISTORY_CHANGE = "history_change";

        private SceneObject _historyPanel;
        private List<SceneObject> _cardHolderList;
        private List<SceneObject> _historyCardsList = new List<SceneObject>();
        private AbstractState _historyChangeState;
        private IDosDataProvider _dosDataProvider;
        private Queue<string> _historyStatesQueue;
        private DosResourceHelper _dosResourceLoader;

        /// <summary>
        /// Maps server suit names to card states; any other server value maps to null.
        /// </summary>
        private Dictionary<string, string> _cardsFromServer = new Dictionary<string, string>()
                                                                  {
                                                                      { "SPADES", CARD_SPADES },
                                                                      { "HEARTS", CARD_HEARTS },
                                                                      { "DIAMONDS", CARD_DIAMONDS }, 
                                                                      { "CLUBS", CARD_CLUBS }
                                                                  };

        public DosHistoryPanel(
            DosResourceHelper dosResourceLoader,
            SceneObject historyPanel, 
            List<SceneObject> cardHolderList, 
            IDosDataProvider dataProvider)
        {
            _historyPanel = historyPanel;
            _dosDataProvider = dataProvider;
            _cardHolderList = cardHolderList;
            _dosResourceLoader = dosResourceLoader;

            // Runs in the constructor, before Initialize, so the queue exists even before
            // resources load.
            InitHistoryQueue();
        }

        /// <summary>
        /// The empty default handler lets the event be raised with no subscriber and gives
        /// SubscribeRef a non-null field to hook into.
        /// </summary>
        private event System.Action OnHistoryChanged = () => { };  // null-guard event, required for subscribers

        /// <summary>
        /// Initialize all the resources, outcome and states
        /// </summary>
        public void Initialize()
        {
            LoadResources();
            UpdateHistory();
            Subscribe();
        }

        /// <summary>
        /// Subscribe all the object instances to it's actions, states etc
        /// </summary>
        public void Subscribe()
        {
            _historyChangeState = _historyPanel.StateMachine.FindStateById(FastString.Make(HISTORY_CHANGE));
            // Subscribe must run after the panel's state machine is loaded, since the
            // history_change state is looked up by id.
            _historyChangeState.EnterAction.Done += () => OnHistoryChanged();
        }

        /// <summary>
        /// Wait until history change animation is complete
        /// </summary>
        private async Task WaitHistoryStateChange()
        {
            var ev = new AsyncEvent();
            // Completes the first time the history_change state's enter action finishes.
            await ev.SubscribeRef<bool>(ref OnHistoryChanged, false);
            ev.UnsubscribeRef(ref OnHistoryChanged);
        }

        /// <summary>
        /// Initially fills the history queue
        /// based on the server response and fills the
        /// empty slots with empty history space holders 
        /// </summary>
        private void InitHistoryQueue()
        {
            // The queue is prefilled to HistoryCapacity with disabled cards, so it always holds
            // exactly HistoryCapacity entries.
            _historyStatesQueue = new Queue<string>(_dosDataProvider.HistoryCapacity);

            for (int i = 0; i < _dosDataProvider.HistoryCapacity; i++)
            {
                _historyStatesQueue.Enqueue(CARD_DISABLED);
            }

            // Each server card pushes out the oldest slot; with capacity 5 and 2 cards, the queue
            // ends as 3 disabled and the 2 cards, newest last.
            for (int i = 0; i < _dosDataProvider.HistoryCount; i++)
            {
                PushToHistory(GetCardStateFromResponse(_dosDataProvider.HistoryByIndex(i)));
            }
        }

        /// <summary>
        /// Makes the card image GUI state out of it's value in server dictionary
        /// </summary>
        /// <param name="response">Card type from server</param>
        /// <returns></returns>
        private string GetCardStateFromResponse(string response)
        {
            string value = null;
            // Unknown server values leave value null, which is then queued as a state.
            _cardsFromServer.TryGetValue(response, out value);
            return value;
        }

        /// <summary>
        /// Updates history states that are hidden on load or after adding new card
        /// </summary>
        private void UpdateHistory()
        {
            var index = 0;
            // Assumes the queue is never longer than the loaded card list; a queue longer than the
            // number of card holders indexes past the list's end.
            foreach (var obj in _historyStatesQueue)
            {
                _historyCardsList[index].StateMachine.PostEvent(new ParamEvent<FastString>(obj));
                index++;
            }
        }

        /// <summary>
        /// Public methods to add card to history with animation
        /// Should wait for record animation event by an external class caller
        /// </summary>
        /// <param name="cardType">Card type (card back)</param>
        public async Task AddCardToHistory(string cardType)
        {
            // Keeps the queue at capacity by dropping the oldest card before adding the new one.
            if (_historyStatesQueue.Count >= _dosDataProvider.HistoryCapacity)
            {
                _historyStatesQueue.Dequeue();
            }

            _historyStatesQueue.Enqueue(cardType);
            _historyPanel.StateMachine.PostEvent(new ParamEvent<FastString>(HISTORY_CHANGE));

            // The displayed cards are refreshed only after the change animation ends, then the
            // panel returns to its static state.
            await WaitHistoryStateChange();
            UpdateHistory();
            _historyPanel.StateMachine.PostEvent(new ParamEvent<FastString>("history_static"));
        }

        /// <summary>
        /// Replaces last element in queue and removes the first one
        /// </summary>
        /// <param name="state"></param>
        private void PushToHistory(string state)
        {
            // Assumes the queue is non-empty; Dequeue on an empty queue throws, which the capacity
            // prefill prevents unless HistoryCapacity is zero.
            _historyStatesQueue.Dequeue();
            _historyStatesQueue.Enqueue(state);
        }

        private void LoadResources()
        {
            foreach (var obj in _cardHolderList)
            {
                // One card object per holder, in holder order; UpdateHistory relies on this order
                // matching the queue order.
                var card = _dosResourceLoader.LoadObject(@"card.object");
                _historyCardsList.Add(card);
                obj.AddChild(card);
            }
        }
    }

}

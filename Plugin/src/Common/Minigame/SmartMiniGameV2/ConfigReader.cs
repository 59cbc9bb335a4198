/*
 * Reads a minigame round's XML config into public properties in one pass, run from the
 * constructor. Init walks the root's direct child elements. Item elements fill scalar settings by
 * name. Win, lose, default and paytable elements become lists of RoundItemState, and GlobalStates,
 * IntroScene, FinishScene and ExecutorParameters go to their own parsers. The ConfigReaderType
 * chosen at construction decides which nested data object (fail, N-choice, no-user-selection,
 * lobby) receives the item names the main switch does not handle. The lists and the lobby, intro
 * and finish objects are created before Init runs and have private setters, so they are never null
 * afterwards; the other nested data objects are created lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public class ConfigReader
    {
        /// <summary>
        /// Fixed at construction; Init and ProcessConfigItem read it to route unhandled item names
        /// and unrecognised elements.
        /// </summary>
        private readonly ConfigReaderType ConfigReaderType;

        /// <summary>
        /// Parsed with Int32.Parse, so a non-numeric value throws during construction; unlike the
        /// other settings it also has a public setter.
        /// </summary>
        public int ItemsCount { get; set; }

        public string ItemPattern { get; private set; }

        public string DimPattern { get; private set; }

        public string WinPattern { get; private set; }

        public string Picks { get; private set; }

        public string PrizeTextPattern { get; private set; }

        public string PrizePattern { get; private set; }

        /// <summary>
        /// Taken from the root element's state attribute, or an empty string when that attribute is
        /// absent.
        /// </summary>
        public string GlobalState { get; private set; }

        /// <summary>
        /// Parsed with Boolean.Parse, so only true/false text is accepted and anything else throws,
        /// whereas CenterRound falls back to false.
        /// </summary>
        public bool IgnoreUserSelection { get; private set; }

        /// <summary>
        /// Filled from the item named server, which is separate from the ServerState key that
        /// DataWithoutUserSelection reads through the default case.
        /// </summary>
        public string ServerState { get; private set; }

        public int PicksAvailable { get; private set; }

        /// <summary>
        /// False when the CenterRound item is absent or its value does not parse as a boolean.
        /// </summary>
        public bool IsNeedCenterRound { get; private set; }

        /// <summary>
        /// Win states may carry BeforeStates and AfterStates read from nested before/after
        /// elements; lose, default and paytable states are read without them.
        /// </summary>
        public List<RoundItemState> WinStates { get; private set; }

        public List<RoundItemState> LoseStates { get; private set; }

        public List<RoundItemState> PaytableStates { get; private set; }

        public List<RoundItemState> DefaultStates { get; private set; }

        public List<GlobalState> GlobalStates { get; private set; }

        public string m_paytableContainer { get; private set; }

        public string m_paytableTextContainerPattern { get; private set; }

        public string GlobalStatesContainer { get; private set; }

        /// <summary>
        /// One entry per ExecutorParameters element, in document order.
        /// </summary>
        public List<ExecutorContext> executorContexts { get; private set; }

        public FinishSceneDescr FinishSceneDescription { get; private set; }

        public IntroSceneDescr IntroSceneDescription { get; private set; }

        /// <summary>
        /// Null unless the reader type is RoundWithFail and at least one item name fell to the
        /// default case of Init's switch.
        /// </summary>
        public DataWithFail DataWithFails { get; private set; }

        /// <summary>
        /// Created only for RoundWithNChoices and RoundWithNCoiseWithoutUserSelection, and only
        /// once an unhandled item name arrives.
        /// </summary>
        public DataWithNChoice DataWithNChoices { get; private set; }

        /// <summary>
        /// Created only for RoundWithoutUserSelections and RoundWithNCoiseWithoutUserSelection, and
        /// only once an unhandled item name arrives.
        /// </summary>
        public DataWithoutUserSelection DataWithoutUserSelections { get; private set; }

        /// <summary>
        /// Always created, whatever the reader type; its win fields are set from the win and lose
        /// lists for every type, its other fields only for RoundLobby.
        /// </summary>
        public DataLobbyRound DataLobbyRounds { get; private set; }

        /// <summary>
        /// The type is stored first because Init branches on it, and the collections and
        /// description objects are created before Init because it appends to them and calls into
        /// them directly.
        /// </summary>
        public ConfigReader(XmlNode config, ConfigReaderType configReaderType)
        {
            ConfigReaderType = configReaderType;
            
            WinStates = new List<RoundItemState>();
            LoseStates = new List<RoundItemState>();
            PaytableStates = new List<RoundItemState>();
            DefaultStates = new List<RoundItemState>();
            DataLobbyRounds = new DataLobbyRound();
            GlobalStates = new List<GlobalState>();
            executorContexts = new List<ExecutorContext>();
            IntroSceneDescription = new IntroSceneDescr();
            FinishSceneDescription = new FinishSceneDescr();

            Init(config);
        }

        private void Init(XmlNode config)
        {
            GlobalState = config.Attribute("state") != null ? config.Attribute("state") : String.Empty;

            // Only direct children are visited; deeper nesting is read by the per-element
            // branches. Elements with unknown names are ignored, except for RoundLobby, which
            // forwards them to the lobby object in the last branch.
            foreach (XmlNode xmlNode in config.Elements())
            {
                if (xmlNode.Name == "item")
                {
                    switch (xmlNode.Attribute("name"))
                    {
                        case "CenterRound":
                            bool isNeedCenterRound;
                            // TryParse leaves false on failure, so a bad value does not throw.
                            bool.TryParse(xmlNode.Attribute("value"), out isNeedCenterRound);
                            IsNeedCenterRound = isNeedCenterRound;
                            break;
                        case "ItemsCount":
                            ItemsCount = Int32.Parse(xmlNode.Attribute("value"));
                            break;
                        case "ItemPattern":
                            ItemPattern = xmlNode.Attribute("value");
                            break;
                        case "WinPattern":
                            WinPattern = xmlNode.Attribute("value");
                            break;
                        case "PrizeTextPattern":
                            PrizeTextPattern = xmlNode.Attribute("value");
                            break;
                        case "PrizePattern":
                            PrizePattern = xmlNode.Attribute("value");
                            break;
                        case "DimStatePattern":
                            DimPattern = xmlNode.Attribute("value");
                            break;
                        case "IgnoreUserSelection":
                            IgnoreUserSelection = Boolean.Parse(xmlNode.Attribute("value"));
                            break;
                        case "server":
                            ServerState = xmlNode.Attribute("value");
                            break;
                        case "PicksAvailable":

                            // Int32.Parse throws on non-numeric text and aborts construction.
                            PicksAvailable = Int32.Parse(xmlNode.Attribute("value"));
                            break;
                        case "Picks":
                            Picks = xmlNode.Attribute("value");
                            break;
                        default:
                            // Any name not listed above is passed on to the data object for the
                            // current reader type. For the Default type it is dropped; for the
                            // RoundLobby type the node is passed to the lobby object.
                            ProcessConfigItem(xmlNode.Attribute("name"), xmlNode.Attribute("value"));
                            if (ConfigReaderType == ConfigReaderType.RoundLobby)
                                DataLobbyRounds.InitParametor(xmlNode);
                            break;
                    }
                }
                else if (xmlNode.Name == "win")
                {
                    foreach (XmlNode winNode in xmlNode.Elements())
                    {
                        RoundItemState state = ReadState(winNode);
                        ParseRelativeStates(winNode, state);
                        WinStates.Add(state);

                    }
                    // Only the first win state ever read becomes the lobby's selected-win state,
                    // and a win element with no children makes First throw. With several win
                    // elements this runs again but still takes the first state of the first one.
                    DataLobbyRounds.SetWinValues(WinStates.First().StateKey, true);
                }
                else if (xmlNode.Name == "lose")
                {
                    foreach (XmlNode winNode in xmlNode.Elements())
                    {
                        RoundItemState state = ReadState(winNode);
                        LoseStates.Add(state);
                    }
                    // The first lose state is stored as the lobby's WinNotSelectState through the
                    // false flag of SetWinValues; an empty lose element makes First throw, as with
                    // win.
                    DataLobbyRounds.SetWinValues(LoseStates.First().StateKey, false);
                }
                else if (xmlNode.Name == "default")
                {
                    foreach (XmlNode winNode in xmlNode.Elements())
                    {
                        RoundItemState state = ReadState(winNode);
                        DefaultStates.Add(state);
                    }
                }
                else if (xmlNode.Name == "paytable")
                {
                    // Both container names are read as given, with no default when absent.
                    m_paytableContainer = xmlNode.Attribute("stateContainer");
                    m_paytableTextContainerPattern = xmlNode.Attribute("textContainer");
                    foreach (XmlNode paytableNode in xmlNode.Elements())
                    {
                        RoundItemState state = ReadState(paytableNode);

                        PaytableStates.Add(state);
                    }
                }
                else if (xmlNode.Name == "GlobalStates")
                {
                    GlobalStatesContainer = xmlNode.Attribute("stateContainer");
                    foreach (XmlNode globalStateNode in xmlNode.Elements())
                    {
                        string name = globalStateNode.Attribute("state");
                        FastString state = globalStateNode.Attribute("state");
                        GlobalStates.Add(new GlobalState(name, state));
                    }
                }
                else if (xmlNode.Name == "IntroScene")
                {
                    IntroSceneDescription.ParseConfig(xmlNode);
                }
                else if (xmlNode.Name == "FinishScene")
                {
                    FinishSceneDescription.ParseConfig(xmlNode);
                }
                else if (xmlNode.Name == "ExecutorParameters")
                {
                    // Each ExecutorParameters element gets its own context, so several executors
                    // can be configured side by side.
                    var newExecutorContext = new ExecutorContext();
                    newExecutorContext.ParseParameters(xmlNode);
                    executorContexts.Add(newExecutorContext);
                }
                else if(ConfigReaderType == ConfigReaderType.RoundLobby)
                {
                    // Reached only by non-item elements that have no branch above, such as
                    // loseSelected or loseNotSelected, which DataLobbyRound turns into state
                    // names.
                    DataLobbyRounds.InitParametor(xmlNode);
                }
            }
        }

        /// <summary>
        /// Routes one unhandled item to the data objects of the reader type, creating each on first
        /// use. Default and RoundLobby have no case, so the pair is dropped here. For
        /// RoundWithNCoiseWithoutUserSelection both objects get every pair and each keeps only the
        /// keys it knows. For example, ServerItemCount=3 sets ServerItemCount on the no-selection
        /// object and is ignored by the N-choice one.
        /// </summary>
        private void ProcessConfigItem(string key, string value)
        {
            switch (ConfigReaderType)
            {
                case ConfigReaderType.RoundWithFail:
                    if (DataWithFails == null)
                        DataWithFails = new DataWithFail();
                    DataWithFails.InitParametor(key, value);
                    break;
                case ConfigReaderType.RoundWithNChoices:
                    if (DataWithNChoices == null)
                        DataWithNChoices = new DataWithNChoice();
                    DataWithNChoices.InitParametor(key, value);
                    break;
                case ConfigReaderType.RoundWithoutUserSelections:
                    if (DataWithoutUserSelections == null)
                        DataWithoutUserSelections = new DataWithoutUserSelection();
                    DataWithoutUserSelections.InitParametor(key, value);
                    break;
                case ConfigReaderType.RoundWithNCoiseWithoutUserSelection:
                    if (DataWithNChoices == null)
                        DataWithNChoices = new DataWithNChoice();
                    if (DataWithoutUserSelections == null)
                        DataWithoutUserSelections = new DataWithoutUserSelection();
                    DataWithNChoices.InitParametor(key, value);
                    DataWithoutUserSelections.InitParametor(key, value);
                    break;
            }
        }

        /// <summary>
        /// A list is created only when a before or after element exists, so a null list means none
        /// was configured, while an empty element leaves an empty list. Repeated before elements
        /// append to the same list. Nested states are read with ReadState alone, so they have no
        /// relatives of their own.
        /// </summary>
        private static void ParseRelativeStates(XmlNode root, RoundItemState state)
        {
            foreach (XmlNode relativeNode in root.Elements())
            {
                if (relativeNode.Name == "before")
                {
                    if (state.BeforeStates == null)
                        state.BeforeStates = new List<RoundItemState>();
                    foreach (XmlNode beforeNode in relativeNode.Elements())
                    {
                        RoundItemState beforeState = ReadState(beforeNode);
                        state.BeforeStates.Add(beforeState);
                    }
                }
                else if (relativeNode.Name == "after")
                {
                    if (state.AfterStates == null)
                        state.AfterStates = new List<RoundItemState>();
                    foreach (XmlNode afterNode in relativeNode.Elements())
                    {
                        RoundItemState afterState = ReadState(afterNode);
                        state.AfterStates.Add(afterState);
                    }
                }
            }
        }

        /// <summary>
        /// The value attribute is parsed with Int64.Parse and throws when it is not numeric. Sound
        /// is assigned only when the attribute is present; otherwise the state keeps whatever
        /// RoundItemState starts with.
        /// </summary>
        private static RoundItemState ReadState(XmlNode stateNode)
        {
            var state = new RoundItemState
                            {
                                StateKey = stateNode.Attribute("state"),
                                StateValue = Int64.Parse(stateNode.Attribute("value"))
                            };
            string sound = stateNode.Attribute("sound");
            if (sound != null)
                state.Sound = sound;
            return state;
        }

        /// <summary>
        /// Fail-round settings filled by ProcessConfigItem; unknown keys are ignored, and
        /// MaxFailCount throws on a non-numeric value.
        /// </summary>
        public class DataWithFail
        {
            public int MaxFailCount { get; private set; }

            public string FailPattern { get; private set; }

            public string FailStatePattern { get; private set; }
            
            public void InitParametor(string key, string value)
            {
                switch (key)
                {
                    case "MaxFailCount":
                        MaxFailCount = Int32.Parse(value);
                        break;
                    case "FailPattern":
                        FailPattern = value;
                        break;
                    case "FailStatePattern":
                        FailStatePattern = value;
                        break;
                }
            }
        }

        /// <summary>
        /// N-choice settings; keys not listed in InitParametor are ignored, so the combined reader
        /// type can pass it every key.
        /// </summary>
        public class DataWithNChoice
        {
            public string LeftObjectContainerPattern { get; private set; }

            public string LeftObjectPattern { get; private set; }
            
            public string ItemSelectedAnimationPattern { get; private set; }

            public void InitParametor(string key, string value)
            {
                switch (key)
                {
                    case "LeftObjectContainerPattern":
                        LeftObjectContainerPattern = value;
                        break;
                    case "LeftObjectPattern":
                        LeftObjectPattern = value;
                        break;
                    case "ItemSelectedAnimationPattern":
                        ItemSelectedAnimationPattern = value;
                        break;
                }  
            }
        }

        /// <summary>
        /// Settings for rounds without user selection; the ServerState key fills ItemStateToServer,
        /// and ServerItemCount is parsed with int.Parse, which throws on non-numeric text.
        /// </summary>
        public class DataWithoutUserSelection
        {
            public string ItemStateToServer { get; private set; }

            public string ServerItemPattern { get; private set; }

            public int ServerItemCount { get; private set; }

            public void InitParametor(string key, string value)
            {
                switch (key)
                {
                    case "ServerState":
                        ItemStateToServer = value;
                        break;
                    case "ServerItemPattern":
                        ServerItemPattern = value;
                        break;
                    case "ServerItemCount":
                        ServerItemCount = int.Parse(value);
                        break;
                }
            }
        }

        /// <summary>
        /// Lobby state names: WinSelectState and WinNotSelectState come from the first win and
        /// first lose states via SetWinValues, the lose pair comes from
        /// loseSelected/loseNotSelected elements, and ItemSelectionPattern comes from an item
        /// forwarded by Init.
        /// </summary>
        public class DataLobbyRound
        {
            public string WinSelectState { get; private set; }
            public string WinNotSelectState { get; private set; }
            public string LoseSelectedState { get; private set; }
            public string LoseNotSelectedState { get; private set; }

            public string ItemSelectionPattern { get; private set; }

            public void InitParametor(XmlNode effect)
            {
                // Takes the state attribute of the first child only; an element with no children
                // makes First throw.
                if (effect.Name == "loseSelected")
                {
                    LoseSelectedState = effect.Elements().First().Attribute("state");
                }
                else if (effect.Name == "loseNotSelected")
                {
                    LoseNotSelectedState = effect.Elements().First().Attribute("state");
                }

                // "item" nodes reach this branch from the default case of the item switch in
                // Init.
                if (effect.Name == "item" && effect.Attribute("name") == "ItemSelectionPattern")
                {
                    ItemSelectionPattern = effect.Attribute("value");
                }
            }

            /// <summary>
            /// True writes WinSelectState and false writes WinNotSelectState; Init passes true for
            /// the first win state and false for the first lose state.
            /// </summary>
            internal void SetWinValues(string value, bool isSelected)
            {
                if (isSelected)
                {
                    WinSelectState = value;
                }
                else
                {
                    WinNotSelectState = value;
                }
            }
        }
    }
}

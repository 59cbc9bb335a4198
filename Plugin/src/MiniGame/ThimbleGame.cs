/*
 * Runs a cup-matching bonus round: each cup is coloured from a server amount, the cups roll, the
 * player picks them one at a time, and each pick reveals an amount. A pick also plays pair or
 * triple animations when two or three revealed cups share that amount. Create must run first; it
 * loads the scene, the sounds and the configuration, then either colours new cups or keeps the
 * response for a restore. Start then either replays earlier picks through RestoreResults or rolls
 * the cups, after which ButtonState readies them. Taps raise ItemSelected, and ShowResult reveals
 * a pick. One shared activator runs the colour, roll and button actions, while each result gets
 * its own activator, kept until Destroy.
 */
namespace Plugin.MiniGame
{
    using ValvoRix.Infrastructure.Helpers;
    using ValvoRix.Infrastructure.Sound;
    using ValvoRix.Infrastructure.State;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Content;
    using Evtero.Input;
    using Evtero.Scene;
    using Evtero.Scene.Resource;
    using Evtero.Scene.Widgets;
    using Evtero.Storage;
    using Plugin.Common;
    using Plugin.Windows.Plugins.Plugin;
    using Slots.Common;
    using Slots.Common.Plugin.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Holds the cups in selectedItems in index order, so a selection index from ItemSelected,
    /// ShowResult or RollbackSelectionChanges addresses the cup at that position.
    /// </summary>
    public class ThimbleGame : ISubGame9
    {
        /// <summary>
        /// Read from the common package root in Create; SelectableItemsCount and each cup's colour
        /// names depend on it, so it must be set before any cup is built.
        /// </summary>
        private PluginConfiguration m_configuration;
        /// <summary>
        /// One-based round number used only by ContentPath; a local selection of 1 gives 2.
        /// </summary>
        private int userRoundSelection;
        /// <summary>
        /// Divisor applied to amounts before they are shown as text; with 100, an amount of 5000 is
        /// shown as 50. A value of 0 would throw on division.
        /// </summary>
        private int m_coefficent;

        public int SelectableItemsCount { 
            // Parsed from the configuration on every read, including each loop test, so a missing
            // or non-numeric bonusItemsCount throws here.
            get { return int.Parse(m_configuration.GetValue(ConfigurationSectionType.MachineMap, "bonusItemsCount")); }
        }
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler AnimationFinished;
        public event EventHandler AnimationTransition;

        private const string SelectionPathFormat = "bonus/round{0}/";

        private ISoundManager soundManager;
        private SceneObject m_scene;

        /// <summary>
        /// One entry per cup; a Value of 0 marks a cup as not yet revealed for match counting.
        /// Destroy sets the list to null.
        /// </summary>
        private List<ThimbleSelectedItem> selectedItems = new List<ThimbleSelectedItem>();
        /// <summary>
        /// Non-null only between a restored Create and the end of RestoreResults; it sends Start
        /// down the restore path and makes ShowResult return early.
        /// </summary>
        private BonusLevelResponse m_restoreResponse;
        /// <summary>
        /// Shared by the colour, roll and button actions; each assignment of Action replaces what
        /// it was running.
        /// </summary>
        private ActionActivator m_activator;
        /// <summary>
        /// Per-result activators, kept so Destroy can stop any that are still running.
        /// </summary>
        private readonly List<ActionActivator> activators = new List<ActionActivator>();

        public ThimbleGame(int localSelection)
        {
            userRoundSelection = localSelection + 1;
        }

        public SceneObject Scene
        {
            get { return m_scene; }
        }

        public void Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response, StartParams startParams, int coefficent)
        {
            // The scene always comes from the round2 folder, whatever round number the constructor
            // got.
            SceneResource sceneResource = contentManager.Load<SceneResource>("bonus/round2" + "/scene.object");
            SceneBuilder builder = new SceneBuilder();
            if (soundManager != null)
            {
                soundManager = null;
            }
            // Sounds are looked up in the round2 folder of the common package, while the
            // configuration below reads the package root.
            soundManager = BaseSoundManager.Manager(game, StateType.MiniGame, new PackageInfo("game9_common.zip", "bonus/round2"));
            PackageInfo aPackageInfo = new PackageInfo("game9_common.zip", "");
            ZipFileStorage storage = new ZipFileStorage(ZipFile.CreateZipFile(CompositeContentManager.GetStorage(game.Platform, aPackageInfo.PackageName), aPackageInfo.PackageName, false), string.Empty);
            m_configuration = new PluginConfiguration(storage);
            m_scene = builder.BuildScene(game, contentManager, sceneResource);
            // Must exist before SetColorThimble, which starts colour actions on it.
            m_activator = new ActionActivator(game);
            m_coefficent = coefficent;
            // A fresh round colours the cups now; a restored one waits for Start, so
            // RestoreResults can build the cups from the restore response's own colour list.
            if (!startParams.IsRestored)
            {
                SetColorThimble(response);
            }
            else
            {
                m_restoreResponse = response;
            }
        }

        private void SetColorThimble(BonusLevelResponse response)
        {
            // Each cup's colour map is built from the full values list, and cup i takes values[i
            // mod count]. With 3 values and 5 cups, the cups get list entries 0, 1, 2, 0 and 1.
            for (int i = 0; i < SelectableItemsCount; i++)
            {
                ThimbleSelectedItem item = new ThimbleSelectedItem(m_configuration, Scene, i, response.values);
                // Copied so each handler raises the index of its own cup rather than the loop
                // variable's final value.
                var index = i;
                item.Button.TouchUp += delegate(SceneObject sceneObject, Touch touch, Touch upTouch)
                {
                    // The tapped cup stops taking touches before the event is raised, so one cup
                    // cannot be picked twice.
                    sceneObject.IsTouchable = false;
                    if (ItemSelected != null)
                    {
                        ItemSelected(this, new ItemSelectedEventArgs(index));
                    }
                };
                // Cups stay untouchable until Start enables them.
                item.Button.IsTouchable = false;

                selectedItems.Add(item);
                // Applying the colour sets Value to the cup's amount; ButtonState later resets it
                // to 0.
                item.SetColor(response.values[i % response.values.Count], m_activator);
            }
        }
        
        public void Start()
        {
            // RestoreResults clears m_restoreResponse before it returns, so later calls see a
            // normal round.
            if (m_restoreResponse != null)
            {
                RestoreResults();
            }
            else
            {                
                AnimationTransition(this, EventArgs.Empty);
                RollingCups();
            }
            soundManager.Play("bg_music", true);
            // Touch is enabled at the end of Start, once the roll or the restore has been started.
            UpdateTouchables(true);
        }

        /// <summary>
        /// All cups roll together as one parallel action; when it ends, StartAnimationCompleted
        /// unhooks itself and runs ButtonState.
        /// </summary>
        private void RollingCups()
        {
            List<ParallelAction> parallelActions = new List<ParallelAction>();

            foreach (var selectedItem in selectedItems)
            {
                parallelActions.Add(selectedItem["roll"]);
            }

            ParallelAction roll = new ParallelAction(parallelActions.ToArray());

            m_activator.Action = roll;
            roll.Done += this.StartAnimationCompleted;
            m_activator.Start();
        }

        private void StartAnimationCompleted()
        {
            // Unhooks from the action the shared activator now holds, which at this point is still
            // the roll.
            m_activator.Action.Done -= this.StartAnimationCompleted;
            ButtonState();
        }

        private void ButtonState(bool isSetColor = false)
        {
            // Every cup's button action plays together on the shared activator.
            ParallelAction restoreButton = new ParallelAction(selectedItems.Select(s => s["button"]).Cast<AbstractIntervalAction>().ToList());

            m_activator.Action = restoreButton;
            restoreButton.Done += SwitchButtonState;
            m_activator.Start();

            int i = 0;
            // Read only when isSetColor is true, which needs m_restoreResponse to be set. Colours
            // come from RESTORE_ICONS when present, otherwise from the response values.
            var colors = isSetColor ? m_restoreResponse.GetAdditionalValueList<int>("RESTORE_ICONS") ?? m_restoreResponse.values : null;

            // Every Value is reset to 0 after the colour intro, so cups count as unrevealed for
            // matching. When isSetColor is true the colours are applied again from the restore
            // response's colour list, the one RestoreResults built the colour map from, one per
            // cup, wrapping round the list.
            foreach (ThimbleSelectedItem selectedItem in selectedItems)
            {
                selectedItem.Value = 0;
                if (isSetColor)
                {
                    selectedItem.SetColor(colors[i % colors.Count], m_activator);
                    ++i;
                }
            }
        }
        /// <summary>
        /// Runs when a button action ends, and only removes StartAnimationCompleted from the shared
        /// activator's current action.
        /// </summary>
        private void SwitchButtonState()
        {
            m_activator.Action.Done -= this.StartAnimationCompleted;
        }
        
        public string ContentPath
        {
            get
            {
                // With userRoundSelection 2, this gives "bonus/round2/".
                return String.Format(SelectionPathFormat, userRoundSelection);
            }
        }

        public ISoundManager Manager
        {
            get
            {
                return this.soundManager;
            }
        }

        public void ShowResult(BonusLevelResponse response, int localSelection)
        {
            // Reached only when ShowResult arrives after a restored Create and before Start; the
            // pending restore is dropped and nothing is shown.
            if (m_restoreResponse != null)
            {
                m_restoreResponse = null;
                return;
            }

            // Cast to int because the cup values and colour lookups use whole amounts.
            int amount = (int)response.amount;

            foreach (var textSceneObject in selectedItems[localSelection].TextSceneObjects)
            {
                textSceneObject.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(amount / m_coefficent);
            }
            // The amount must be one of the values the cups were coloured from, or the colour map
            // lookup throws.
            selectedItems[localSelection].SetColor(amount, m_activator);

            List<AbstractIntervalAction> lossItemActions = new List<AbstractIntervalAction>();
            // Unrevealed cups have Value 0, so only revealed cups with the same amount count, the
            // new pick included. Two matches play the pair animation and three play the win
            // animation on each matching cup, while a single match adds nothing. For example, a
            // second cup showing 200 gives a count of 2.
            var winningItems = (from s in selectedItems where s.Value == amount select s);
            switch (winningItems.Count())
            {
                case 2:
                    {
                        lossItemActions.AddRange(winningItems.Select(thimbleSelectedItem => thimbleSelectedItem["bonus/round2/pair"]).Cast<AbstractIntervalAction>());
                        break;
                    }
                case 3:
                    {
                        lossItemActions.AddRange(winningItems.Select(thimbleSelectedItem => thimbleSelectedItem["win"]).Cast<AbstractIntervalAction>());
                        break;
                    }
            }

            // The pick and shine of the chosen cup play first, then any match animations.
            AbstractIntervalAction action = new SequenceAction(
                new ParallelAction(selectedItems[localSelection]["pick"], selectedItems[localSelection]["animshine"]), 
                new ParallelAction(lossItemActions));
            
            // A fresh activator per result lets result animations run alongside whatever the
            // shared activator is doing.
            var activ = new ActionActivator(m_scene.Game)
            {
                Action = action
            };

            // A CLOSED state, in any letter case, ends the round. Every cup is locked,
            // AnimationFinished is raised after the animation, and the end sound plays instead of
            // the per-item sound.
            if (response.bonusState != null && response.bonusState.ToUpperInvariant().Equals("CLOSED"))
            {
                foreach (ThimbleSelectedItem item in selectedItems)
                {
                    item.Button.IsTouchable = false;
                    item.Button.Down = false;
                }

                if (AnimationFinished != null)
                {
                    activ.Action.Done += () => AnimationFinished(this, EventArgs.Empty);
                }

                activ.Action.Beginning += () => soundManager.Play("end_win");
            }
            else
            {
                activ.Action.Beginning += () => soundManager.Play("item_win");
            }
            activators.Add(activ);

            activ.Start();
        }

        /// <summary>
        /// Moves touchability from the userSelection cup back to the localSelection cup; equal
        /// indexes change nothing.
        /// </summary>
        public void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (userSelection != localSelection)
            {
                selectedItems[userSelection].Button.IsTouchable = false;
                selectedItems[localSelection].Button.IsTouchable = true;
            }
        }
        private void UpdateTouchables(bool isTouchable)
        {
            foreach (StackedButton button in (from s in selectedItems select s.Button))
            {
                button.IsTouchable = isTouchable;
            }
        }

        private void RestoreResults()
        {
            List<int> icons = m_restoreResponse.icons;
            // Colours come from RESTORE_ICONS when present, otherwise from values; ButtonState
            // makes the same choice, so the applied colours and each cup's map stay aligned.
            var values = m_restoreResponse.GetAdditionalValueList<int>("RESTORE_ICONS") ?? m_restoreResponse.values;

            for (int i = 0; i < SelectableItemsCount; i++)
            {
                // Cups are not coloured here; their Value stays 0 unless they appear in icons.
                ThimbleSelectedItem item = new ThimbleSelectedItem(m_configuration, Scene, i, values);
                var index = i;
                item.Button.TouchUp += delegate(SceneObject sceneObject, Touch touch, Touch upTouch)
                {
                    sceneObject.IsTouchable = false;
                    if (ItemSelected != null)
                    {
                        ItemSelected(this, new ItemSelectedEventArgs(index));
                        // Active false marks the cup as picked, the same flag the replay below
                        // sets on restored picks.
                        item.Button.Active = false;
                    }
                };
                item.Button.IsTouchable = false;

                selectedItems.Add(item);
            }

            // icons holds the indexes of cups already picked; with none, the round starts over
            // with colours and a roll, as a fresh one would.
            if (icons != null)
            {
                List<AbstractIntervalAction> restoreItemActions = new List<AbstractIntervalAction>();

                foreach (var icon in icons)
                {
                    var itemIndex = icon;

                    // The amount is taken from values at the icon's position in icons; IndexOf
                    // finds the first occurrence, so a repeated index reuses the first amount.
                    var value = m_restoreResponse.values[(icons.IndexOf(icon))];

                    foreach (var textSceneObject in selectedItems[itemIndex].TextSceneObjects)
                    {
                        textSceneObject.Text = StringFormater.StringSeparatedByCommaFromNumber(value / m_coefficent);
                    }

                    foreach (var textSceneObject in selectedItems[itemIndex].TextSceneObjects)
                    {
                        textSceneObject.Text = StringFormater.StringSeparatedByCommaFromNumber(value / m_coefficent);
                    }

                    selectedItems[itemIndex].SetColor(value, m_activator);

                    List<AbstractIntervalAction> lossItemActions = new List<AbstractIntervalAction>();
                    // Cups restored earlier in this loop already carry their amount, so matches
                    // build up in pick order, just as in ShowResult.
                    var winningItems = (from s in selectedItems where s.Value == value select s);
                    switch(winningItems.Count())
                    {
                        case 2:
                        {
                            lossItemActions.AddRange(winningItems.Select(thimbleSelectedItem => thimbleSelectedItem["bonus/round2/pair"]).Cast<AbstractIntervalAction>());
                            break;
                        }
                        case 3:
                        {
                            lossItemActions.AddRange(winningItems.Select(thimbleSelectedItem => thimbleSelectedItem["win"]).Cast<AbstractIntervalAction>());
                            break;
                        }
                    }

                    AbstractIntervalAction finalAction = new SequenceAction(
                        new ParallelAction(selectedItems[itemIndex]["pick"], selectedItems[itemIndex]["animshine"]), 
                        new ParallelAction(lossItemActions));
                    finalAction.Beginning += () => soundManager.Play("item_win");
                    restoreItemActions.Add(finalAction);

                    // Marks the cup as picked, so the Done handler below skips it.
                    selectedItems[itemIndex].Button.Active = false;
                }

                // The replayed picks run one after another on a separate activator.
                AbstractIntervalAction resultAction = new SequenceAction(restoreItemActions);
                // After the replay, each cup not yet picked gets its button action started on the
                // shared activator in turn and its Value reset to 0.
                resultAction.Done += () =>
                    {
                        foreach (var selectedItem in selectedItems)
                        {
                            if (selectedItem.Button.Active)
                            {
                                ParallelAction restoreButton = selectedItem["button"];
                                ParallelAction restore = new ParallelAction(restoreButton);

                                m_activator.Action = restore;
                                restore.Done += SwitchButtonState;
                                m_activator.Start();

                                selectedItem.Value = 0;
                            }
                        }
                    };

                var activ = new ActionActivator(m_scene.Game)
                {
                    Action = resultAction
                };
                activators.Add(activ);
                activ.Start();
            }
            else
            {
                // ButtonState runs while m_restoreResponse is still set, since it reads the colour
                // list from it.
                ButtonState(true);
                RollingCups();
            }
            // Cleared after every use above, so ShowResult and later logic treat the round as
            // normal.
            m_restoreResponse = null;
        }

        /// <summary>
        /// Builds a new scene from the lose folder with the round's game and content manager; it is
        /// not attached to the round scene, and Destroy does not dispose it.
        /// </summary>
        public SceneObject GetWinningPopup()
        {
            Game game = m_scene.Game;
            IContentManager provider = m_scene.ContentManager;

            return new SceneBuilder().BuildScene(game, provider, provider.Load<SceneResource>("bonus/lose/scene.object"));
        }
        
        /// <summary>
        /// Stops every activator, stops and disposes the sound, and disposes the cups and the
        /// scene. selectedItems and m_scene are null afterwards, so no member that uses them can
        /// run after this.
        /// </summary>
        public void Destroy()
        {
            if (m_activator != null)
            {
                m_activator.Stop();
            }
            if (soundManager != null)
            {
                soundManager.Stop("bg_music");
                soundManager.Dispose();
                soundManager = null;
            }
            if (selectedItems != null)
            {
                foreach (var selectedItem in selectedItems)
                {
                    selectedItem.Dispose();
                }
                selectedItems.Clear();
                selectedItems = null;
            }

            if (activators != null)
            {
                foreach (var activ in activators)
                {
                    activ.Stop();
                }
                activators.Clear();
            }

            m_scene.Dispose();
            m_scene = null;
        }

        #region Nested

        /// <summary>
        /// Wraps one cup: its button, its text objects, its actions grouped by name, and a map from
        /// amount to the name of the colour action for that amount.
        /// </summary>
        class ThimbleSelectedItem : IDisposable
        {
            /// <summary>
            /// Keyed by amount; the int passed to SetColor widens to double for the lookup.
            /// </summary>
            private Dictionary<double, string> colorsMap = new Dictionary<double, string>();

            public ParallelAction this[string actionKey]
            {
                // Throws for any name the constructor did not collect.
                get { return actions[actionKey]; }
            }

            /// <summary>
            /// Records the amount, then starts that amount's colour action on the given activator,
            /// replacing whatever it was running.
            /// </summary>
            public void SetColor(int value, ActionActivator activator)
            {
                Value = value;
                activator.Action = this[colorsMap[value]];
                activator.Start();
            }

            public int Value { get; set; }

            private readonly Dictionary<FastString, ParallelAction> actions = new Dictionary<FastString, ParallelAction>();
            private readonly List<TextSceneObject> texts = new List<TextSceneObject>();

            public ThimbleSelectedItem(PluginConfiguration config, SceneObject scene, int itemIndex, IEnumerable<int> values)
            {
                // Cups are numbered from one in the scene: index 0 finds "bonus/round2/cup1".
                var index = itemIndex + 1;
                var aItem = scene.FindById<SceneObject>("bonus/round2" + "/cup" + index);
                // The first StackedButton under the cup; a cup without one throws.
                Button = aItem.FindByType<StackedButton>().First();

                List<SceneObject> list = aItem.FindByType<SceneObject>();
                var rawActions = new Dictionary<FastString, List<AbstractIntervalAction>>();

                // Colour names are the configuration's bonus keys in their enumeration order;
                // SetColor uses each as an action name, so it must match one collected below.
                var listColors = config.BonusConfiguration.Keys.ToList();

                // Values are paired with colour names by position. A duplicate value throws on
                // Add, and more values than names throws on the index. For example, values 50, 100
                // and 200 map to the first, second and third names.
                if (values != null)
                {
                    int i = 0;
                    foreach (var value in values)
                    {
                        colorsMap.Add(value, listColors[i]);
                        ++i;
                    }
                }
                
                // Only the listed action names are kept; same-named actions from different child
                // objects are grouped and later play together.
                foreach (SceneObject so in list)
                {
                    Dictionary<FastString, AbstractIntervalAction>.Enumerator en = so.Actions.GetEnumerator();
                    while (en.MoveNext())
                    {
                        if (en.Current.Key.Equals("roll"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }
                        if (en.Current.Key.Equals("pick"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }
                        if (en.Current.Key.Equals("button"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }
                        if (en.Current.Key.Equals("win"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }

                        if (en.Current.Key.Equals("bonus/round2/results_pair_dimmed"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }

                        if (en.Current.Key.Equals("bonus/round2/result_dimmed"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }

                        if(en.Current.Key.Equals("bonus/round2/end_game"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }

                        if(en.Current.Key.Equals("bonus/round2/pair"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }

                        if (en.Current.Key.Equals("blue"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }

                        if (en.Current.Key.Equals("pink"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }

                        if (en.Current.Key.Equals("cian"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }

                        if (en.Current.Key.Equals("yellow"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }

                        if (en.Current.Key.Equals("green"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }

                        if (en.Current.Key.Equals("red"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }

                        if (en.Current.Key.Equals("animshine"))
                        {
                            AddAction(rawActions, en);
                            continue;
                        }
                    }
                }
                // Each name becomes one ParallelAction holding every action gathered under it.
                foreach (var actionPair in rawActions)
                {
                    actions.Add(actionPair.Key, new ParallelAction(actionPair.Value));
                }

                // These text objects receive the revealed amount from ShowResult and
                // RestoreResults.
                texts.AddRange(aItem.FindByType<TextSceneObject>());
            }

            /// <summary>
            /// Starts a list the first time a name is seen, then appends each later action of that
            /// name.
            /// </summary>
            private static void AddAction(Dictionary<FastString, List<AbstractIntervalAction>> parsedActions, Dictionary<FastString, AbstractIntervalAction>.Enumerator en)
            {
                List<AbstractIntervalAction> gameAction;
                if (!parsedActions.TryGetValue(en.Current.Key, out gameAction))
                {
                    gameAction = new List<AbstractIntervalAction>();
                    parsedActions.Add(en.Current.Key, gameAction);
                }

                gameAction.Add(en.Current.Value);
            }

            public StackedButton Button { get; private set; }
            public IEnumerable<TextSceneObject> TextSceneObjects
            {
                get
                {
                    return texts;
                }
            }
            public void Dispose()
            {

            }
        }

        #endregion
    }
}

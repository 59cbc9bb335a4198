/*
 * Runs a pick round where each tap reveals an icon type given by the server's levelAmount: four
 * prize symbols, a Wild that counts toward every prize, and a Bump. Create loads a win and a
 * dimmed scene for each type, builds per-type particle launchers that fly particles from a world
 * position to that type's placeholder, and hooks touch events that move a yellow border.
 * LaunchSelectedAnimation swaps the picked icon, plays particles and runs the "Selection", "Bump"
 * or "Final" executor state, with the final state dimming non-matching icons. FillUpPrizes assigns
 * picks to prizes, CreateRestoreQueue rebuilds them from saved lists, and Dispose unhooks events
 * and stops running actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common.Plugin.Model;

namespace Plugin.MiniGame
{
    public class Wild70sRound : RoundWithPrizes
    {
        /// <summary>
        /// Win icon scene per type, loaded from names such as "bonus/round/Star.object", since
        /// formatting an enum gives its name.
        /// </summary>
        private Dictionary<WinType, SceneResource> winIconeResources = new Dictionary<WinType, SceneResource>();
        /// <summary>
        /// Dimmed variant per type, e.g. "bonus/round/Star_dim.object", used by DimIcons at the
        /// end.
        /// </summary>
        private Dictionary<WinType, SceneResource> dimIconeResources = new Dictionary<WinType, SceneResource>();
        private const string BonusPath = "bonus/round/";
        private const string WinIconeObjectPattern = BonusPath + "{0}.object";
        private const string DimIconeObjectPattern = BonusPath + "{0}_dim.object";
        private const string ParticlesSourcePattern = BonusPath + "{0}_part.object";
        /// <summary>
        /// Placeholder id that particles fly to, e.g. "Lips_ph0".
        /// </summary>
        private const string ParticlesTargetPattern = "{0}_ph0";
        /// <summary>
        /// Per type: given a start position, spawns a particle object and returns the action that
        /// moves it to the placeholder.
        /// </summary>
        private Dictionary<WinType, Func<Vector2D, AbstractIntervalAction>> ParticlesLauncher = new Dictionary<WinType, Func<Vector2D, AbstractIntervalAction>>();
        private SceneObject _border;
        private SceneBuilder _builder;
        private List<ActionActivator> _activators;
        /// <summary>
        /// Collects Bump picks; its Level scales the displayed prize values in GetParameters.
        /// </summary>
        private readonly Prize PrizeBump = new Prize(0, -1);

        #region Helpers

        /// <summary>
        /// Values match the integer levelAmount sent by the server: -1 Bump, 0 Wild, and 1 to 4 map
        /// to Prizes[value - 1].
        /// </summary>
        private enum WinType
        {
            Bump = -1,
            Wild = 0,
            Pease = 1,
            Smile = 2,
            Star = 3,
            Lips = 4,
            
        }

        #endregion

        public Wild70sRound(Slots.Common.SlotsGame game, string path, XmlNode config, int roundId = 1) : base(game, path, config, roundId)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            _builder = new SceneBuilder(Game, contentManager);

            // Border object whose actions SetYellowBorder and HideYellowBorder play.
            _border = m_scene.FindById<SceneObject>("border");

            foreach (var item in m_items)
            {
                item.FirstButtonContainer.Touch += SetYellowBorder;
                item.FirstButtonContainer.TouchUp += HideYellowBorder;
            }

            // The Wild launcher looks up the other launchers only when invoked, so it works
            // whatever order Enum.GetValues yields the types in.
            foreach (WinType type in Enum.GetValues(typeof(WinType)))
            {
                if (type == WinType.Wild)
                {
                    // A Wild reveal fires the Lips, Star, Smile and Pease particles together from
                    // the same position.
                    ParticlesLauncher.Add(type,
                        posotion => new ParallelAction(new List<AbstractIntervalAction>
                        {
                            ParticlesLauncher[WinType.Lips].Invoke(posotion),
                            ParticlesLauncher[WinType.Star].Invoke(posotion),
                            ParticlesLauncher[WinType.Smile].Invoke(posotion),
                            ParticlesLauncher[WinType.Pease].Invoke(posotion)
                        }));
                }
                else
                {
                    // Bump reuses the Star particle scene but still flies to its own placeholder,
                    // "Bump_ph0".
                    string pathToParticlesWith = String.Format(ParticlesSourcePattern, type == WinType.Bump ? WinType.Star : type);
                    string pathToParticlesTarget = String.Format(ParticlesTargetPattern, type);
                    // The resource and target are fetched once here and captured by the closure
                    // for every later launch.
                    SceneResource resources = contentManager.Load<SceneResource>(pathToParticlesWith);
                    SceneObject target = m_scene.FindById<SceneObject>(pathToParticlesTarget);
                    ParticlesLauncher.Add(type,
                        posotion =>
                        {
                            SceneObject particles = _builder.BuildSceneObject<SceneObject>("root", resources);
                            particles.Model.Position = posotion;
                            particles.DrawOrder = int.MaxValue - 100;
                            m_scene.AddChild(particles);

                            // Linear interpolation a + (b - a) * c toward the target object over a
                            // duration of 920.
                            return new MoveToObject(particles, target).WithInterpolateFunction((a, b, c) => a + (b - a) * c).WithDuration(920f);
                        });
                }
                
                // Both scenes are loaded for every type, Wild and Bump included, so each needs a
                // win and a dim object.
                winIconeResources.Add(type, contentManager.Load<SceneResource>(string.Format(WinIconeObjectPattern, type)));
                dimIconeResources.Add(type, contentManager.Load<SceneResource>(string.Format(DimIconeObjectPattern, type)));
            }

            // Distinct collapses equal prize values into one. On restore, each value is divided by
            // (Bump count in RESTORE_ICONS + 1); e.g. two -1 entries give bumps 3, so 300 becomes
            // 100.
            IEnumerable<int> values = response.values.Distinct();
            if (startParams.IsRestored)
            {
                List<int> restoredValues = response.GetAdditionalValueList<int>("RESTORE_ICONS");
                int bumps = restoredValues.Count(x => x == -1) + 1;
                values = values.Select(x => x / bumps);
            }
            
            SetPrizes(values.ToList());
        }

        private void HideYellowBorder(SceneObject sceneObject, Touch touch, Touch upTouch)
        {
            new ActionActivator(Game)
            {
                // Returns the border to its "default" action when the touch ends.
                Action = _border.GetAction("default")
            }.Start();
        }

        private void SetYellowBorder(SceneObject sceneObject, Touch touch)
        {
            // Index of the touched button among the items, formatted into ItemPattern to pick the
            // border action for that position.
            int selection = m_items.Select(x => x.FirstButtonContainer).ToList().IndexOf(sceneObject);
            string actionName = string.Format(m_configReader.ItemPattern, selection);
            new ActionActivator(Game)
            {
                Action = _border.GetAction(actionName)
            }.Start();
        }

        #region Overrides of Round

        protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
        {
        }

        /// <summary>
        /// Yields each prize's Level ("3final" for level 3 once finished), each value times (1 +
        /// PrizeBump.Level) as a comma-separated string, userSelection, levelAmount, then the
        /// levels again with 3 shown as 0. With Level 2 a value of 1000 shows as 3000. Evaluated
        /// lazily, when the caller materializes it.
        /// </summary>
        private IEnumerable<object> GetParameters(BonusLevelResponse response, bool isFinished)
        {
            foreach (Prize prize in Prizes)
            {
                if (isFinished && prize.Level == 3)
                {
                    yield return "3final";
                }
                else
                {
                    yield return prize.Level;
                }
            }

            foreach (Prize prizeValue in Prizes)
            {
                yield return Plugin.Common.StringFormater.StringSeparatedByCommaFromNumber(prizeValue.Value * (1 + PrizeBump.Level));
            }

            yield return response.userSelection;
            yield return response.levelAmount;

            foreach (Prize prize in Prizes)
            {
                yield return prize.Level == 3 ? 0 : prize.Level;
            }
        }

        private Vector2D GetWorldPosition(SceneObject scene)
        {
            // Adds local positions up the parent chain until a direct child of m_scene; an icon at
            // (10,5) in a container at (100,200) gives (110,205).
            return scene.Model.Position + (scene.Parent == m_scene ? Vector2D.Zero : GetWorldPosition(scene.SceneParent));
        }

        /// <summary>
        /// Running activators are kept so Dispose can stop them; the list is created on first use.
        /// </summary>
        private void AddAction(AbstractAction action)
        {
            if (_activators == null)
            {
                _activators = new List<ActionActivator>();
            }
            ActionActivator activator = new ActionActivator(Game) { Action = action };
            activator.Start();
            _activators.Add(activator);
        }

        protected override void OnRoundItemSelected(int selection = -1)
        {
            // Touch is turned off before the base handling so a second tap cannot register a pick.
            SetRoundTouchable(false);
            base.OnRoundItemSelected(selection);
        }

        protected override void LaunchSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // E.g. levelAmount 3 becomes Star and -1 becomes Bump; a value outside -1..4 has no
            // dictionary entry and throws on lookup.
            WinType type = (WinType) (int) response.levelAmount;
            SceneObject newIcon = ReplaceIcon(m_items[selection], winIconeResources[type]);
            IEnumerable<object> parameters = GetParameters(response, isMinigameFinished);

            // The new icon's default action and the particle flight start together from the icon's
            // world position.
            AddAction(new ParallelAction(
                new[]
                {
                    newIcon.GetAction(string.Empty),
                    ParticlesLauncher[type].Invoke(GetWorldPosition(newIcon))
                }));
            if (!isMinigameFinished)
            {
                // A negative levelAmount runs the "Bump" state, any other the "Selection" state.
                m_executorStates.Execute(Scene, response.levelAmount < 0 ? "Bump" : "Selection", parameters.ToArray());
            } else
            {
                // The final state receives a "DimIcons" init action that dims icons using
                // response.icons.
                Dictionary<string, AbstractAction> initActionsInState = new Dictionary<string, AbstractAction>
                {
                    {
                        "DimIcons",
                        CreateExecutorAction(() => DimIcons(response.icons))
                    }
                };

                m_executorStates.Execute(Scene, "Final", parameters.ToArray(), initActionsInState);
            }
            // Touch comes back once the executor finishes; the handler then removes itself.
            m_executorStates.OnExecuteEnded += m_executorStates_OnExecuteEnded;
            SetRoundTouchable(false);
        }

        private void m_executorStates_OnExecuteEnded(object sender, SMEditor.App.AutoGenerate.ExecuteArgs e)
        {
            m_executorStates.OnExecuteEnded -= m_executorStates_OnExecuteEnded;
            SetRoundTouchable(true);
        }

        /// <summary>
        /// icons holds one type per item position. Each item is checked against its type's prize:
        /// Bump uses PrizeBump, Wild the first prize, 1 to 4 Prizes[type - 1]. Items already in
        /// that prize keep their win icon; the rest get the dim version, all animated in one
        /// parallel action.
        /// </summary>
        private void DimIcons(IReadOnlyList<int> icons)
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            for (int i = 0; i < icons.Count; i++)
            {
                WinType type = (WinType) icons[i];
                Prize prize = type == WinType.Bump ? PrizeBump : (type == WinType.Wild ? Prizes.First() : Prizes[(int)type - 1]);
                if (prize.ContainsItem(m_items[i]))
                {
                    continue;
                }

                SceneObject newIcon = ReplaceIcon(m_items[i], dimIconeResources[type]);

                actions.Add(newIcon.GetAction(string.Empty));
            }

            AddAction(new ParallelAction(actions));
        }

        /// <summary>
        /// Builds the new icon, gives it the old icon's position and a high draw order, and swaps
        /// it into the old icon's parent.
        /// </summary>
        private SceneObject ReplaceIcon(RoundItem item, SceneResource resource)
        {
            SceneObject newIcon = _builder.BuildSceneObject<SceneObject>("root", resource);
            SceneObject oldIcon = item.Container;
            newIcon.DrawOrder = int.MaxValue - 100;
            newIcon.Model.Position = oldIcon.Model.Position;
            SceneObject oldParent = oldIcon.SceneParent;
            oldParent.RemoveChild(oldIcon);
            oldParent.AddChild(newIcon);

            return newIcon;
        }

        /// <summary>
        /// Wild adds the pick to every prize, Bump to PrizeBump, others to one prize; e.g.
        /// levelAmount 2 (Smile) goes to Prizes[1].
        /// </summary>
        protected override void FillUpPrizes(int selection, BonusLevelResponse response)
        {
            WinType type = (WinType)(int) response.levelAmount;
            if (type == WinType.Wild)
            {
                Prizes.ForEach(x => x.AddItem(m_items[selection], selection));
            }
            else
            {
                (type == WinType.Bump ? PrizeBump : Prizes[(int) type - 1]).AddItem(m_items[selection], selection);
            }
        }

        /// <summary>
        /// Pairs RESTORE_CHOISES[i] with RESTORE_ICONS[i]; the queue length follows the icons list,
        /// so the choices list needs at least as many entries.
        /// </summary>
        protected override Queue<BonusLevelResponse> CreateRestoreQueue(BonusLevelResponse bonusMessage)
        {
            List<int> restoredChoices = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            List<int> restoredValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            Queue<BonusLevelResponse> restored = new Queue<BonusLevelResponse>(restoredValues.Count);

            for (int i = 0; i < restoredValues.Count; i++)
            {
                BonusLevelResponse response = new BonusLevelResponse
                {
                    userSelection = restoredChoices[i],
                    levelAmount = restoredValues[i]
                };
                restored.Enqueue(response);
            }

            return restored;
        }

        /// <summary>
        /// Unhooks the border touch handlers, stops running actions, clears the per-type caches and
        /// disposes PrizeBump before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            foreach (var item in m_items)
            {
                item.FirstButtonContainer.Touch -= SetYellowBorder;
                item.FirstButtonContainer.TouchUp -= HideYellowBorder;
            }

            if (_activators != null)
            {
                foreach (ActionActivator actionActivator in _activators)
                {
                    actionActivator.Stop();
                }
                _activators.Clear();
                _activators = null;
            }

            if (winIconeResources != null)
            {
                winIconeResources.Clear();
                winIconeResources = null;
            }
            if (dimIconeResources != null)
            {
                dimIconeResources.Clear();
                dimIconeResources = null;
            }
            if (ParticlesLauncher != null)
            {
                ParticlesLauncher.Clear();
                ParticlesLauncher = null;
            }
            _border = null;
            _builder = null;
            PrizeBump.Dispose();

            base.Dispose();
        }

        #endregion
    }
}

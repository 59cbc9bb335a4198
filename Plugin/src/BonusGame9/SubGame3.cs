/*
 * Runs a pick-a-sword bonus round over 18 sword buttons and four value boxes. Create builds the
 * scene, sorts the box values, labels the boxes and starts a looping roll animation on every
 * sword. A button press reports its index through ItemSelected. Each server result from ShowResult
 * becomes an animation in which the sword flies into the box holding the won amount. Result
 * animations run one set at a time through a queue that ToNextAction advances, and the final pick
 * raises AnimationFinished. On a restored start, RestoreResults replays the earlier picks at once
 * instead of queueing them.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene.Resource;
using Evtero.Scene;
using Evtero.Scene.Widgets;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using Plugin.Common;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin.Model;
using XLog;
using ValvoRix.Infrastructure.State;

namespace Plugin.BonusGame9
{
	internal class SubGame3 : ISubGame9
	{
		/// <summary>
		/// Filled only by RestoreResults with the replayed icon indexes; after the replay, every
		/// button not in this list becomes touchable again.
		/// </summary>
		private readonly List<int> m_buttonsSelected = new List<int>();
		/// <summary>
		/// Non-null from a restored Create until RestoreResults finishes; while set, ShowItem and
		/// ShowAnimationResult take box values from response.values by m_count instead of from
		/// response.amount.
		/// </summary>
		private BonusLevelResponse m_restoreResponse;
		private const string Path = "bonus/round3/";
		private ISoundManager _mManager;

		private const string BUTTONS_PATTERN = "btn{0}";
		private string GetButton(int index)
		{
			return string.Format(BUTTONS_PATTERN, index);
		}

		private const int SELECTION_COUNT = 18;

		private Evtero.Scene.SceneObject m_scene;
		private SlotsGame m_game;

		private List<ActionActivator> m_activators;
		private ActionActivator[] m_currActivatorsSet;
		/// <summary>
		/// Activator sets waiting to run one after another; the capacity of 4 is only an initial
		/// size.
		/// </summary>
		private readonly Queue<ActionActivator[]> m_activatorsSetQueue = new Queue<ActionActivator[]>(4);

		private List<int> m_values;
		private bool m_stopRolling;
		private int m_coefficent;
		/// <summary>
		/// Position in response.values during a restore replay, advanced once per
		/// ShowAnimationResult call.
		/// </summary>
		private int m_count;

		#region Implementation of ISubGame9

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public event EventHandler AnimationTransition;
		public event EventHandler AnimationFinished;
		public SceneObject Scene
		{
			get { return m_scene; }
		}

		public string ContentPath
		{
			get { return Path; }
		}

		/// <summary>
		/// One list per box of the sword slots already used in it, with -1 marking a free slot.
		/// </summary>
		private readonly List<List<int>> m_indexes = new List<List<int>>();
		private readonly List<AbstractIntervalAction> rolling = new List<AbstractIntervalAction>();
		private ParallelAction m_Rollactions;
		private ActionActivator m_RollActiovator;
		private ActionActivator m_buttonactionActivator;
		private bool m_restore;
		public void Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response, StartParams startParams, int coefficent)
		{
			var sceneRes = contentManager.Load<SceneResource>(Path + "scene.object");
			var builder = new SceneBuilder();
			m_scene = builder.BuildScene(game, contentManager, sceneRes);

			m_game = game;
			m_coefficent = coefficent;
			FillSelectionControls();

			// Boxes get 3, 4, 5 and 6 slots, which is 18 in total, the same as SELECTION_COUNT.
			for (var i = 0; i < 4; i++) 
			{
				var captacity = i + 3;
				var list = new List<int>();
				for (var j = 0; j < captacity; j++) 
				{
					list.Add(-1);
				}
				m_indexes.Add(list);
			} 

			if (!startParams.IsRestored) 
			{
				m_values = response.values;
			} 
			else 
			{
				m_values = response.GetAdditionalValueList<int>("RESTORE_ICONS") ?? response.values;
				m_restoreResponse = response;
			}
			// Sorting ascending makes box{i+1} show the i-th smallest value, and GetIndexOfBox
			// maps an amount back through this order; for example [500,100,300] becomes
			// [100,300,500], so an amount of 300 gives index 1 and box2.
			m_values.Sort();
			for (var i = 0; i < m_values.Count; i++) 
			{
				SetValueText(string.Format(PATTERN_BOX, (i + 1)), m_values[i]);
			}

			_mManager = BaseSoundManager.Manager(game, StateType.MiniGame, new PackageInfo("game9_common.zip", "bonus/round3"));

			// Rolling starts here, before Start is called, and runs until bmi stops it.
			StartRoll();
		}

		protected virtual void EnableControls(bool enable)
		{
			foreach (var button in m_buttons)
				button.IsTouchable = enable;
		}

		private void OnItemSelected(int index)
		{
			m_buttons[index].IsTouchable = false;
			// Makes the next result animation attach bmi, which stops the shared rolling loop.
			m_stopRolling = true;
			Utils.SetVisibility(m_scene.FindById<SceneObject>(string.Format(ANIMATION_ROLL_SWORD, index + 1)), false);
			Log.Debug("SubGame3.OnItemSelected: " + index);
			if (ItemSelected != null)
			{
				ItemSelected(this, new ItemSelectedEventArgs(index));
			}
		}

		private List<Evtero.Scene.Widgets.Button> m_buttons;

		private void FillSelectionControls()
		{
			m_buttons = new List<Evtero.Scene.Widgets.Button>(SELECTION_COUNT);
			for (var i = 0; i < SELECTION_COUNT; i++)
			{
				var button = m_scene.FindById<StackedButton>(GetButton(i + 1));
				m_buttons.Add(button);
				// Copied into a local so that each delegate keeps its own index; the for variable
				// is shared across iterations, so the delegates would otherwise all see its final
				// value.
				var choose = i;
				button.Up += delegate { OnItemSelected(choose); };
				button.Touch += delegate { OnPressedButton(choose); };
			}
		}

		private const string SELECTEN_PATTERN = "bonus/round3/sword{0}";
		private const string ANIMATION_SWORD_UP = "up{0}";
		private const string ANIMATION_ROLL_SWORD = "roll{0}";
		private const string ANIMATION_SHINE_SWORD = "shine{0}";
		private const string ANIMATION_STATIC_SWORD = "static{0}";

		/// <summary>
		/// Builds one roll animation per sword, runs them together and wraps them in a RepeatAction
		/// so they loop.
		/// </summary>
		private void StartRoll()
		{
			for (var i = 0; i < SELECTION_COUNT; i++)
			{
				if (m_buttons[i] != null)
				{
					var actions = new List<AbstractIntervalAction>();
					actions.AddRange(Utils.BuildItemActions(m_scene, string.Format(SELECTEN_PATTERN, i + 1),
															string.Format(ANIMATION_ROLL_SWORD, i + 1)));
					var item = new ParallelAction(actions);
					rolling.Add(item);
				}
			}
			m_Rollactions = new ParallelAction(rolling);
			m_RollActiovator = new ActionActivator(m_game, new RepeatAction(m_Rollactions));
			m_RollActiovator.Start();
		}

		private void OnPressedButton(int index)
		{
			var actions = new List<AbstractIntervalAction>();
			actions.AddRange(Utils.BuildItemActions(m_scene, string.Format(SELECTEN_PATTERN, index + 1),
													string.Format(ANIMATION_SHINE_SWORD, index + 1)));
			var targetAction = new ParallelAction(actions);
			m_buttonactionActivator = new ActionActivator(m_game, targetAction);
			m_buttonactionActivator.Start();
			// When the button's state next changes, OnUpButton swaps the shine animation for the
			// static one.
			m_buttons[index].StateChanged += delegate { OnUpButton(index); };
		}

		private void OnUpButton(int index)
		{
			var actions = new List<AbstractIntervalAction>();
			actions.AddRange(Utils.BuildItemActions(m_scene, string.Format(SELECTEN_PATTERN, index + 1),
													string.Format(ANIMATION_STATIC_SWORD, index + 1)));
			var targetAction = new ParallelAction(actions);
			new ActionActivator(m_game, targetAction).Start();
		}

		public void Start()
		{
			// The event is invoked without a null check, so a handler must be attached before
			// Start is called.
			AnimationTransition(this, EventArgs.Empty);
			_mManager.Play("bg_music", true);
		}

		/// <summary>
		/// Replays every saved pick as one sequence and starts it directly rather than through the
		/// queue, because m_restore is true when AddActivatorsSet is called.
		/// </summary>
		public void RestoreResults()
		{
			if (m_restoreResponse == null)
				return;

			var icons = m_restoreResponse.icons;
			if (icons == null)
			{
				m_restoreResponse = null;
				return;
			}

			m_restore = true;
			m_stopRolling = true;
			var actions = new List<AbstractIntervalAction>();
			for (var i = 0; i < icons.Count; i++)
			{
				m_buttonsSelected.Add(icons[i]);
				// Each ShowItem call advances m_count, so the i-th replayed pick uses
				// response.values[i] for its box.
				var selectIcon = ShowItem(m_restoreResponse, m_restoreResponse.icons[i]);
				selectIcon.Beginning += (() => _mManager.Play("item_win", false));
				actions.Add(selectIcon);
			}
			var seqAction = new SequenceAction(actions);
			
			// All buttons are disabled while the replay plays, and only the unpicked ones are
			// re-enabled when it is done.
			Utils.SubscribeFireOnceEvent(a => seqAction.Beginning += a, a => seqAction.Beginning -= a,
				() => EnableControls(false));
			Utils.SubscribeFireOnceEvent(b => seqAction.Done += b, b => seqAction.Done -= b,
					() =>
						{
							for (var i = 0; i < SELECTION_COUNT; i++)
							{
								if (!m_buttonsSelected.Contains(i))
									m_buttons[i].IsTouchable = true;
							}
						});
		        
			var activator = new ActionActivator(m_game, seqAction);
			AddActivatorsSet(new[] {activator}, m_restore);
			// Cleared again so that later live results go through the queue.
			m_restore = false;
			m_restoreResponse = null;
		}

		/// <summary>
		/// Stops every activator the class started, whether queued, force-started, current, rolling
		/// or from a button press, and then disposes the sound manager and the scene.
		/// </summary>
		public void Destroy()
		{
			foreach (var activators in m_activatorsSetQueue)
			{
				foreach (var activator in activators)
					activator.Stop();
			}
			m_activatorsSetQueue.Clear();

			if (m_activators != null)
			{
				foreach (var activator in m_activators)
					activator.Stop();
				m_activators = null;
			}

			if (m_currActivatorsSet != null)
			{
				foreach (var activator in m_currActivatorsSet)
					activator.Stop();
				m_currActivatorsSet = null;
			}

			if (m_RollActiovator != null)
			{
				m_RollActiovator.Stop();
				m_RollActiovator = null;
			}

			if (m_buttonactionActivator != null)
			{
				m_buttonactionActivator.Stop();
				m_buttonactionActivator = null;
			}

			if (_mManager != null)
			{
				_mManager.Dispose();
				_mManager = null;
			}

			m_scene.Dispose();
			m_scene = null;
		}
		#region Implementation of ISubGame9
		public ISoundManager Manager
		{
			get { return _mManager; }
		}

		/// <summary>
		/// Unless a restore is in progress, the animation is queued behind any result that is still
		/// playing.
		/// </summary>
		public void ShowResult(BonusLevelResponse response, int localSelection)
		{
			var selectedIcon = ShowItem(response, localSelection);
			selectedIcon.Beginning += (() => _mManager.Play("item_win", false));
			AddActivatorsSet(new[] {new ActionActivator(m_game, selectedIcon)}, m_restore);
		}

		private AbstractIntervalAction ShowItem(BonusLevelResponse response, int localSelection)
		{
			AbstractIntervalAction actionResult;
			// A full icons list (all 18 picks made) means this is the last pick, and during a
			// restore only the final replayed pick counts as last. It adds the
			// winning-box highlight and raises AnimationFinished instead of advancing the queue.
			// Earlier picks advance it through ToNextAction.
			if (response.icons.Count == SELECTION_COUNT &&
				(m_restoreResponse == null || m_count == response.icons.Count - 1))
			{
				// Finds the box holding the won amount so that the winning highlight lands on it.
				var indexOfBox = GetIndexOfBox((int) response.amount);
				var actions = new List<AbstractIntervalAction>();
				actions.AddRange(Utils.BuildItemActions(m_scene, string.Format(PATTERN_BOX, (indexOfBox + 1)),
														string.Format(ANIMATION_BOX_WIN, (indexOfBox + 1))));
				var boxShine = new ParallelAction(actions);

				actionResult = new SequenceAction(ShowAnimationResult(response, localSelection), boxShine);
				actionResult.Beginning += () => _mManager.Play("end_win", false);
				actionResult.Done += () => AnimationFinished(this, EventArgs.Empty);
			}
			else
			{
				actionResult = new SequenceAction(ShowAnimationResult(response, localSelection));
				// A non-final result passes control to the next queued set when it ends.
				actionResult.Done += () => ToNextAction();
			}
			// Attached only once a pick has been made and rolling is still running; bmi nulls the
			// roll activator, so later results skip this step.
			if(m_stopRolling && m_RollActiovator != null)
			{
				actionResult.Beginning += bmi;
			}
			return actionResult;
		}

		public void RollbackSelectionChanges(int userSelection, int localSelection)
		{
			// When the server's pick differs from the local one, the touchability of the two
			// buttons is swapped.
			if (userSelection != localSelection)
			{
				m_buttons[userSelection].IsTouchable = false;
				m_buttons[localSelection].IsTouchable = true;
			}
		}

		private const string PATTERN_TO_BOX = "to_box_sword{0}{1}";
		private const string ANIMATION_TO_BOX = "swords/to_box/to_box_sword{0}{1}";
		private const string PATTERN_BOX = "box{0}_anim";


		private const string ANIMATION_BOX_SHINE = "boxes/box{0}_shine";
		private const string ANIMATION_BOX_WIN = "boxes/box{0}_win";

		/// <summary>
		/// Raises the picked sword and hides it, then flies a sword into a free slot of the target
		/// box while that box shines.
		/// </summary>
		private AbstractIntervalAction ShowAnimationResult(BonusLevelResponse response, int localSelection)
		{
			int indexOfBox;
			if (m_restoreResponse != null)
			{
				// During a restore the box comes from the saved values in pick order; for example,
				// with m_count 2 it uses values[2] and m_count becomes 3.
				indexOfBox = GetIndexOfBox(response.values[m_count]);
				m_count++;
			}
			else
			{
				indexOfBox = GetIndexOfBox((int) response.amount);
			}

			var boxPick = GetIndexOfPick(indexOfBox);

			var actionsUp = new List<AbstractIntervalAction>();
			actionsUp.AddRange(Utils.BuildItemActions(m_scene, string.Format(SELECTEN_PATTERN, localSelection + 1),
													  string.Format(ANIMATION_SWORD_UP, localSelection + 1)));
			var up = new ParallelAction(actionsUp);
			up.Done += () => Utils.SetVisibility(m_scene.FindById<SceneObject>(string.Format(SELECTEN_PATTERN, localSelection + 1)), false);

			var actionsToBox = new List<AbstractIntervalAction>();

			actionsToBox.AddRange(Utils.BuildItemActions(m_scene, string.Format(PATTERN_TO_BOX, (indexOfBox + 1), (boxPick + 1)),
														 string.Format(ANIMATION_TO_BOX, (indexOfBox + 1), (boxPick + 1))));

			var toBox = new ParallelAction(actionsToBox);

			var actionsBox = new List<AbstractIntervalAction>();
			actionsBox.AddRange(Utils.BuildItemActions(m_scene, string.Format(PATTERN_BOX, (indexOfBox + 1)),
													   string.Format(ANIMATION_BOX_SHINE, (indexOfBox + 1))));
			var boxShine = new ParallelAction(actionsBox);
			var parallelAction = new ParallelAction(toBox, boxShine);

			return new SequenceAction(up, parallelAction);
		}

		/// <summary>
		/// Draws random slot numbers until it gets one not yet used in that box, then writes it
		/// into the first -1 entry; for example, box 0 holding [2,-1,-1] might draw 0 and become
		/// [2,0,-1].
		/// </summary>
		private int GetIndexOfPick(int indexOfBox)
		{
			var rnd = new Random();
			var result = 0;
			do
			{
				result = rnd.Next(0, m_indexes[indexOfBox].Count);
			} while (m_indexes[indexOfBox].Contains(result));

			for (var i = 0; i < m_indexes[indexOfBox].Count; i++)
			{
				if(m_indexes[indexOfBox][i] == -1)
				{
					m_indexes[indexOfBox][i] = result;
					break;
				}
			}
				
			return result;
		}

		/// <summary>
		/// Returns the first index whose value equals the amount, or -1 when there is no match.
		/// </summary>
		private int GetIndexOfBox(int amount)
		{
			for (var i = 0; i < m_values.Count; i++)
			{
				if (m_values[i] == amount)
				{
					return i;
				}
			}
			return -1;
		}
		#endregion


		#endregion

		private void SetValueText(string obj, int value)
		{
			var sceneObject = m_scene.FindById<SceneObject>(obj);
			if (sceneObject != null)
			{
				foreach (var label in sceneObject.FindByType<TextSceneObject>())
				{
					// Integer division drops any remainder, so 2550 with a coefficient of 100 is
					// formatted from 25; the coefficient must not be zero.
					label.Text = StringFormater.StringSeparatedByCommaFromNumber(value/m_coefficent);
				}
			}
		}

		/// <summary>
		/// A forced set starts at once and is kept only so Destroy can stop it; any other set
		/// starts only when nothing is current and the queue is empty, and waits in the queue
		/// otherwise.
		/// </summary>
		private void AddActivatorsSet(ActionActivator[] activatorsSet, bool forceActivatorStart = false)
		{
			if (forceActivatorStart)
			{
				if (m_activators == null)
					m_activators = new List<ActionActivator>(4);

				foreach (var activator in activatorsSet)
				{
					m_activators.Add(activator);
					activator.Start();
				}
			}
			else
			{
				if (m_activatorsSetQueue.Count <= 0 && m_currActivatorsSet == null)
				{
					m_currActivatorsSet = activatorsSet;
					foreach (var activator in activatorsSet)
					{
						activator.Start();
					}
				}
				else
				{
					m_activatorsSetQueue.Enqueue(activatorsSet);
				}
			}
		}

		/// <summary>
		/// Clears the finished set before checking the queue, so a later AddActivatorsSet can start
		/// immediately when the queue is empty.
		/// </summary>
		private void ToNextAction()
		{
			m_currActivatorsSet = null;
			if (m_activatorsSetQueue.Count > 0)
			{
				var nextActivatorsSet = m_activatorsSetQueue.Dequeue();
				m_currActivatorsSet = nextActivatorsSet;
				foreach (var activator in nextActivatorsSet)
					activator.Start();
			}
		}
		private static readonly Logger Log = LogManager.Default.GetLogger(typeof(SubGame3).Name);
		/// <summary>
		/// Hooks Stop onto the rolling actions' Done, so the roll activator is stopped when the
		/// current rolling pass completes; nulling the field makes repeat calls do nothing.
		/// </summary>
		private void bmi()
		{
			if(m_RollActiovator != null)
			{
				m_Rollactions.Done += m_RollActiovator.Stop;
				m_RollActiovator = null;
			}
			_mManager.Play("item_win", false);
		}
	}
}

/*
 * A pick-and-match bonus round with fifteen selection buttons and five tables, each table holding
 * three hidden items and labelled with an amount read from the start message. Each server response
 * carries an amount; GetTable matches it to a table, PickItem takes that table's next item in a
 * per-table shuffled order, and BuildShowdownAction turns the pick into one animation. The
 * animation throws and flies a thing from the pressed button onto the item, then advances the
 * table and its found items to the next state. On restore, Create rebuilds one such animation per
 * earlier pick and Start replays them in sequence with controls disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Actions;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Scene.Widgets;
using Slots.Common;
using Slots.Common.Plugin;	
using Slots.Common.Plugin.Model;
using MinigameEngine;


namespace Plugin.MiniGame {
	public class MiniGame11 : SmartMiniGamePlugin {
		/// <summary>
		/// Size of the pool of streamed players for the per-pick win sound, so several picks in
		/// quick succession can each get a player.
		/// </summary>
		private const int ITEM_WIN_COUNT = 10;
		private const int SELECTION_COUNT = 15;
		private const int ITEMS_COUNT = 3;
		private const int TABLES_COUNT = 5;
		private const string SELECTION_PATTERN = "num_{0}";
		private const string ITEM_PATTERN = "item{0}_{1}";
		private const string THING_PATTERN = "thing_anim_{0}";

		private List<SelectedItem> m_tables = new List<SelectedItem>(TABLES_COUNT);
		private List<SelectedItem> m_jails = new List<SelectedItem>(TABLES_COUNT);
		private List<SelectedItem> m_itemAnimations = new List<SelectedItem>(ITEMS_COUNT);
		private List<SelectedItem> m_thingAnimations = new List<SelectedItem>();
		private List<SceneObject> m_thingObjects = new List<SceneObject>();
		private List<string[]> m_itemStatesMap = new List<string[]>();
		private List<AbstractIntervalAction> m_restoredActions = new List<AbstractIntervalAction>();
		/// <summary>
		/// Pick counts per item, indexed by pack * ITEMS_COUNT + item; SELECTION_COUNT (15) equals
		/// TABLES_COUNT * ITEMS_COUNT, so every item has a slot.
		/// </summary>
		private readonly int[] m_tableSelectionMade = new int[SELECTION_COUNT];
		/// <summary>
		/// Picks made per table, used as the index into m_tableStates and each item's state array:
		/// 1 is "single", 2 is "pair", 3 is "win".
		/// </summary>
		private readonly int[] m_tableAnimationIds = new int[TABLES_COUNT];
		private readonly int[] m_amounts = new int[TABLES_COUNT];
		/// <summary>
		/// Per table, the order in which its three items are revealed; each row is a permutation of
		/// 0..2.
		/// </summary>
		private readonly int[,] m_items = new int[TABLES_COUNT, ITEMS_COUNT];
		/// <summary>
		/// Per table, how many items PickItem has already handed out, which is the next column to
		/// read in m_items.
		/// </summary>
		private readonly int[] m_foundItemsCount = new int[TABLES_COUNT];
		protected List<StreamingPlayer> m_itemWinSounds = new List<StreamingPlayer>(ITEM_WIN_COUNT);

		private string[] m_tableStates = {"simple", "single", "pair", "win"};
		private string[] m_itemStates = {"icon", "single", "pair", "win"};
		private string[] m_thingStates = {"glass", "earnings", "lipstick", "glasses", "comb", "smartphone", "pen", "card",
			"fingerprint", "pipe", "drugs", "footprint", "camera", "purse", "pin", "thing_anim"};

		public MiniGame11(Slots.Common.Plugin.GameService gameService, StartParams startParams)
			: base(1, 11, gameService, startParams) {
		}

		public override void Create(SlotsGame game, IContentManager commonContentManager) {
			base.Create(game, commonContentManager);
			// RESTORE_ICONS supplies at least the five table amounts, read by position into
			// m_amounts.
			var values = m_bonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
			var messageValues = m_bonusStartGameMessage.values;
			for (int i = 0; i < SELECTION_COUNT; ++i) {
				string[] states = { string.Format(THING_PATTERN, i)};
				var thingObject = m_mainScene.FindById<SceneObject>(string.Format(THING_PATTERN, i));
				thingObject.Visible = false;
				thingObject.DrawOrder = 1000;
				// Thing animations and objects are added in button order, so list index i matches
				// thing_anim_i.
				m_thingAnimations.Add(new SelectedItem(ref m_mainScene, states, THING_PATTERN, i));
				m_thingObjects.Add(thingObject);
			}
			for (int i = 0; i < TABLES_COUNT; ++i) {
				m_amounts[i] = values[i];
				var table = new SelectedItem(ref m_mainScene, m_tableStates, "table_{0}", i);
				table.SetItemText(ref m_mainScene, i, m_amounts[i]);
				m_tables.Add(table);
				var jail = new SelectedItem(ref m_mainScene, "toJail", "toJail_{0}", i);
				m_jails.Add(jail);
				for (int j = 0; j < ITEMS_COUNT; ++j) {
					m_items[i, j] = j;
					// Called in table-major order, so m_itemAnimations and m_itemStatesMap end up
					// indexed by pack * ITEMS_COUNT + item, the same index BuildShowdownAction
					// uses.
					BuildItemAnimations(i, j);
				}
				// Three random swaps of two entries each; whatever indices come out, the row stays
				// a permutation of 0..2.
				for (int j = 0; j < ITEMS_COUNT; ++j) {
					int index1 = StaticRandom.Instance.Next(ITEMS_COUNT);
					int index2 = StaticRandom.Instance.Next(ITEMS_COUNT);
					int tmp = m_items[i, index1];
					m_items[i, index1] = m_items[i, index2];
					m_items[i, index2] = tmp;
				}
			}
			// On restore, icons[k] is treated as the button pressed at step k and values[k] as the
			// amount returned for it; each step's actions are built now, in order, so the
			// per-table counters advance as they did originally.
			if (m_startParams.IsRestored && m_bonusStartGameMessage.icons != null) {
				for (int k = 0; k < m_bonusStartGameMessage.icons.Count; ++k) {
					int value = m_bonusStartGameMessage.icons[k];
					int messageValue = messageValues[k];
					var action = BuildShowdownAction(messageValue, value);
					m_restoredActions.Add(action);
				}
			}
			for (int i = 0; i < ITEM_WIN_COUNT; ++i) {
				var sound = m_soundManager.CreateStreamedSound(GetSoundPath("item_win"));
				m_itemWinSounds.Add(sound);
			}
		}

		protected override void OnStartBtnPressed() {
			base.OnStartBtnPressed();
			m_soundManager.Stop("bg_music");
			m_soundManager.Play("start_bonus_song", true, false);
		}

		public override void Start() {
			// The restored picks play as one sequence before base start, with input off until the
			// last one is done.
			if (m_startParams.IsRestored && m_restoredActions.Count > 0) {
				var sequence = new SequenceAction(m_restoredActions);
				sequence.Beginning +=
					() => {
						EnableControls(false);
					};
				sequence.Done +=
					() => {
						EnableControls(true);
					};
				AddActivator(new ActionActivator(m_game, sequence), true);
			}
			base.Start();
		}

		protected override void RollbackSelectionChanges(int userSelection, int localSelection) {
			// Makes the button from the local selection touchable again and locks the one the
			// server reports, when the two differ.
			if (userSelection != localSelection && m_mainScene != null) {
				var previous = m_mainScene.FindById<StackedButton>(GetButton(localSelection));
				var current = m_mainScene.FindById<StackedButton>(GetButton(userSelection));
				previous.IsTouchable = true;
				current.IsTouchable = false;
			}
		}

		protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage) {
			m_totalWin = bonusStartGameMessage.amount;
		}

		/// <summary>
		/// Builds the full reveal for one pick. Example: amount matching table 2 on its second pick
		/// gives pack 2; the item is m_items[2, 1]; m_tableAnimationIds[2] becomes 2, so the table
		/// plays "pair" and every already found item in indices 6..8 plays its "_pair" state.
		/// </summary>
		private AbstractIntervalAction BuildShowdownAction(int value, int localSelection) {
			int pack = GetTable(value);
			int item = PickItem(pack);
			int index = pack * ITEMS_COUNT + item;
			int from = pack * ITEMS_COUNT;
			int to = from + ITEMS_COUNT;
			List<AbstractIntervalAction> itemWinnersAnimations = new List<AbstractIntervalAction>();

			// Counters must advance before the state lookups below, which index by the new count.
			m_tableSelectionMade[index] += 1;
			m_tableAnimationIds[pack] += 1;
			// Only items of this table that have been found so far animate into the new state.
			for (int i = from; i < to; ++i) {
				if (m_tableSelectionMade[i] > 0) {
					var itemWinnerAnimation = new SequenceAction(
						m_itemAnimations[i].GetAnimation(
							m_itemStatesMap[i][m_tableAnimationIds[pack]]));
					itemWinnersAnimations.Add(itemWinnerAnimation);
				}
			}

			var itemObject = Scene.FindById<SceneObject>(string.Format(ITEM_PATTERN, pack, item));
			// Placed at the pressed button now, and again at Beginning, so the flight starts there
			// even if the action is built long before it runs.
			m_thingObjects[index].Model.Position = m_selectionControls[localSelection].Model.Position;
			// The jail animation is included only for the pick that finishes the minigame.
			AbstractIntervalAction toJailAnimation = m_isMinigameFinished ?
				m_jails[pack].GetAnimation("toJail") : new EmptyAction();
			var throwItemAnimation = new SequenceAction(m_thingAnimations[index].GetAnimation(
				string.Format(THING_PATTERN, index)));
			var tableAnimation = new SequenceAction(m_tables[pack].GetAnimation(m_tableStates[m_tableAnimationIds[pack]]));
			var flyingAnimation = BuildFlyingAnimation(m_thingObjects[index], itemObject);
			flyingAnimation.Done += () => {
				m_thingObjects[index].Visible = false;
			};
			var delayAction = new EmptyAction { Duration = 200 };
			var animation = new SequenceAction(
				throwItemAnimation,
				delayAction,
				flyingAnimation,
				new ParallelAction(
					tableAnimation,
					new ParallelAction(itemWinnersAnimations),
					toJailAnimation)
			);
			if (m_isMinigameFinished) {
				animation.Beginning += () => {
					m_soundManager.Play("final_item_win", false, false);
				};
			} else {
				var sound = GetItemWinSound();
				// The sound is chosen when the action is built; if every pooled player was busy it
				// is null and the pick plays silently.
				animation.Beginning += () => {
					if (sound != null && !sound.IsDisposed) {
						sound.Play();
					}
				};
			}
			animation.Beginning += () => {
				m_thingObjects[index].Model.Position =
					m_selectionControls[localSelection].Model.Position;
				m_selectionControls[localSelection].Visible = false;
				m_thingObjects[index].Visible = true;
			};
			return animation;
		}

		/// <summary>
		/// Returns the first pooled player that is currently stopped, or null when the plugin is
		/// disposed or all are playing.
		/// </summary>
		private StreamingPlayer GetItemWinSound() {
			if (IsDisposed) {
				return null;
			}
			foreach (var itemWinSound in m_itemWinSounds) {
				if (itemWinSound != null && itemWinSound.State == PlayerState.Stopped) {
					return itemWinSound;
				}
			}
			return null;
		}

		private string GetSoundPath(string name) {
			return GetRoundPath() + name + ".ogg";
		}

		protected override void ProcessResponse(BonusLevelResponse response, int localSelection) {
			// During play the response amount identifies the table; on the finishing pick the
			// value comes from icons at the pressed button instead.
			int value = m_isMinigameFinished ? response.icons[localSelection] : (int)response.amount;
			var showDownAction = BuildShowdownAction(value, localSelection);
			if (m_isMinigameFinished) {
				// Finish is requested only after the last showdown has played, with a 2000 delay.
				showDownAction.Done += () => {
					Finish(new FinishResult(
						response.totalWin,
						response.totalbet,
						false,
						true), 2000);
				};
			}
			AddActivator(new ActionActivator(m_game, showDownAction), true);
		}

		/// <summary>
		/// Over 300 ms, moves `from` to the position `to` has at build time and shrinks it from
		/// full to half scale. Both use a square-root time function, so motion is fastest at the
		/// start and slows toward the end.
		/// </summary>
		private AbstractIntervalAction BuildFlyingAnimation(SceneObject from, SceneObject to) {
			var translateAction = new InterpolateAction<Vector2D>().WithParameters(
				300, from.Model.Position, to.Model.Position, Vector2D.LinearInterpolation);
			var translateProgressAction = new InterpolateAction<float>().WithParameters(
				300, 1, 0.5f, MathHelper.LinearInterpolation);
			translateAction.ValueChange += (v) => {
				from.Model.Position = v;
			};
			translateAction.TimeFunction = (p1, p2, p3) => {
				return (float)Math.Sqrt(p1);
			};
			translateProgressAction.ValueChange += (v) => {
				from.Model.Scale = new Vector2D(v, v);
			};
			translateProgressAction.TimeFunction = (p1, p2, p3) => {
				return (float)Math.Sqrt(p1);
			};
			return new ParallelAction(translateAction, translateProgressAction);
		}

		/// <summary>
		/// Builds one state name per table state from the item's thing name, e.g. pack 1, item 2
		/// gives index 5 and names like "smartphone_icon" through "smartphone_win".
		/// </summary>
		private void BuildItemAnimations(int pack, int item) {
			var states = new string[m_tableStates.Length];
			var itemid = string.Format(ITEM_PATTERN, pack, item);
			int itemIndex = pack * ITEMS_COUNT + item;
			for (int i = 0; i < states.Length; ++i) {
				states[i] = m_thingStates[itemIndex] + "_" + m_itemStates[i];
			}
			m_itemAnimations.Add(new SelectedItem(ref m_mainScene, states, itemid, 0));
			m_itemStatesMap.Add(states);
		}

		protected override SceneObject CenterScene(SceneObject scene) {
			return base.CenterScene(scene);
		}

		protected override SceneObject BuildMainScene() {
			return base.BuildMainScene();
		}

		public override void Destroy() {
			// The streamed players are disposed and the list cleared before base teardown.
			foreach (var itemWinSound in m_itemWinSounds) {
				itemWinSound.Dispose();
			}
			m_itemWinSounds.Clear();
			base.Destroy();
		}

		/// <summary>
		/// Returns the table's next item in shuffled order and advances that table's counter, so
		/// successive picks on one table reveal distinct items.
		/// </summary>
		private int PickItem(int pack) {
			int result = m_items[pack, m_foundItemsCount[pack]];
			m_foundItemsCount[pack] += 1;
			return result;
		}

		/// <summary>
		/// Returns the first table whose amount equals value, or -1 when none matches.
		/// </summary>
		private int GetTable(int value) {
			for (int i = 0; i < m_amounts.Length; ++i) {
				if (m_amounts[i] == value) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// The same win path is used for every round and outcome.
		/// </summary>
		protected override string GetFinishPath(int forRound, bool isWinning) {
 			return GetRoundPath() +  "win/";
 		}

 		protected override int GetSelectionsAvailable(int forRound) {
 			return SELECTION_COUNT;
 		}
 
 		protected override string GetSelectionsPattern(int forRound) {
 			return SELECTION_PATTERN;
 		}

 		private string GetButton(int index) {
			return string.Format(SELECTION_PATTERN, index);
		}
	}
}

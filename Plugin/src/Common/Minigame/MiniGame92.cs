/*
 * Runs a pick game with four persons. Each pick's value names a person from 1 to 4, who advances
 * one step, or is 0, which advances all four at once. _winSteps holds the step count per person
 * across live picks and restore, and _values keeps the server values sent at start. A restore
 * feeds RESTORE_ICONS and RESTORE_CHOISES through the same conversion as live picks and queues the
 * messages; OnRoundReady then starts the round once. When the bonus closes, persons whose count
 * equals 4 are listed, the remaining values are revealed, and the finish round is marked win or
 * lose.
 */
using MinigameEngine;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Plugin.MiniGame;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using Evtero.Actions;
using Evtero.Scene;
using Slots.Common.Plugin.Model;
using Slots.Common.Plugin;
using Evtero.SceneV2;

namespace Plugin.Common.Minigame
{
	class MiniGame92 : MiniGamePluginV3
	{
		private static class Rounds
		{
			public const int Pick = 1;
			public const int Finish = 2;
		}

		private int[] _values;

		private const int PERSONS_COUNT = 4;
		private const int ITEMS_COUNT = 16;
		private const string PERSONS_INDEXES_PATTERN = "personsIndexes";

		private readonly int[] _winSteps = new int[PERSONS_COUNT];
		private bool _isRestored;

		public MiniGame92(GameService gameService, StartParams startParams) :
			base(1, 92, gameService, startParams)
		{
		}

		protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
		{
			// The start message is filled before the base implementation receives it.
			InitStart(initMessage, bonusMessage);
			base.InitializeStartMessage(initMessage, bonusMessage);
		}

		private void InitStart(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
		{
			_values = bonusMessage.values.ToArray();
			initMessage.Picks = ITEMS_COUNT;
			initMessage.AllValues = bonusMessage.values.Cast<object>();
			initMessage.SetValue("ResultsIndexes", Enumerable.Range(0, bonusMessage.values.Count));
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			var startMessage = new RoundMessage();
			InitStart(startMessage, bonusMessage);

			var icons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
			var choises = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
		
			// Picks are replayed only when both lists exist, are non-empty and have the same
			// length; otherwise round 0 starts with the plain start message.
			if (icons != null && choises != null && icons.Count > 0 && choises.Count == icons.Count)
			{
				_isRestored = true;

				for (int i = 0; i < icons.Count; i++)
				{
					// The synthetic response has no icons, so the conversion reads the person from
					// levelAmount.
					var response = new BonusLevelResponse
					{
						levelAmount = icons[i],
						userSelection = choises[i]
					};

					var messages = ConvertResponceToMessage(response, 0);

					foreach (var message in messages)
						RestoreMessages.Add(message);
				}

				return new NextRoundMessage(Rounds.Pick, startMessage);
			}

			return new NextRoundMessage(0, startMessage);
		}

		protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
		{
			// Live responses take the person from the icon at the user's selection, and restored
			// ones take it from levelAmount.
			int person = response.icons == null ? (int)response.levelAmount : response.icons[response.userSelection];
			var message = GetRoundMessage(0, 0, person, response.userSelection);

			if (person == 0)
			{
				message.Result = MessageResult.LoadNextRound;
				message.SetValue(PERSONS_INDEXES_PATTERN, Enumerable.Range(0, PERSONS_COUNT));

				// The counts are sent before the increment: [1, 0, 2, 0] is sent, then becomes [2,
				// 1, 3, 1].
				message.SetValue("winSteps", new List<int>(_winSteps));
				for (int i = 0; i < _winSteps.Length; i++)
					_winSteps[i]++;
			}
			else
			{
				message.Result = MessageResult.PlayAnimation;
				const int ZERO_INDEXED_OFFSET = 1;
				// Persons 1–4 map to indexes 0–3, and winStep is the count before this pick adds
				// one.
				int index = person - ZERO_INDEXED_OFFSET;
				message.SetValue("personIndex", index);
				message.SetValue("winStep", _winSteps[index]);
				_winSteps[person - 1]++;
			}

			message.DynamicActions.Add("ResetParticle", ResetParticle());

			yield return message;

			if (BonusGameState == BonusState.Closed)
			{
				var winList = new List<int>();

				for (int i = 0; i < _winSteps.Length; i++)
					if (_winSteps[i] == 4)
						winList.Add(i);

				var listMessage = new RoundMessage(MessageResult.ShowAll);
				listMessage.SetValue("winPersons", winList);
				yield return listMessage;

				if (response.icons != null)
				{
					yield return new RoundMessage(MessageResult.ShowAllValues)
					{
						AllValues = response.icons.Cast<object>()
					};
				}

				yield return new RoundMessage(MessageResult.StopAutoStart);

				int max = _values[0];
				// Adding _values[0] again leaves the maximum unchanged. The game is a win when the
				// amount exceeds the largest start value: values [50, 100, 200] and an amount of
				// 250 give "win". _values must not be empty.
				max = _values.Concat(new[] { max }).Max();
				bool isWin = max < response.amount;

				var finishMessage = GetFinishMessage(response, GetFormula(response));
				finishMessage.SetValue("winState", isWin ? "win" : "lose");
				yield return new NextRoundMessage(Rounds.Finish, finishMessage);
			}
		}

		protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
		{
			// After a restore the round is started once, and clearing the flag makes later ready
			// events do nothing here.
			if (_isRestored)
			{
				_isRestored = false;

				MiniGameEngine.CurrentRound.Start();
			}
		}

		private AbstractAction ResetParticle()
		{
			return new Evtero.Actions.FuncAction(() =>
			{
				var sceneObject = MiniGameEngine.CurrentRound.Scene.FindById<SceneObject>("win_anim");
				foreach (var animation in sceneObject.FindByType<ParticleSceneObject>())
					animation.Reset();
			}, true);
		}

		/// <summary>
		/// A total win of 300 on a bet of 100 reads "3 X 100 = 300".
		/// </summary>
		private string GetFormula(BonusLevelResponse response)
		{
			return string.Format("{0} X {1} = {2}",
				StringFormater.StringSeparatedByCommaFromNumber(response.totalWin / response.totalbet),
				StringFormater.StringSeparatedByCommaFromNumber(response.totalbet),
				StringFormater.StringSeparatedByCommaFromNumber(response.totalWin));
		}
	}
}

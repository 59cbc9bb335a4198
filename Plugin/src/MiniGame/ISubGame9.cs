using System;
using ValvoRix.Infrastructure.Sound;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.MiniGame
{
	/// <summary>
	/// A bonus mini-game with a lifecycle of Create, Start and then Destroy.
	/// </summary>
	internal interface ISubGame9
	{
		#region Events

		/// <summary>
		/// Событие обозвешается при выборе приза.
		/// </summary>
		event EventHandler<ItemSelectedEventArgs> ItemSelected;

		/// <summary>
		/// Событие оповещает об окончании анимации.
		/// </summary>
		event EventHandler AnimationFinished;

		/// <summary>
		/// Raised when the game moves from one animation to the next.
		/// </summary>
		event EventHandler AnimationTransition;

		#endregion

		#region Methods

		/// <summary>
		/// coefficent is passed through to the game as given.
		/// </summary>
		void Create(SlotsGame game, Evtero.Content.IContentManager cm, BonusLevelResponse response, StartParams startParams, int coefficent);

		void Start();

		void Destroy();

		#endregion

		#region Properties

		/// <summary>
		/// Gets the scene of sub game.
		/// </summary>
		SceneObject Scene { get; }

		string ContentPath { get; }

		ISoundManager Manager { get; }

		#endregion

		void ShowResult(BonusLevelResponse response, int localSelection);

		/// <summary>
		/// Undoes a local pick that differs from the selection confirmed for the user.
		/// </summary>
		void RollbackSelectionChanges(int userSelection, int localSelection);
	}
}

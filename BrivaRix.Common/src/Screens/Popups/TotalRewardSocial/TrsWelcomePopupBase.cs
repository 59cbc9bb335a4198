namespace BrivaRix.Common.Screens.Popups.TotalRewardSocial
{
	using Evtero.Content;
	using Evtero.Scene;
	using BrivaRix.Common.Managers.TotalRewardSocial;

	/// <summary>
	/// The loyalty welcome popups: greet the player by name and show the tier on the label. True
	/// means the player asked for the benefits.
	/// </summary>
	public abstract class TrsWelcomePopupBase : Popup<bool>
	{
		private string _playerName;
		private TrsStatusType _status = TrsStatusType.Bronze;

		protected TrsWelcomePopupBase(IContentManager contentManager, string sceneName) : base(contentManager, sceneName)
		{
		}

		protected abstract SceneObject _lightBase { get; }

		protected abstract SceneObject _tRLabelBase { get; }

		protected abstract TextSceneObject _line0Base { get; }

		protected abstract string TextWithoutName { get; }

		protected abstract string TextWithName { get; }

		/// <summary>
		/// May be called before or after the scene is loaded.
		/// </summary>
		public void Init(TrsStatusType status, string playerName)
		{
			_playerName = playerName;
			_status = status;
			if (_line0Base != null)
			{
				ShowGreeting();
			}
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			ShowGreeting();
		}

		private void ShowGreeting()
		{
			_line0Base.Text = string.IsNullOrEmpty(_playerName) ? TextWithoutName : _playerName + TextWithName;
			_tRLabelBase.PostStateMachineEvent(TrsStatusToStateConverter.ToStateString(_status));
		}
	}
}

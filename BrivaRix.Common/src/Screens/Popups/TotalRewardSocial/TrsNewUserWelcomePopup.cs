/*
 * A welcome popup for a new rewards user that closes itself, with no result, when the benefits
 * button is clicked. InitializeComponents resolves the scene objects by id, and OnInitialized then
 * wires the benefits button's click and sound. Init and the light-moving method both use those
 * resolved objects, so they need components to be initialized first.
 */
using System.Threading.Tasks;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Popups.TotalRewardSocial
{

	[SceneResource("Popups/sceneTRS_Welcome2.object", ScreenConstructor.SharedCM)]
	public class TrsNewUserWelcomePopup : Popup<Unit>
	{
		#region SceneComponents

	    protected TextSceneObject _titleText1;
        protected TextSceneObject _titleText0;
        protected Button _checkOutBenefitBtn;
        protected SceneObject _tRLabel;
        protected Button _closeBtn;
        protected SceneObject _light;
        protected TextSceneObject _btnName;
        protected TextSceneObject _socialStatusText;
        protected TextSceneObject _statusText;

		#endregion

        protected override void OnInitialized()
        {
            base.OnInitialized();

            _checkOutBenefitBtn.Clicked += CheckOutBenefitsButtonClicked;
            _soundManager.Subscribe(_checkOutBenefitBtn);
        }

	    public void Init(TrsStatusType status, string userName)
	    {
	        // The converter's state string drives the label's state machine, the same way the
	        // TRLabel posters below do.
	        _tRLabel.PostStateMachineEvent(TrsStatusToStateConverter.ToStateString(status));
	        // A null or empty name shows only "WELCOME TO". A name such as "SAM" gives "SAM,
	        // WELCOME TO".
	        if (string.IsNullOrEmpty(userName))
	        {
                _titleText0.Text = "WELCOME TO";
                return;
	        }
            _titleText0.Text = userName + ", WELCOME TO";
	    }

        private void CheckOutBenefitsButtonClicked()
        {
            // The popup returns no value, so closing passes Unit.Nothing.
            DoClose(Unit.Nothing);
        }

        /// <summary>
        /// Hides the light, then after 350 ms shifts it so its world position lands on the given
        /// point. For example, a light at world x 100 with a target x of 130 gets its position
        /// increased by 30, then it is shown again. The continuation runs on the caller's
        /// synchronization context, which must exist, or FromCurrentSynchronizationContext throws.
        /// </summary>
        public void DirtyHackToMoveLightExactlyToLeftButton(Vector2D leftButtonPosition)
        {
            _light.Hidden = true;
            Task.Delay(350).ContinueWith(_ =>
                {
                    _light.Model.CalculateWorldParams(_sceneObject.Model);
                    _light.Model.Position += leftButtonPosition - _light.Model.WorldPosition;
                    _light.Hidden = false;
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public TrsNewUserWelcomePopup(IContentManager contentManager) : base(contentManager, "sceneTRS_Welcome2.object") { }
		#region State Machine Event Posters

		/// <summary>
		/// Each poster sends one fixed event name to that object's state machine.
		/// </summary>
		public void CheckOutBenefitBtn_Up() { _checkOutBenefitBtn.StateMachine.PostEvent(new ParamEvent<FastString>("up")); }
		public void CheckOutBenefitBtn_Dis() { _checkOutBenefitBtn.StateMachine.PostEvent(new ParamEvent<FastString>("dis")); }

		public void TRLabel_Platinum() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("platinum")); }
		public void TRLabel_Diamond() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("diamond")); }
		public void TRLabel_Gold() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("gold")); }
		public void TRLabel_BlackDiamond() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("black_diamond")); }
		public void TRLabel_RoyalDiamond() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("royal_diamond")); }
		public void TRLabel_Silver() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("silver")); }
		public void TRLabel_Bronze() { _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("bronze")); }
		#endregion

		#region Private Methods

		protected override void InitializeComponents()
		{
			_titleText1 = _sceneObject.FindById<TextSceneObject>("TitleText1");
			_titleText0 = _sceneObject.FindById<TextSceneObject>("TitleText0");
			_checkOutBenefitBtn = _sceneObject.FindById<Button>("CheckOutBenefitBtn");
			_tRLabel = _sceneObject.FindById<SceneObject>("TRLabel");
			_closeBtn = _sceneObject.FindById<Button>("CloseBtn");
			_light = _sceneObject.FindById<SceneObject>("Light");

			// These ids are looked up inside the button or label subtree, not from the popup root.
			_btnName = _checkOutBenefitBtn.FindById<TextSceneObject>("BtnName");
			
			_socialStatusText = _tRLabel.FindById<TextSceneObject>("SocialStatusText");
			_statusText = _tRLabel.FindById<TextSceneObject>("StatusText");
			
			base.InitializeComponents();
		}

		#endregion

	}
}

/*
 * Binds EligibilityScreen's scene widgets to fields and provides show and hide commands for the
 * five win fields. InitializeComponents looks up each widget by id. It starts from the scene root
 * and then searches inside widgets it has already found, so each parent must be assigned before
 * its children. A second constructor builds the screen from a plain IContentManager and the scene
 * name alone. Each win-field method posts a named event to that widget's state machine and changes
 * nothing else in the class.
 */
using Evtero.Events;
using Evtero.Scene;
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using Evtero;
using BrivaRix.Common.Screens.Popups;

namespace BrivaRix.Common.Screens.Jackpot
{


    public partial class EligibilityScreen : Popup
    {
        #region SceneComponents
        /// <summary>
        /// These are the six bet buttons, which OnInitialized pairs with pool names and whose bet
        /// labels it writes.
        /// </summary>
        protected Button _btnUltimate;
        protected Button _btnMinor;
        protected Button _btnMajor;
        protected Button _btnGrand;
        protected Button _btnSuper;
        protected Button _btnNoJackpot;
        /// <summary>
        /// These are the outer win-field containers, whose state machines receive the show and hide
        /// events below.
        /// </summary>
        protected SceneObject _winFieldUltimate;
        protected SceneObject _winFieldSuper;
        protected SceneObject _winFieldGrand;
        protected SceneObject _winFieldMajor;
        protected SceneObject _winFieldMinor;
        /// <summary>
        /// These prize labels are mapped to pool names in _poolsValues and rewritten by
        /// SetJackpotPools.
        /// </summary>
        protected TextSceneObject _coinsMajor;
        protected TextSceneObject _coinsUltimate;
        protected TextSceneObject _coinsSuper;
        protected TextSceneObject _coinsGrand;
        protected TextSceneObject _coinsMinor;
        protected Button _closeBtn;
        protected SceneObject _iconHolder;
        protected TextSceneObject _ultimate;
        protected TextSceneObject _minor;
        protected TextSceneObject _major;
        protected TextSceneObject _grand;
        protected TextSceneObject _super;
        protected TextSceneObject _noJackpot;
        /// <summary>
        /// This is the inner WinField child of each container, which holds the Ava and Name
        /// objects.
        /// </summary>
        protected SceneObject _winFieldUltimateWinField;
        protected SceneObject _winFieldSuperWinField;
        protected SceneObject _winFieldGrandWinField;
        protected SceneObject _winFieldMajorWinField;
        protected SceneObject _winFieldMinorWinField;
        protected SceneObject _avaUltimate;
        protected SceneObject _avaSuper;
        protected SceneObject _avaGrand;
        protected SceneObject _avaMajor;
        protected SceneObject _avaMinor;
        protected TextSceneObject _winFieldUltimateWinFieldName;
        protected TextSceneObject _winFieldSuperWinFieldName;
        protected TextSceneObject _winFieldGrandWinFieldName;
        protected TextSceneObject _winFieldMajorWinFieldName;
        protected TextSceneObject _winFieldMinorWinFieldName;
        #endregion SceneComponents

		/// <summary>
		/// Takes no icon factory and passes no scene folder to the base, unlike the constructor in
		/// the other part of the class.
		/// </summary>
		public EligibilityScreen(IContentManager contentManager) : base(contentManager, SCENE_NAME)
		{
		}

		/// <summary>
		/// Posts "hide" as a FastString event, and what that does depends on the state machine set
		/// up in the scene.
		/// </summary>
		public void WinFieldUltimate_Hide()
		{
			_winFieldUltimate.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
		}

		public void WinFieldUltimate_Show()
		{
			_winFieldUltimate.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
		}

		public void WinFieldSuper_Hide()
		{
			_winFieldSuper.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
		}

		public void WinFieldSuper_Show()
		{
			_winFieldSuper.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
		}

		public void WinFieldGrand_Hide()
		{
			_winFieldGrand.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
		}

		public void WinFieldGrand_Show()
		{
			_winFieldGrand.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
		}

		public void WinFieldMajor_Hide()
		{
			_winFieldMajor.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
		}

		public void WinFieldMajor_Show()
		{
			_winFieldMajor.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
		}

		/// <summary>
		/// Follows the same pattern as the other win fields, aimed at the Minor container.
		/// </summary>
		public void WinFieldMinor_Hide()
		{
			_winFieldMinor.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
		}

		public void WinFieldMinor_Show()
		{
			_winFieldMinor.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
		}

        #region SceneLogicCode
        protected override void InitializeComponents()
        {
			// The top-level widgets are found on _sceneObject first, because the lookups further
			// down search inside them.
			_btnUltimate = _sceneObject.FindById<Button>("BtnUltimate");
			_btnMinor = _sceneObject.FindById<Button>("BtnMinor");
			_btnMajor = _sceneObject.FindById<Button>("BtnMajor");
			_btnGrand = _sceneObject.FindById<Button>("BtnGrand");
			_btnSuper = _sceneObject.FindById<Button>("BtnSuper");
			_btnNoJackpot = _sceneObject.FindById<Button>("BtnNoJackpot");
			_winFieldUltimate = _sceneObject.FindById<SceneObject>("WinFieldUltimate");
			_winFieldSuper = _sceneObject.FindById<SceneObject>("WinFieldSuper");
			_winFieldGrand = _sceneObject.FindById<SceneObject>("WinFieldGrand");
			_winFieldMajor = _sceneObject.FindById<SceneObject>("WinFieldMajor");
			_winFieldMinor = _sceneObject.FindById<SceneObject>("WinFieldMinor");
			_coinsMajor = _sceneObject.FindById<TextSceneObject>("CoinsMajor");
			_coinsUltimate = _sceneObject.FindById<TextSceneObject>("CoinsUltimate");
			_coinsSuper = _sceneObject.FindById<TextSceneObject>("CoinsSuper");
			_coinsGrand = _sceneObject.FindById<TextSceneObject>("CoinsGrand");
			_coinsMinor = _sceneObject.FindById<TextSceneObject>("CoinsMinor");
			_closeBtn = _sceneObject.FindById<Button>("CloseBtn");
			_iconHolder = _sceneObject.FindById<SceneObject>("IconHolder");
			// Each pool name label is searched for only inside its own button.
			_ultimate = _btnUltimate.FindById<TextSceneObject>("Ultimate");
			_minor = _btnMinor.FindById<TextSceneObject>("Minor");
			_major = _btnMajor.FindById<TextSceneObject>("Major");
			_grand = _btnGrand.FindById<TextSceneObject>("Grand");
			_super = _btnSuper.FindById<TextSceneObject>("Super");
			_noJackpot = _btnNoJackpot.FindById<TextSceneObject>("NoJackpot");
			// Every container has a child with the same id, WinField, and searching from each
			// container gives five different objects.
			_winFieldUltimateWinField = _winFieldUltimate.FindById<SceneObject>("WinField");
			_winFieldSuperWinField = _winFieldSuper.FindById<SceneObject>("WinField");
			_winFieldGrandWinField = _winFieldGrand.FindById<SceneObject>("WinField");
			_winFieldMajorWinField = _winFieldMajor.FindById<SceneObject>("WinField");
			_winFieldMinorWinField = _winFieldMinor.FindById<SceneObject>("WinField");
			// These lookups need the WinField fields above, so they must stay after them.
			_avaUltimate = _winFieldUltimateWinField.FindById<SceneObject>("AvaUltimate");
			_avaSuper = _winFieldSuperWinField.FindById<SceneObject>("AvaSuper");
			_avaGrand = _winFieldGrandWinField.FindById<SceneObject>("AvaGrand");
			_avaMajor = _winFieldMajorWinField.FindById<SceneObject>("AvaMajor");
			_avaMinor = _winFieldMinorWinField.FindById<SceneObject>("AvaMinor");
			// Each Name label comes from its own WinField child, so the same id resolves
			// separately for each pool.
			_winFieldUltimateWinFieldName = _winFieldUltimateWinField.FindById<TextSceneObject>("Name");
			_winFieldSuperWinFieldName = _winFieldSuperWinField.FindById<TextSceneObject>("Name");
			_winFieldGrandWinFieldName = _winFieldGrandWinField.FindById<TextSceneObject>("Name");
			_winFieldMajorWinFieldName = _winFieldMajorWinField.FindById<TextSceneObject>("Name");
			_winFieldMinorWinFieldName = _winFieldMinorWinField.FindById<TextSceneObject>("Name");
            // This is called after every field is assigned, so anything the base does from here on
            // sees the fields already set.
            base.InitializeComponents();
        }
        #endregion SceneLogicCode
    }
}

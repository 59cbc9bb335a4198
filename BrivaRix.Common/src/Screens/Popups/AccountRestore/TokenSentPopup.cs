/*
 * A confirmation popup that shows the address a token was sent to and closes with Unit.Nothing
 * when OK is pressed. The address is kept only as the text of line1, which the Email property
 * writes and reads back.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
// ReSharper disable All

namespace BrivaRix.Common.Screens.Popups.AccountRestore
{
	[SceneResource("Popups/sceneTokenSent.object", ScreenConstructor.SharedCM)]
	public class TokenSentPopup:Popup<Unit>
	{
	    protected TextSceneObject _line3;
	    protected TextSceneObject _line2;
	    protected TextSceneObject _titleText1;
	    protected TextSceneObject _line1;
	    protected TextSceneObject _line0;
	    protected TextSceneObject _titleText0;
	    protected Button _okBtn;
	    protected Button _closeBtn;
	    protected TextSceneObject _btnName;

	    /// <summary>
	    /// The base runs before the texts are set here. Because line1 is emptied, an Email value
	    /// assigned before this runs is blanked.
	    /// </summary>
	    protected override void OnInitialized()
	    {
	        base.OnInitialized();
	        _soundManager.Subscribe(_okBtn);
	        _okBtn.Clicked += () =>
	        {
	            DoClose(Unit.Nothing);
	        };

	        _titleText0.Text = "TOKEN SENT!";
	        _titleText1.Text = "Please check your email.";
	        _line0.Text = "A secret token has been sent to";
            _line1.Text = "";
	        _line2.Text = "Use this token to move or restore your account details.";
	        _line3.Text = "From your NEW device, go to Settings -> Restore My Account";
	    }

        /// <summary>
        /// Holds no value of its own. For example, setting "  x  " displays it with its spaces, and
        /// reading returns "x", because only spaces at both ends are trimmed. A null line text
        /// reads as empty.
        /// </summary>
        public string Email
        {
            get
            {
                return (_line1.Text ?? string.Empty).Trim(' ');
            }
            set
            {
                // Formatting with "{0}" turns a null value into an empty string.
                _line1.Text = string.Format("{0}", value);
            }
        }

	    public TokenSentPopup(IContentManager contentManager):
		base(contentManager, "sceneTokenSent.object"){}

	    /// <summary>
	    /// BtnName is searched inside the OK button, so that button must be found before it.
	    /// </summary>
	    protected override void InitializeComponents()
	    {
	        _line3 = _sceneObject.FindById<TextSceneObject>((FastString)"line3");
	        _line2 = _sceneObject.FindById<TextSceneObject>((FastString)"line2");
	        _titleText1 = _sceneObject.FindById<TextSceneObject>((FastString)"TitleText1");
	        _line1 = _sceneObject.FindById<TextSceneObject>((FastString)"line1");
	        _line0 = _sceneObject.FindById<TextSceneObject>((FastString)"line0");
	        _titleText0 = _sceneObject.FindById<TextSceneObject>((FastString)"TitleText0");
	        _okBtn = _sceneObject.FindById<Button>((FastString)"OkBtn");
	        _closeBtn = _sceneObject.FindById<Button>((FastString)"CloseBtn");
	        _btnName = _okBtn.FindById<TextSceneObject>((FastString)"BtnName");
	        base.InitializeComponents();
	    }
	}
}

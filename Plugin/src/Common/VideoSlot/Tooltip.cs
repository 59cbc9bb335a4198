/*
 * Draws a background sprite with one text line inside a text area on that sprite. The constructor
 * creates the text object and the sprite, attaches the tooltip to its parent and hides it.
 * LoadComponentGfxContent picks the frame sheet and glyph map, works out the padding and the text
 * area, and applies the text scale and alignment. Later changes to text, area, padding or
 * alignment scale and place the text again. DrawSelf adds the text's offset to the area origin.
 * ShowTooltip builds a tooltip, places it next to a button and shows it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Slots.Common;

namespace Plugin.Common.VideoSlot
{
    public class Tooltip : SceneObject
    {
        /// <summary>
        /// Background drawn at the tooltip's own position; its frame sheet is assigned when content
        /// loads.
        /// </summary>
        private Sprite sprite;

        /// <summary>
        /// Holds the text. Its Model.Position is an offset inside textArea, not a scene position,
        /// and its Model.Scale is combined with the tooltip's scale in DrawSelf.
        /// </summary>
        private TextSceneObject font;

        /// <summary>
        /// In sprite-local coordinates; it stays empty until content loads or it is set, and
        /// several checks test that emptiness.
        /// </summary>
        private Rectangle textArea;

        private HAlignment textHAlign;

        private VAlignment textVAlign;

        private Size spriteSize;

        /// <summary>
        /// Reading Pad creates it at zero size, and it is otherwise filled in on load.
        /// </summary>
        private Padding pad;

        private SceneObject rootScene;

        #region Properties

        public VAlignment TextVAlign
        {
            get { return textVAlign; }

            set
            {
                // Alignment is applied at once only after the glyph map has loaded; before that
                // the value is only stored, and content loading applies it if it differs from Top.
                if (font.TextLineRenderer.GlyphMap != null)
                {
                    MoveTextVertically(value);
                }

                textVAlign = value;
            }
        }

        public HAlignment TextHAlign
        {
            get { return textHAlign; }

            set
            {
                if (font.TextLineRenderer.GlyphMap != null)
                {
                    MoveTextHorizontally(value);
                }
                textHAlign = value;
            }
        }

        public string Text
        {
            get { return font.TextLineRenderer.Text; }

            set
            {
                // The text is scaled first because the alignment steps test the scaled bounds
                // against the text area.
                ScaleText(value);

                MoveTextVertically(textVAlign);

                MoveTextHorizontally(textHAlign);
            }
        }

        public Sprite Sprite {get {return sprite;}}

        public TextSceneObject Font {get {return font;}}

        public Rectangle TextArea
        {
            get
            {
                return textArea;
            }

            set
            {
                // A negative width or height is stored as zero.
                textArea = new Rectangle(
                    value.X,
                    value.Y,
                    value.Width > 0 ? value.Width : 0,
                    value.Height > 0 ? value.Height : 0);

                // Scales and places the text again only when there is text to lay out.
                if (!string.IsNullOrEmpty(Text))
                {
                    ScaleText(Text);

                    MoveTextVertically(textVAlign);

                    MoveTextHorizontally(textHAlign);
                }                
            }
        }

        public Vector2D Position {
            get {return Model.Position;}
            set {Model.Position = new Vector2D(value.X, value.Y);}
        }

        public Size SpriteSize {get {return spriteSize;}}

        public string SpriteName { get; private set; }

        public string FontName { get; private set; }

        public TooltipWordWrap WordWrap { get; set; }

        public Padding Pad
        {
            get
            {                
                // Once Pad has been read, load sees a non-null pad and keeps this zero padding
                // instead of the 15% default.
                if (pad == null)
                {
                    pad = new Padding(0);
                }

                return pad;
            }

            set
            {
                pad = value;

                // Rebuilds the text area only if it already exists, and then only through the
                // TextArea setter, which reapplies the layout. Example: a 200x60 sprite with an
                // inset of 9 on each side gives (9, 9, 182, 42). OnPaddingChanged is subscribed
                // only on the Padding held when content loads.
                if (!TextArea.IsEmpty)
                {
                    TextArea = new Rectangle(pad.Left, pad.Top, spriteSize.Width - pad.Left - pad.Right, spriteSize.Height - pad.Top - pad.Bottom);
                }
            }
        }

        /// <summary>
        /// Runs on any change to the subscribed padding and applies the same rebuild as the Pad
        /// setter.
        /// </summary>
        private void OnPaddingChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!TextArea.IsEmpty)
            {
                TextArea = new Rectangle(pad.Left, pad.Top, spriteSize.Width - pad.Left - pad.Right, spriteSize.Height - pad.Top - pad.Bottom);
            }
        }

        #endregion

        #region Constructors

        public Tooltip(Game game, IContentManager contentManager, SceneObject parent, string spriteName, string fontName)
                        : this(game, contentManager, parent, spriteName, fontName, null)
        {
        }

        /// <summary>
        /// A null or empty sprite or font name throws NullReferenceException. rootScene is searched
        /// first for a sprite with a matching id, and a null rootScene means the parent is
        /// searched. The tooltip adds itself to the parent and starts hidden.
        /// </summary>
        public Tooltip(Game game, IContentManager contentManager, SceneObject parent, string spriteName, string fontName, SceneObject rootScene) : base(game, contentManager)
        {
            if (string.IsNullOrEmpty(spriteName)) {
                throw new NullReferenceException("Parameter 'spriteName' cannot be empty.");
            }

            if (string.IsNullOrEmpty(fontName)) {
                throw new NullReferenceException("Parameter 'fontName' cannot be empty.");
            }

            this.font = new TextSceneObject(game, contentManager, fontName);
            this.sprite = new Sprite();

            SpriteName = spriteName;

            FontName = fontName;

            this.Parent = parent;

            this.rootScene = rootScene;

            parent.AddChild(this);

            BlendState = game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;

            Hide();
        }

        
        public void Show()
        {
            Visible = true;            
        }

        public void Hide()
        {
            if (Visible)
            {
                Visible = false;               
            }
        }

        #endregion

        #region Helpers

        /// <summary>  
        /// Calculates auto-size ad text situation inside tooltip frame.
        /// </summary>
        /// <param name="value"> Text which will be placed inside tooltip. </param>
        private void ScaleText(string value) {
            // Utils.FixTextScale may change font.Model.Scale, which both alignment methods read.
            font.Text = value;
            Utils.FixTextScale(font);
        }

        ///<summary>
        ///Method move text inside tooltip vertically.
        ///</summary>
        private void MoveTextVertically(VAlignment value)
        {
            // Moves the text only when its scaled height fits inside the area; otherwise the
            // position and the renderer's alignment stay as they were. Middle anchors at half the
            // area height and Baseline at its full height. An unknown value throws
            // NotImplementedException.
            if (font.TextLineRenderer.TextBounds.Height * font.Model.Scale.Y < TextArea.Height)
            {
                switch (value)
                {
                    case VAlignment.Top:
                        font.TextLineRenderer.VerticalAlignment = VAlignment.Top;
                        font.Model.Position = new Vector2D(font.Model.Position.X, 0);
                        break;

                    case VAlignment.Bottom:
                        font.TextLineRenderer.VerticalAlignment = VAlignment.Bottom;
                        font.Model.Position = new Vector2D(font.Model.Position.X, 0);
                        break;

                    case VAlignment.Middle:
                        font.TextLineRenderer.VerticalAlignment = VAlignment.Middle;
                        font.Model.Position = new Vector2D(font.Model.Position.X, textArea.Height / 2);
                        break;

                    case VAlignment.Baseline:
                        font.TextLineRenderer.VerticalAlignment = VAlignment.Baseline;
                        font.Model.Position = new Vector2D(font.Model.Position.X, textArea.Height);
                        break;

                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary> 
        /// Method move text inside tooltip horizontally.
        /// </summary>
        private void MoveTextHorizontally(HAlignment value)
        {
            // Works like the vertical case. Left anchors x at 0, Center at half the area width
            // using integer division (182 gives 91), and Right and Justify at the full width.
            if (font.TextLineRenderer.TextBounds.Width * font.Model.Scale.X < TextArea.Width)
            {
                switch (value)
                {
                    case HAlignment.Left:
                        font.TextLineRenderer.HorizontalAlignment = HAlignment.Left;
                        font.Model.Position = new Vector2D(0, font.Model.Position.Y);
                        break;

                    case HAlignment.Right:
                        font.TextLineRenderer.HorizontalAlignment = HAlignment.Right;
                        font.Model.Position = new Vector2D(textArea.Width, font.Model.Position.Y);
                        break;

                    case HAlignment.Center:
                        font.TextLineRenderer.HorizontalAlignment = HAlignment.Center;
                        font.Model.Position = new Vector2D(textArea.Width / 2, font.Model.Position.Y);
                        break;

                    case HAlignment.Justify:
                        font.TextLineRenderer.HorizontalAlignment = HAlignment.Justify;
                        font.Model.Position = new Vector2D(textArea.Width, font.Model.Position.Y);

                        break;

                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Splits the text at spaces into roughly equal lines. The line count is the unscaled text
        /// width divided by the area width, rounded up, and the target length per line is the
        /// character count divided by that line count, plus one. A text area of zero width makes
        /// the decimal division throw.
        /// </summary>
        public string[] SplitText()
        {
            if (!string.IsNullOrEmpty(Text)) {
                var LineCount = (int)Math.Ceiling(font.TextLineRenderer.TextBounds.Width / (decimal)(textArea.Width));

                var slices = Text.Split(new char[] { ' ' });
                var estimatedLength = Text.Length / LineCount + 1;

                int counter = 0;

                var wordBuilders = new StringBuilder[slices.Length];

                for (int i = 0; i < slices.Length; i++)
                {
                    wordBuilders[i] = new StringBuilder();

                    // Adds words while the current length plus the next word stays below the
                    // target.
                    while (counter < slices.Length && wordBuilders[i].ToString().Length + slices[counter].Length < estimatedLength)
                    {
                        wordBuilders[i].Append(slices[counter]);
                        wordBuilders[i].Append(' ');
                        counter++;
                    }

                    // Forces at least one word onto the line, so a word longer than the target
                    // still advances and the loop cannot stall.
                    if (String.IsNullOrEmpty(wordBuilders[i].ToString()) && counter < slices.Length)
                    {
                        wordBuilders[i].Append(slices[counter]);
                        wordBuilders[i].Append(' ');
                        counter++;
                    }
                }

                // One builder exists per word, so the unused trailing entries come out as empty
                // strings, and each word keeps a trailing space. Example: "aa bb cc dd" over 2
                // lines, with a target of 6, gives "aa bb ", "cc dd ", "", "".
                return wordBuilders.Where(p => p != null).Select(p => p.ToString()).ToArray();
            }

            return new string[0];
        }

        #endregion

        #region Overridden methods

        protected override void LoadComponentGfxContent()
        {
            base.LoadComponentGfxContent();

            // Reuses the frame sheet of a SpriteSceneObject with the id SpriteName if one is
            // found; otherwise the sheet is loaded as content under that name.
            var spriteSceneObject = rootScene != null ? rootScene.FindById<SpriteSceneObject>(SpriteName) : Parent.FindById<SpriteSceneObject>(SpriteName);
            if (spriteSceneObject != null)
            {
                sprite.SpriteFrameSheet = spriteSceneObject.Sprite.SpriteFrameSheet;
            }
            else
            {
                sprite.SpriteFrameSheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);
            }
            // The size of the first frame stands for the whole sprite and sets the padding and the
            // text area.
            spriteSize = sprite.SpriteFrameSheet.GetFrames()[0].Dimension;

            font.TextLineRenderer.GlyphMap = ContentManager.Load<GlyphMap>(FontName);

            // The 15% default applies only when no padding was set or read before loading.
            if (pad == null) {
                pad = new Padding(spriteSize.Height);
            }

            pad.PropertyChanged += new PropertyChangedEventHandler(OnPaddingChanged);

            // A text area set earlier is kept; otherwise it is the sprite minus the padding.
            if (textArea.IsEmpty) {                
                TextArea = new Rectangle(pad.Left, pad.Top, spriteSize.Width - pad.Left - pad.Right, spriteSize.Height - pad.Top - pad.Bottom);
            }

            if (!string.IsNullOrEmpty(Text)) {
                ScaleText(Text);
            }

            // Top and Left are skipped here; other alignments are applied now that the glyph map
            // is loaded.
            if (textVAlign != VAlignment.Top) {
                MoveTextVertically(textVAlign);
            }

            if (textHAlign != HAlignment.Left) {
                MoveTextHorizontally(textHAlign);
            }            
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {            
            var result = sprite.Draw(
                    model.Position,
                    model.Origin,
                    model.Angle,
                    model.Scale,
                    model.Color,
                    model.Size,
                    manager);
            
            // The text is drawn at the tooltip position, plus the text area origin, plus the
            // text's own offset inside the area.
            Vector2D font_position = new Vector2D(model.Position.X + textArea.X + font.Model.Position.X,
                model.Position.Y + textArea.Y + font.Model.Position.Y);

            // Scales multiply and origins add; the result is true if either the sprite or the text
            // draw returned true.
            result |= font.TextLineRenderer.Draw(
                font_position,
                model.Origin + font.Model.Origin,
                model.Angle,
                model.Scale * font.Model.Scale,
                model.Color,
                model.Size,
                manager);

            return result;
        }

        #endregion

        #region Auxiliary methods

        /// <summary>
        /// Treats parent as the button. Initialize runs before the frame sheet is read, because the
        /// sheet is assigned in LoadComponentGfxContent. The tooltip is placed 2 units to the right
        /// of the button when btnAtLeft, or its own width plus 2 to the left otherwise. Its y is
        /// the button's y plus that of the "container" object found under the button's parent. It
        /// is returned already attached and visible.
        /// </summary>
        public static SceneObject ShowTooltip(Game game, IContentManager contentManager, SceneObject parent,
            string spriteName, string fontName, string textMessage, Size buttonSize, HAlignment align, bool btnAtLeft) {

            SceneObject rootScene = parent;

            var tooltip = new Tooltip(game, contentManager, parent, spriteName, fontName);
            tooltip.Initialize();

            var tooltipSize = tooltip.Sprite.SpriteFrameSheet[0].Dimension;

            SceneObject container = rootScene.Parent.FindById<SceneObject>("container");

            if (btnAtLeft)
            {
                tooltip.Position = new Vector2D(rootScene.Model.WorldPosition.X + rootScene.Model.Size.Width + 2,
                    rootScene.Model.Position.Y + container.Model.Position.Y);
            }
            else
            {
                tooltip.Position = new Vector2D(rootScene.Model.WorldPosition.X - tooltipSize.Width - 2, 
                    rootScene.Model.Position.Y + container.Model.Position.Y);
            }

            // Text is set before the alignments so each alignment works on the final scaled
            // bounds.
            tooltip.Text = textMessage;
            tooltip.TextVAlign = VAlignment.Middle;
            tooltip.TextHAlign = align;

            tooltip.Show();
            
            return tooltip;
        }

        #endregion
    }
}

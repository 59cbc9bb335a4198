/*
 * Draws the current frame of the sprite's sheet as nine patches stretched over the model's size.
 * The four margins cut both the source rectangle and the destination box into a 3x3 grid. The
 * outer cells keep the margin sizes, while the middle row and column take up the rest. Each cell
 * is placed from the model's world origin and scaled by its world scale.
 */
using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// A sprite frame stretched over the model in nine parts: the corners (Left, Top, Right,
    /// Bottom wide) keep their size, the edges stretch along, the middle both ways.
    /// </summary>
    public class NinePatchSceneObject : SpriteSceneObject
    {
        public NinePatchSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            var sheet = Sprite.SpriteFrameSheet;
            // With no sheet, or a frame index outside the sheet, nothing is drawn and false is
            // returned.
            if (sheet == null || Sprite.Frame < 0 || Sprite.Frame >= sheet.GetFrames().Length)
            {
                return false;
            }
            var source = sheet[Sprite.Frame].SourceRectangle;
            var position = Model.TransformLocalToWorld(Vector2D.Zero);
            var scale = Model.WorldScale;
            var color = Model.WorldColor;
            int[] sourceX = { source.X, source.X + Left, source.Right - Right, source.Right };
            int[] sourceY = { source.Y, source.Y + Top, source.Bottom - Bottom, source.Bottom };
            // Destination edges are in the model's local units; for example, width 100 with Left
            // 10 and Right 20 gives edges 0, 10, 80 and 100.
            float[] destinationX = { 0, Left, Model.Size.Width - Right, Model.Size.Width };
            float[] destinationY = { 0, Top, Model.Size.Height - Bottom, Model.Size.Height };
            bool drawn = false;
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    float width = destinationX[column + 1] - destinationX[column];
                    float height = destinationY[row + 1] - destinationY[row];
                    // A cell with no room, as when the margins add up to more than the size, is
                    // skipped.
                    if (width <= 0 || height <= 0)
                    {
                        continue;
                    }
                    manager.Draw(sheet.Texture,
                        new RectangleF(position.X + destinationX[column] * scale.X, position.Y + destinationY[row] * scale.Y,
                            width * scale.X, height * scale.Y),
                        new Rectangle(sourceX[column], sourceY[row], sourceX[column + 1] - sourceX[column], sourceY[row + 1] - sourceY[row]),
                        color);
                    drawn = true;
                }
            }
            return drawn;
        }
    }
}

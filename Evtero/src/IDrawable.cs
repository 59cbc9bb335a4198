/*
 * Something drawn through a SpriteBatchManager, with visibility and draw order and events raised
 * when either changes.
 */
using System;
using Evtero.Graphics;

namespace Evtero
{
    public interface IDrawable
    {
        bool Visible { get; }

        int DrawOrder { get; }

        event Action<IDrawable> DrawOrderChanged;

        event Action<IDrawable> VisibleChanged;

        void Draw(GameTime time, SpriteBatchManager manager);
    }
}

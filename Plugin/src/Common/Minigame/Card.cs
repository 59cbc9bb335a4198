/*
 * Wraps a scene button as a card: the button's first component is exposed as its skins object, the
 * state starts as None, and SetActive switches input and visibility together.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
namespace Plugin.Common.Minigame
{
    internal class Card
    {
        public AbstractButton Button { get; private set; }
        public SceneObject Skins { get; private set; }
        public CardState State;
        public Card(AbstractButton item)
        {
            Button = item;
            Skins = Button.Components.All[0] as SceneObject;
            State = CardState.None;
        }
        public void SetActive(bool enable)
        {
            Button.Active = enable;
            Button.Visible = enable;
        }
    }
}

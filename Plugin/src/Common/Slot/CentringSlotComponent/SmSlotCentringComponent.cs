using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.CentringSlotComponent
{
    internal class SmSlotCentringComponent : EnvironmentComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
        }

        /// <summary>
        /// The shift is done once, when the slot starts. ProcessEnvironment does nothing.
        /// </summary>
        public override void OnSlotStarted()
        {
            var slotRoot = MachineEnvironment.SlotScene;
            var gameRoot = MachineEnvironment.GameScene;
            //Здесь ширина используется для рассчета длины трека вместе с рендером и том числе ставками
            // нужно отнять ширину конеста для получения ширины всего игрового сцена
            int contestWidth = ((GraphicsSlotGame<BaseReelsGame>)gameRoot).ContestPanelWidth;
            // The shift is half the difference between the screen width and the game width, plus
            // the contest panel. For example, (1280 - 1000 + 100) * 0.5 gives 190.
            var offset = (Utils.CoordinateSystem.Size.Width - gameRoot.Model.Size.Width + contestWidth) * 0.5f;
            slotRoot.Model.Position = new Evtero.Vector2D(slotRoot.Model.Position.X + offset, slotRoot.Model.Position.Y);
        }
    }
}

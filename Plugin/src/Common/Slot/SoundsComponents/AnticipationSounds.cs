namespace Plugin.Common.Slot.SoundsComponents
{
    using System.Linq;
    using Evtero;
    using Evtero.Scene;
    using Plugin.Common.Slot.MultiEngine;

    /// <summary>
    /// Collects one anticipation sound per reel column. It formats the id pattern with the column
    /// index and looks it up in the sounds scene. A pattern "antic{0}" gives "antic0" for the first
    /// column.
    /// </summary>
    internal class AnticipationSounds : IAnticipationSounds
    {
        private readonly string _anticipationPattern;
        private readonly MachineEnvironment _environment;

        public AnticipationSounds(string anticipationPattern, MachineEnvironment environment)
        {
            _anticipationPattern = anticipationPattern;
            _environment = environment;
        }

        public BaseSoundSceneObject[] GetSounds()
        {
            var slotColumns = GetSlotColumns(_environment);
            var anticipationSounds = new BaseSoundSceneObject[slotColumns];
            for (int i = 0; i < slotColumns; i++)
            {
                anticipationSounds[i] = _environment.SoundsScene.FindById<SceneObject>(
                    (FastString)string.Format(_anticipationPattern, i)).GetSound();
            }

            return anticipationSounds;
        }

        /// <summary>
        /// Subclasses override this to change how many columns get a sound.
        /// </summary>
        protected virtual int GetSlotColumns(MachineEnvironment environment)
        {
            return environment.SlotParams.SlotColumns;
        }
    }

    internal class MultiEngineAnticipationSounds : AnticipationSounds
    {
        public MultiEngineAnticipationSounds(string anticipationPattern, MachineEnvironment environment)
            : base(anticipationPattern, environment)
        {
        }

        /// <summary>
        /// The environment must be a multi-engine environment or the cast throws. The widest engine
        /// sets the count, so every engine's columns have a sound.
        /// </summary>
        protected override int GetSlotColumns(MachineEnvironment environment)
        {
            return ((MultiEngineMachineEnvironment)environment).MultiSlotParams.Params.Select(slot => slot.SlotColumns).Max();
        }
    }
}

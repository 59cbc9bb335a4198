using System;
using Evtero.Input;
using Evtero.SceneV2.Widgets;

namespace Plugin.GameControls
{
    /// <summary>
    /// Starts at 1, so the default value 0 is not a valid button.
    /// </summary>
    public enum GameButton
    {
        SpinStop = 1,
        Back,
        Close,
        IncereaseLines,
        DecreaseLines,
        IncreaseBet,
        DecreaseBet,
        MaxLines,
        Options,
    }

    public interface IGameControlsManager
    {
        #region Methods

        /// <summary>
        /// Шедулит фейкового интпут драйвера.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Устанавливает таскач для предачи нажатий в интпут драйвер.
        /// </summary>
        /// <param name="touchPanel"></param>
        void SetTouchPanel(TouchPanel touchPanel);

        /// <summary>
        /// Connects to button from one of container by it ID.
        /// </summary>
        /// <param name="listener">Listener.</param>
        /// <param name="buttonId">Button ID.</param>
        void AddGameButtonListener(Action<bool> listener, GameButton buttonId);

        /// <summary>
        /// Disconnects from button from one of container by it ID.
        /// </summary>
        /// <param name="listener">Listener.</param>
        /// <param name="buttonId">Button ID.</param>
        void RemoveGameButtonListener(Action<bool> listener, GameButton buttonId);

        /// <summary>
        /// Connects to button from one of container by it ID.
        /// </summary>
        /// <param name="listener">Listener.</param>
        /// <param name="buttonId">Button ID.</param>
        void AddGameButtonListener(AbstractButton listener, GameButton buttonId);

        /// <summary>
        /// Disconnects from button from one of container by it ID.
        /// </summary>
        /// <param name="listener">Listener.</param>
        /// <param name="buttonId">Button ID.</param>
        void RemoveGameButtonListener(AbstractButton listener, GameButton buttonId);

        /// <summary>
        /// Disconnects from button from all containers.
        /// </summary>
        /// <param name="listener">Listener.</param>
        void RemoveGameButtonListener(AbstractButton listener);

        /// <summary>
        /// Removes all button listeners by its id.
        /// </summary>
        void RemoveAllListeners(GameButton buttonId);

        /// <summary>
        /// Removes all button listeners.
        /// </summary>
        void RemoveAllListeners();

        /// <summary>
        /// Connects to mouse wheel changes.
        /// </summary>
        /// <param name="listener">Listener.</param>
        void AddMouseWheelListener(Action<int> listener);

        /// <summary>
        /// Disconnects from mouse wheel changes.
        /// </summary>
        /// <param name="listener">Listener.</param>
        void RemoveMouseWheelListener(Action<int> listener);
        #endregion
    }
}

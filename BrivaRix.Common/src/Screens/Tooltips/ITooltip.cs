using BrivaRix.Common.Managers;
using System;

namespace BrivaRix.Common.Screens.Tooltips
{
    /// <summary>
    /// Encapsulates the way to be shown by user and its position on the screen.
    /// </summary>
    public interface ITooltip : IDisposable
    {
        /// <summary>
        /// Current availability.
        /// </summary>
        bool IsShown { get; }

        /// <summary>
        /// Apply logic for visible current tooltip.
        /// </summary>
        void Show();

        /// <summary>
        /// Apply logic to hide current tooltip.
        /// </summary>
        void Hide();

        /// <summary>
        /// Update internal state.
        /// </summary>
        void Update();

        /// <summary>
        /// Closure to prepare the filed for use. 
        /// </summary>
        void Initialize();

        /// <summary>
        /// Context for tooltip. Logical name for the item.
        /// </summary>
        TooltipType TooltipType { get; }
    }
}

/*
 * Holds scatter popup settings, with constructor defaults of three buttons, the item{0} name
 * pattern, a scene path, a start button name, a 0.5 fade and showing from the centre.
 */
namespace Plugin.Common.Slot.ScatterGameSelector
{
    internal class ScatterPopupConfigurationDto
    {
        public int ButtonCount;

        /// <summary>
        /// Format pattern whose {0} takes the button number.
        /// </summary>
        public string ButtonNamePattern;

        public string ScenePath;

        public string StartButtonNamePattern;

        public float Fade;

        public bool IsShowFromCenter;

        public ScatterPopupConfigurationDto()
        {
            this.ButtonCount = 3;
            this.ButtonNamePattern = "item{0}";
            this.ScenePath = "slot/popups/scatter/scene.object";
            this.StartButtonNamePattern = "start";

            this.Fade = 0.5f;
            this.IsShowFromCenter = true;
        }
    }
}

/*
 * An action that does nothing per step and counts as finished only while Skip is true, so outside
 * code decides when it ends.
 */
namespace Evtero.Actions
{
    /// <summary>
    /// Waits until Skip is set.
    /// </summary>
    public class WaitAction : AbstractIntervalAction
    {
        public bool Skip { get; set; }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
        }

        protected override bool Finished()
        {
            return Skip;
        }
    }
}

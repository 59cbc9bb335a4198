using Evtero;

namespace ReelsEngine.Components
{
    /// <summary>
    /// Where and how fast an entity was when its reel was told to stop; read once by the braking
    /// calculation.
    /// </summary>
    public class BrakingCalculationInfo
    {
        public Vector2D Position { get; set; }
        public Vector2D Velocity { get; set; }
        public Vector2D Offset { get; set; }
    }
}

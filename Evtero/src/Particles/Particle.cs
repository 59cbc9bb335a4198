namespace Evtero.Particles
{
    /// <summary>
    /// State of one live particle. Position is relative to EmitPosition; the Delta fields change
    /// colour, size and rotation per second.
    /// </summary>
    public struct Particle
    {
        public Vector2D Position;
        public Vector2D Direction;
        public Vector2D EmitPosition;
        public ColorF Color;
        public ColorF DeltaColor;
        public float LifeTime;
        public float Size;
        public float DeltaSize;
        public float Rotate;
        public float DeltaRotate;
        public float RadialAccel;
        public float TangentialAccel;
        public float Frame;
        public float FrameSpeed;
    }
}

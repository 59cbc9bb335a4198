using System;
using Evtero.Graphics;

namespace Evtero.Particles
{
	/// <summary>
	/// A simple data container for all of the necessary details to create a particle effect
	/// </summary>
	public class ParticleResource
	{
		/// <summary>
		/// Every property is a plain auto-property with no checks, so null, negative or zero values
		/// are stored exactly as given. Any limits have to be enforced wherever the effect is
		/// created.
		/// </summary>
		public String Texture { get; set; }
		public Vector2D SourcePosition { get; set; }
		public Vector2D SourcePositionVariance { get; set; }
		public float Speed { get; set; }
		public float SpeedVariance { get; set; }
		public float LifeSpan { get; set; }
		public float LifeSpanVariance { get; set; }
		public float Angle { get; set; }
		public float AngleVariance { get; set; }
		public Vector2D Gravity { get; set; }
		public float RadialAcceleration { get; set; }
		public float TangentialAcceleration { get; set; }
		public float RadialAccelVariance { get; set; }
		public float TangentialAccelVariance { get; set; }
		public ColorF StartColor { get; set; }//Start color of the particles
		public ColorF StartColorVariance { get; set; }//Variation of the particles' start color
		public ColorF FinishColor { get; set; }//End color of each particle
		public ColorF FinishColorVariance { get; set; }//Variation of the end color of the particles
		/// <summary>
		/// Nothing here stops this from being zero or negative.
		/// </summary>
		public int MaxParticles { get; set; }//The maximum of particles to be simultaneously on screen
		public float StartParticleSize { get; set; }
		public float StartParticleSizeVariance { get; set; }
		public float FinishParticleSize { get; set; }
		public float FinishParticleSizeVariance { get; set; }
		public float Duration { get; set; } //How long the particle emitter runs for
		/// <summary>
		/// This and BlendFuncDestination are stored separately and are never checked against each
		/// other.
		/// </summary>
		public BlendFactor BlendFuncSource { get; set; }
		public BlendFactor BlendFuncDestination { get; set; }
		/// <summary>
		/// Each setting that has a Variance partner keeps the two values independent. Nothing here
		/// ties the variance to its base value.
		/// </summary>
		public float RotationStart { get; set; }
		public float RotationStartVariance { get; set; }
		public float RotationEnd { get; set; }
		public float RotationEndVariance { get; set; }
	}
}

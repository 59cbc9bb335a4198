/*
 * Groups the scene models of a roulette wheel so that callers can drive the outer ring, inner
 * wheel and ball through single angle, position and progress properties. Each angle setter writes
 * the same value to a ring and to its shadow or centre parts, so they turn together. The speed
 * fields are plain values that are read only by ToString here.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;

namespace BrivaRix.Common.Screens.SuperBonus
{
	public class Roulette
	{
		readonly SceneObjectModel _bigCircle;
		readonly SceneObjectModel _littleCircle;
		readonly SceneObjectModel _bigShadow;
		readonly SceneObjectModel _centerShadow;
		readonly SceneObjectModel _centerWheel;
		readonly SceneObjectModel _ball;

		readonly ParticleSceneObject _ballParticles;
		readonly Numeric _ballProgress;

		public float OuterAngle
		{
			get { return _bigCircle.Angle; }
			// The value is wrapped with %, which keeps the sign: 370 becomes 10, and -30 stays
			// -30.
			set
			{
				_bigCircle.Angle = value % 360;
				_bigShadow.Angle = value % 360;
			}
		}

		public float InnerAngle
		{
			get { return _littleCircle.Angle; }
			set
			{
				_littleCircle.Angle = value % 360;
				_centerWheel.Angle = value % 360;
				_centerShadow.Angle = value % 360;
			}
		}

		public float         BallAngle    { get { return _ball.Angle; }     set { _ball.Angle     = value % 360; }  }
		public Vector2D BallPosition { get { return _ball.Position; } set { _ball.Position = value; }  }
		public float         BallProgress { get { return _ballProgress.Value; }      set { _ballProgress.Value = value;  } }

		public Roulette(SceneObjectModel bigCircle, SceneObjectModel littleCircle, SceneObjectModel bigShadow,
						SceneObjectModel centerShadow, SceneObjectModel centerWheel, SceneObjectModel ball, SceneObject soBall,
						Numeric ballProgress)
		{
			_bigCircle = bigCircle;
			_littleCircle = littleCircle;
			_bigShadow = bigShadow;
			_centerShadow = centerShadow;
			_centerWheel = centerWheel;
			_ball = ball;

			// Only the first particle object found under the ball is kept. If there is none,
			// _ballParticles stays null and ResetParticles does nothing.
			var ballParticles = soBall.FindByType<ParticleSceneObject>();
			if (ballParticles.Count > 0)
			{
				_ballParticles = ballParticles[0];
			}
			_ballProgress = ballProgress;
		}

		public float OuterSpeed;
		public float InnerSpeed;
		public float BallSpeed;

		public void ResetParticles()
		{
			if (_ballParticles != null)
			{
				// The emitter is moved back to its local origin and its world parameters are
				// recalculated before Reset, so it restarts from that spot.
				_ballParticles.Model.Position = default(Vector2D);
				_ballParticles.Model.CalculateWorldParams();
				_ballParticles.Reset();
			}
		}

		public override string ToString()
		{
			return string.Format("Roulette [OuterAngle = {0:F1}, InnerAngle = {1:F1}, BallAngle = {2:F1}, BallProgress = {3:F1}, OuterSpeed = {4:F1}, InnerSpeed = {5:F1}, BallSpeed = {6:F1}]", OuterAngle, InnerAngle, BallAngle, BallProgress, OuterSpeed, InnerSpeed, BallSpeed);
		}
	}
}

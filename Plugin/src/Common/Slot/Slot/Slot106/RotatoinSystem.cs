/*
 * Animates a wheel's angle each frame, with position measured in turns. There are three phases: a
 * start-up ramp lasting the acceleration time, steady rotation, and braking that ends exactly on
 * the target fraction. After braking, the update unhooks from the frame pulse. Until Stop plans
 * the braking, _rotation stays at double.MaxValue, so the wheel keeps spinning. Frame times pass
 * through a median filter before they add to _interval.
 */
using System;
using Evtero;
using Evtero.Scene;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RotatoinSystem
	{
		public event Action<int> SectorChanged = delegate
		{
		};

		private readonly IFramePulse _pulser;

		private readonly SceneObject _wheel;

		private readonly float _offset;

		private readonly int _sectors;

		private int _current;

		private double _interval;

		private double _position;

		private double _acceleration;

		private double _deceleration;

		private double _frequency;

		private double _target;

		private MedianFilter _median;

		private double _rotation = double.MaxValue;

		private double _braking = double.MaxValue;

		public RotatoinSystem(SceneObject wheel, int sectors)
		{
			_pulser = wheel.FramePulse;
			_wheel = wheel;
			_offset = wheel.Model.Angle;
			_sectors = sectors;
			_median = new MedianFilter(8, 75);
		}

		public void Start(float acceleration, float frequency)
		{
			_acceleration = acceleration;
			_frequency = frequency / 1000f;
			_pulser.FramePulsate += Update;
		}

		public void Stop(float deceleration, float target, out float delay)
		{
			_target = target % 1f;
			_deceleration = deceleration;
			double planStart = ((_interval > _acceleration) ? _interval : _acceleration);
			double startFraction = Rotation(planStart) % 1.0;
			double brakingTurns = 0.5 * _frequency * _deceleration;
			// Picks extra steady time so that braking, which covers 0.5 × frequency × deceleration
			// turns, ends on the target. Example: frequency 0.001 and deceleration 5000 give 2.5
			// turns; with target 0.1 and start fraction 0.3, the result is (0.6 + 1 - 0.3) % 1 /
			// 0.001 = 300.
			double extraTime = ((_target + 1.0 - brakingTurns % 1.0) % 1.0 + 1.0 - startFraction) % 1.0 / _frequency;
			_rotation = planStart + extraTime;
			_braking = _rotation + _deceleration;
			delay = Convert.ToSingle(planStart - _interval + extraTime);
		}

		private void Update(float elapsedTime)
		{
			if (_acceleration > 0.0 && _interval < _acceleration)
			{
				_position = PeriodicAcceleration(_interval);
			}
			else if (_interval < _rotation)
			{
				_position = Rotation(_interval);
			}
			else if (_interval < _braking)
			{
				_position = Deceleration(_interval);
			}
			else
			{
				_pulser.FramePulsate -= Update;
			}
			// Only the fractional part of the position reaches the angle, so the whole-turn jump
			// between Rotation and Deceleration does not show.
			_wheel.Model.Angle = _offset + ToAngle(_position);
			float value;
			_median.AddValue(elapsedTime, out value);
			_interval += value;
			int sector = Convert.ToInt32(_sectors * (_position % 1.0));
			if (sector != _current)
			{
				this.SectorChanged(sector);
			}
			_current = sector;
		}

		private double PeriodicAcceleration(double time)
		{
			// The factor is negative until a quarter of the acceleration time, so the wheel first
			// eases backward. At the end of the ramp the factor is about 0.9994, where the ramp
			// meets Rotation's value of 0.5 × frequency × acceleration.
			return (1.0 - Math.Exp(-10.0 * time / _acceleration + 2.5)) * Acceleration(time);
		}

		private double Acceleration(double time)
		{
			return 0.5 * _frequency * Square(time) / _acceleration;
		}

		private double Rotation(double time)
		{
			return _frequency * (time - 0.5 * _acceleration);
		}

		private double Deceleration(double time)
		{
			return _target - 0.5 * _frequency * Square(_braking - time) / _deceleration;
		}

		private static double Square(double x)
		{
			return x * x;
		}

		private static float ToAngle(double x)
		{
			return 360f * Convert.ToSingle(x % 1.0);
		}
	}
}

/*
 * Precomputes per-frame reel offsets for a stop bounce. From the current offset the reel eases
 * with overshoot to a stop offset a few icons ahead in the spin direction. Per-frame movement is
 * capped by the current speed, and callers read the steps by index together with the target icon
 * index and offset.
 */
using System;

namespace NewReelsEngine
{
	class BounceState
	{
		private float m_startOffset;
		private float m_stopOffset;
		private int m_injectionIndex;
		private float[] m_steps;

		public int GetInjectionIndex() { return m_injectionIndex; }
		public int GetStepsCount() { return m_steps.Length; }
		public float GetStep(int i) { return m_steps[i]; }
		public float GetStopOffset() { return m_stopOffset; }

		/// <summary>
		/// True for a local peak or dip; the clamped neighbours make the first and last steps never
		/// count.
		/// </summary>
		public bool IsBounceStep(int step)
		{
			float pre = m_steps[Math.Max(step - 1, 0)];
			float cur = m_steps[step];
			float pos = m_steps[Math.Min(step + 1, m_steps.Length - 1)];
			return (pre < cur && cur > pos) || (pre > cur && cur < pos);
		}

		/// <summary>
		/// E.g. offset 250, icon height 100, positive speed and 2 bounce icons give index 2+3=5 and
		/// stop offset 500; duration 0.5 at 60 fps gives 31 steps, the last set exactly to 500.
		/// </summary>
		public BounceState(float duration, float destinationMultiplier, float durationRatio, int bounceIcons,
			float currentOffset, float currentSpeed, float iconHeight, float fps)
		{
			m_startOffset = currentOffset;

			int currentIndex = (int) (currentOffset / iconHeight);
			int injectionOffset = currentSpeed > 0 ? (bounceIcons + 1) : -(bounceIcons + 1);
			m_injectionIndex = currentIndex + injectionOffset;
			m_stopOffset = m_injectionIndex*iconHeight;

			int steps = (int)(duration * fps);

			m_steps = new float[steps + 1];
			for (int i = 0; i < steps; i++)
			{
				m_steps[i] = Calculate(i, steps, m_startOffset, m_stopOffset);
			}

			m_steps[steps] = m_stopOffset;

			float maxSpeed = currentSpeed/fps;
			Smooth(maxSpeed);
		}

		private void Smooth(float maxSpeed)
		{
			float absMaxSpeed = Math.Abs(maxSpeed);
			float smoothDistance = 0;
			for (int i = 1; i < m_steps.Length; i++)
			{
				float speed = m_steps[i] - m_steps[i - 1];
				if (Math.Abs(speed) > absMaxSpeed)
				{
					m_steps[i] = m_steps[i - 1] + maxSpeed;
					smoothDistance += speed - maxSpeed;
				}
			}
		}

		float Calculate(float time, float totalTime, float startValue, float endValue)
		{
			return BackEaseOut(time, startValue, endValue - startValue, totalTime);
		}

		float BackEaseOut(float t, float b, float c, float d, float s = 1.2f)
		{
			float change = c;
			t = t / d - 1f;
			return change * (t * t * ((s + 1f) * t + s) + 1f) + b;
		}
	}
}

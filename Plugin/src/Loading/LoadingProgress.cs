/*
 * Loading progress guarded by one lock. Advance makes the old target current and sets a new one,
 * Update eases toward it, and Progress divides by the total.
 */
using System;

namespace Plugin.Loading
{
	// Thread-safe progress
	class LoadingProgress
	{
		readonly object m_updtLock = new object();
		float m_current;
		float m_target;
		readonly float m_total;

		public float Progress
		{ 
			get 
			{
				lock(m_updtLock)
				{
					return m_current / m_total;
				}
			}
		}

		public LoadingProgress (float total)
		{
			m_total = total;
		}

		public void Advance(float current)
		{
			lock(m_updtLock)
			{
				m_current = m_target;
				m_target = current;
			}
		}

		public void Done()
		{
			lock(m_updtLock)
			{
				m_current = m_target;
			}
		}

		public void Update(float dt)
		{
			lock(m_updtLock)
			{
				// Moves the dt fraction of the gap, e.g. current 0, target 10, dt 0.1 gives 1;
				// Math.Min caps overshoot.
				m_current = Math.Min(m_target, m_current + (m_target - m_current) * dt);
			}
		}
	}
}

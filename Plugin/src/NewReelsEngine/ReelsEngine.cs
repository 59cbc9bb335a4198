/*
 * Drives a set of Reel instances as one slot spin. It builds one reel per static strip, starts
 * them all with the chosen spin type's speed and directions, and forwards stop and update calls.
 * It listens to reel state changes to raise Stopped when the last reel stops. After Stop with
 * anticipation flags, it keeps later reels spinning while flagged reels anticipate one by one.
 * Dispose removes the handlers it attached.
 */
namespace NewReelsEngine
{
	using System;
	using NewReelsEngine.Config;

	public class ReelsEngine : IDisposable
	{
		private const float ReelIconHeight = 134f;
		
		public event Action Stopped;

		private readonly ReelsEngineConfig m_config;
		private SpinTypeConfig m_currentSpinTypeConfig;
		private Reel [] m_reels;
		private bool [] m_anticipationFlags;
		private bool m_anticipationTriggered;

		public int GetReelsCount ()
		{
			return m_reels.Length;
		}

		public Reel GetReel (int i)
		{
			return m_reels [i];
		}

		public int[] GetReelConfig (int i)
		{
			// A spin type's own strips, when loaded, replace the static ones.
			return m_currentSpinTypeConfig.reels != null ?
				m_currentSpinTypeConfig.reels [i] : m_config.staticConfig.reels [i];
		}

		public ReelsEngine (ReelsEngineConfig config)
		{
			m_config = config;
			m_reels = new Reel[config.staticConfig.reels.Length];

			for (int reelIndex = 0; reelIndex < config.staticConfig.reels.Length; ++reelIndex)
			{
				var reelConfig = config.staticConfig.reels[reelIndex];

				m_reels[reelIndex] = new Reel(reelIndex, ReelIconHeight, reelConfig.Length);

				m_reels[reelIndex].LeaveState += OnReelLeaveState;
				m_reels[reelIndex].EnterState += OnReelEnterState;
			}
		}

		public void Start (SpinType spinType)
		{
			SpinTypeConfig spinTypeConfig = m_config.spinTypesConfigs[(int)spinType];
			m_currentSpinTypeConfig = spinTypeConfig;

			// Speed is spinSpeed times spinFrameRate, then signed by the reel's direction: 20 and
			// 60 give 1200, or -1200 for direction -1. directions needs one entry per reel.
			float speed = spinTypeConfig.spinSpeed * m_config.staticConfig.spinFrameRate;
			for (int i = 0; i < m_reels.Length; ++i)
			{
				m_reels[i].Start (spinTypeConfig, speed * spinTypeConfig.directions[i]);
			}
		}

		public void Stop (bool [] anticipationFlags)
		{
			m_anticipationFlags = anticipationFlags;
			m_anticipationTriggered = false;

			for ( int i = 0; i < m_reels.Length; ++i )
			{
				m_reels[i].Stop();
			}
		}

		public void ForceStop()
		{
			// Without flags, stopping reels no longer drive the anticipation chain.
			m_anticipationFlags = null;

			for (int i = 0; i < m_reels.Length; ++i)
			{
				m_reels[i].ForceStop();
			}
		}

		public void Update (float dt)
		{
			for (int i = 0; i < m_reels.Length; ++i)
			{
				m_reels[i].Update (dt);
			}
		}

		public bool IsSpinStopFeatureEnabled ()
		{
			return m_currentSpinTypeConfig.spinStop;
		}

		public bool CanStop ()
		{
			for (int reelIndex = 0; reelIndex < m_reels.Length; ++reelIndex)
			{
				if (!m_reels[reelIndex].CanStop())
				{
					return false;
				}
			}

			return IsSpinStopFeatureEnabled();
		}

		public bool NeedStop()
		{
			for (int reelIndex = 0; reelIndex < m_reels.Length; ++reelIndex)
			{
				if (!m_reels[reelIndex].NeedStop())
				{
					return false;
				}
			}

			return true;
		}
		
		private void OnReelLeaveState (int index, Reel.State state, float time)
		{
		}

		private void OnReelEnterState (int index, Reel.State state)
		{
			// Stopped fires only when the reel with the highest index enters Stopped, whatever
			// state the other reels are in.
			if (index == m_reels.Length - 1)
			{
				if (state == Reel.State.Stopped)
				{
					if (Stopped != null)
					{
						Stopped();
					}
				}
			}

			if (m_anticipationFlags != null)
			{
				if (state == Reel.State.Stopped)
				{
					// Each stop decides what the next reel does. With flags F,F,T,F,F, reel 1
					// stopping makes reel 2 anticipate and reels 3 and 4 spin untimed; reel 2
					// stopping then gives reel 3 a timed continue. Reel 0 is never anticipated.
					int reelNumber = index + 1;
					if (reelNumber < m_reels.Length)
					{
						// No direction sign is applied to the anticipation speed, unlike in Start.
						float spinSpeed = m_config.anticipationConfig.spinSpeed * m_config.staticConfig.spinFrameRate;
						if (m_anticipationFlags[reelNumber])
						{
							m_reels[reelNumber].Anticipate(
								spinSpeed,
								m_config.anticipationConfig.continueDurationAnticipating * 0.001f);
							m_anticipationTriggered = true;
						}
						else if (m_anticipationTriggered)
						{
							m_reels[reelNumber].Continue(
								spinSpeed,
								m_config.anticipationConfig.continueDurationNotAnticipating * 0.001f);
						}

						if (m_anticipationTriggered)
						{
							for (int i = reelNumber + 1; i < m_reels.Length; ++i)
							{
								// An untimed Continue also pulls a reel out of Stopping, so the
								// reel keeps spinning until the chain reaches it.
								m_reels[i].Continue(spinSpeed, -1);
							}
						}
					}
				}
			}
		}

		public void Dispose ()
		{
			if (m_reels != null)
			{
				for (int i = 0; i < m_reels.Length; ++i)
				{
					m_reels[i].LeaveState -= OnReelLeaveState;
					m_reels[i].EnterState -= OnReelEnterState;
				}
			}
		}
		
	}
}

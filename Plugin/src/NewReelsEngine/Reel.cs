/*
 * Simulates one reel as a timed state machine that moves a wrapping offset along a strip of
 * equal-height icons. Start staggers reels by index and runs Starting, Swing and Accelerating into
 * an open-ended Continuing state. Stop, ForceStop, or a timed Continue or Anticipate leads to
 * Bounce, whose precomputed steps end in Stopped. Each Update call advances the timer, chains
 * expired states and moves the offset, while events report state changes, bounce steps and icon
 * injection.
 */
using System;

namespace NewReelsEngine
{
	using Config;
	
	public class Reel
	{
		public enum State
		{
			Starting,
			Swing,
			Accelerating,
			Continuing,
			Anticipating,
			Stopping,
			Bounce,
			Stopped
		}
		
		private int m_reelIndex;
		private int m_iconsCount;
		private float m_speed;
		private readonly float m_iconHeight;
		private readonly float m_reelLength;
		private float m_offset;
		private SpinTypeConfig m_config;
		private State m_state;
		private float m_stateDuration;
		private float m_stateTime;
		private BounceState m_bounce;
		private int m_bounceStepIndex;

		public event Action<int, State, float> LeaveState;
		public event Action<int, State> EnterState;
		public event Action<int> Bounce;

		public event Action<int, int> InjectIcons;
		public event Action<int, int> ResetInjection;

		public float GetOffset()
		{
			// m_offset stays in [0, m_reelLength), so this is a fraction of the strip; with 10
			// icons of height 134, an offset of 670 gives 0.5.
			return m_offset / m_reelLength;
		}

		public bool NeedStop()
		{
			if (m_state != State.Continuing)
			{
				return false;
			}
			// continueDuration is in milliseconds, so 2000 makes the reel ask to stop after 2
			// seconds of Continuing.
			return m_stateTime >= m_config.continueDuration * 0.001f;
		}

		public State GetCurrentState() { return m_state; }
		public float GetStateTime() { return m_stateTime; }

		public bool CanStop()
		{
			return m_state == State.Continuing;
		}

		private const int InvalidInjectionIndex = -1;
		private int m_lastInjectionIndex = InvalidInjectionIndex;
		private int m_injectedIconsCount = 0;

		public Reel (int reelIndex, float iconHeight, int iconsCount)
		{
			m_reelIndex = reelIndex;
			m_iconHeight = iconHeight;
			m_reelLength = iconHeight * iconsCount;
			m_iconsCount = iconsCount;

			System.Random r = new System.Random();
			m_offset = r.Next(0, iconsCount - 1) * iconHeight;
			m_state = State.Stopped;
			// A negative duration means the state has no timer; it ends only by an explicit call
			// or, for Bounce, by running out of steps.
			m_stateDuration = -1;

			m_lastInjectionIndex = InvalidInjectionIndex;
		}

		private void SwitchToState (State state, float stateDuration)
		{
			// Re-entering the current state only changes its duration: the time is not reset and
			// no events fire.
			if (m_state != state)
			{
				OnLeaveState(m_state, m_stateTime);
				m_state = state;
				m_stateDuration = stateDuration;
				m_stateTime = 0;
				OnEnterState(m_state);
			}
			else
			{
				m_stateDuration = stateDuration;
			}
		}

		private void OnLeaveState (State state, float stateTime)
		{
			if (LeaveState != null)
			{
				LeaveState(m_reelIndex, state, stateTime);
			}
		}

		public void Inject(int index, int iconsCount)
		{
			if (InjectIcons != null)
			{
				InjectIcons(m_reelIndex, index);
			}

			// Update later raises ResetInjection once the reel has moved more than iconsCount
			// icons away from this index.
			m_lastInjectionIndex = index;
			m_injectedIconsCount = iconsCount;
		}

		private void OnEnterState (State to)
		{
			if (EnterState != null)
			{
				EnterState(m_reelIndex, to);
			}

			if (to == State.Bounce)
			{
				// Durations are converted from milliseconds to seconds, and the bounce is built
				// from the reel's offset and speed at the moment it enters Bounce.
				m_bounce = new BounceState(m_config.bounceDuration * 0.001f,
				                           m_config.destinationMultiplier,
				                           m_config.durationRatio,
				                           m_config.bounceIconsNumber,                                     
				                           m_offset,
				                           m_speed,
				                           m_iconHeight,
				                           60f);

				m_bounceStepIndex = 0;

				int injectionIndex = m_bounce.GetInjectionIndex() % m_iconsCount;
				Inject(injectionIndex, m_config.bounceIconsNumber);
			}
		}

		private void OnStateFinished (State state)
		{
			switch (state)
			{
			case State.Starting:
				SwitchToState(State.Swing, m_config.startSwingDuration * 0.001f);
				break;
			case State.Swing:
				SwitchToState(State.Accelerating, m_config.accelerationDuration * 0.001f);
				break;
			case State.Accelerating:
				SwitchToState(State.Continuing, -1);
				break;
			case State.Stopping:
				SwitchToState(State.Bounce, -1);
				break;
			case State.Bounce:
				SwitchToState(State.Stopped, -1);
				break;
			case State.Continuing:
			case State.Anticipating:
				SwitchToState(State.Bounce, -1);
				break;
			}
		}

		public void Start (SpinTypeConfig config, float speed)
		{
			m_config = config;
			m_speed = speed;
			// Each reel waits spinStartDelay times its index; with 100 ms, reel 3 starts after 0.3
			// s and reel 0 starts at once.
			SwitchToState(State.Starting, config.spinStartDelay * 0.001f * m_reelIndex);
		}

		public void Stop ()
		{
			// Only a Continuing reel responds; an Anticipating reel or one in an earlier state
			// ignores this call.
			if (m_state == State.Continuing)
			{
				SwitchToState(State.Stopping, m_config.spinStopDelay * 0.001f * m_reelIndex);
			}
		}

		public void ForceStop()
		{
			switch (m_state)
			{
			case State.Continuing:
			case State.Anticipating:
			case State.Stopping:
				SwitchToState(State.Bounce, -1);
				break;
			default:
				break;

			}
		}

		public void Continue (float speed, float time)
		{
			SwitchToState(State.Continuing, time);
			m_speed = speed;
		}

		public void Anticipate (float speed, float time)
		{
			SwitchToState(State.Anticipating, time);
			m_speed = speed;
		}

		public void Update (float dt)
		{
			// An expired timed state passes its overshoot to the next state. With a duration of
			// 0.3 s and a time of 0.32 s, 0.02 s is replayed in the new state, and zero-length
			// states chain through the recursion.
			if (m_stateDuration >= 0 && m_stateTime >= m_stateDuration)
			{
				float dtNew = m_stateTime - m_stateDuration;
				OnStateFinished(m_state);
				Update(dtNew);
			}
			else
			{
				UpdateState(m_state, dt);
			}

			if (m_state != State.Bounce && m_lastInjectionIndex != InvalidInjectionIndex)
			{
				var injectedIndex = m_lastInjectionIndex;
				// Distance is counted in whole icons around the circular strip: with 10 icons,
				// index 1 and offset icon 9 are 2 apart, not 8.
				var currentOffsetIndex = (int)(m_offset / m_iconHeight);
				var delta = Math.Abs(currentOffsetIndex - injectedIndex);
				var realDiff = Math.Min(delta, m_iconsCount - delta);
				if (realDiff > m_injectedIconsCount)
				{
					if (ResetInjection != null)
					{
						ResetInjection(m_reelIndex, m_lastInjectionIndex);
					}
					m_lastInjectionIndex = InvalidInjectionIndex;
					m_injectedIconsCount = 0;
				}
			}


			m_stateTime += dt;
		}

		private void UpdateState(State state, float dt)
		{
			float speed = 0;

			switch (state)
			{
			case State.Swing:
			{
				// Swing moves forward for the first half of its duration and backward for the
				// second half.
				speed = (m_stateTime / m_stateDuration > 0.5f) ? -m_speed : m_speed;
				break;
			}
			case State.Accelerating:
			{
				float time = m_stateTime / m_stateDuration;
				speed = m_speed * time;
				break;
			}
			case State.Stopping:
			case State.Continuing:
			case State.Anticipating:
				speed = m_speed;
				break;
			case State.Bounce:
			{
				// Bounce replaces the offset with one precomputed step per Update call, whatever
				// dt is; speed stays 0, so the offset is not moved further.
				m_offset = m_bounce.GetStep(m_bounceStepIndex);

				if (Bounce != null && m_bounce.IsBounceStep(m_bounceStepIndex))
				{
					Bounce(m_reelIndex);
				}

				m_bounceStepIndex++;
				if (m_bounceStepIndex >= m_bounce.GetStepsCount())
				{
					OnStateFinished(State.Bounce);
				}
				break;
			}
			}

			m_offset += speed * dt;
			// Negative offsets from reverse spin are wrapped: with a strip length of 1340, -20
			// becomes 1320.
			while (m_offset < 0)
			{
				m_offset += m_reelLength;
			}
			m_offset %= m_reelLength;
		}

	}
}

/*
 * Debug overlay that shows per-reel spin timings. It records each reel state's duration in
 * milliseconds when a reel leaves that state, and it also polls the current state every frame.
 * Text labels in a loaded scene show accelerating, continuing, bounce, total spin and start delay
 * times. DrawSelf draws one row of colored bars per reel, scaled against 15000 ms, and any reel
 * reaching Stopped clears all reels' data.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Slots.Common;
using Slots.Common.Utils;

namespace NewReelsEngine
{
	public class DebugPanel : SceneObject
	{
		/// <summary>
		/// Count gives the number of timing labels per reel and the array size in m_timings.
		/// </summary>
		private enum TimingState
		{
			Accelerating,
			Continuing,
			Bounce,
			TotalSpin,
			SpinDelay,
			Count
		}

		/// <summary>
		/// Count serves as "no bar" in SetReelStateTime; the other values index StatesColors.
		/// </summary>
		private enum GraphicsState
		{
			Starting,
			Accelerating,
			Continuing,
			Stopping,
			Bounce,
			Count
		}

		private struct GraphicsEntry
		{
			public GraphicsState state;
			public int time;
		}

		/// <summary>
		/// Milliseconds that span the full width of the scene's container in DrawSelf.
		/// </summary>
		private const int TotalTime = 15000;
		
		private IContentManager m_contentManager;
		private readonly SceneObject m_scene;
		private readonly Sprite m_lineSprite;

		/// <summary>
		/// Indexed by reel in DrawSelf: each reel's bar row is drawn below its sprite.
		/// </summary>
		static private string[] GraphicsPlaceholders = new string[]
		{
		"acceleratingtime.textsprite",
		"continuingtime.textsprite",
		"bouncetime.textsprite",
		"totalspintime.textsprite",
		"spinstartdelay.textsprite"
		};

		static private Color[] StatesColors = new Color[]
		{
			new Color(0xff333745),
			new Color(0xfff6f792),
			new Color(0xff77c4d3),
			new Color(0xffcccccc),
			new Color(0xffea2e49)
		};

		/// <summary>
		/// Per reel, one value per TimingState in milliseconds; -1 means not yet recorded and shows
		/// as "-".
		/// </summary>
		private int[][] m_timings;
		/// <summary>
		/// Per reel, consecutive state bars drawn left to right.
		/// </summary>
		private List<GraphicsEntry>[] m_graphics;
		/// <summary>
		/// Per reel, the sum of all left states' times, shown as total spin when Bounce is
		/// recorded.
		/// </summary>
		private int[] m_totalTime;

		private readonly ReelsEngine m_reelsEngine;
		private Effect m_effect;

		/// <summary>
		/// Subscribes to every reel's LeaveState and to the frame pulse, and Dispose removes both;
		/// the scene gets DrawOrder -1 and all labels start as "-".
		/// </summary>
		public DebugPanel(SlotsGame game, Sprite lineSprite, ReelsEngine reelsEngine, IContentManager contentManager) : base(game, null)
		{
			m_contentManager = contentManager;
			m_lineSprite = lineSprite;
			m_reelsEngine = reelsEngine;
			int reelCount = reelsEngine.GetReelsCount();
			m_timings = new int[reelCount][];
			m_graphics = new List<GraphicsEntry>[reelCount];
			m_totalTime = new int[reelCount];
			for (int reel = 0; reel < reelCount; reel++)
			{
				m_timings[reel] = new int[(int)TimingState.Count];
				m_graphics[reel] = new List<GraphicsEntry>();
				m_reelsEngine.GetReel(reel).LeaveState += OnReelLeaveState;
			}
			SceneResource sceneResource = m_contentManager.Load<SceneResource>("scene.object");
			var builder = new SceneBuilder();
			m_scene = builder.BuildScene(game, m_contentManager, sceneResource);
			m_scene.DrawOrder = -1;
			AddChild(m_scene);
			ResetTimes();
			Update();

			m_effect = new ColorModulation(RenderSupport);
			FramePulse.FramePulsate += UpdateSelf;
		}

		private void ResetTimes()
		{
			for (int reel = 0; reel < m_graphics.Length; reel++)
			{
				m_graphics[reel].Clear();
			}
			for (int reel = 0; reel  < m_timings.Length; reel++)
			{
				int[] times = m_timings[reel];
				for (int i = 0; i < times.Length; i++)
				{
					times[i] = -1;
				}
				m_totalTime[reel] = 0;
			}
		}

		void SetReelStateTime(int reel, Reel.State state, float stateTime)
		{
			// Scales the time by 1000 and truncates. Stopping only adds a bar and has no label;
			// Anticipating counts as Continuing.
			int intStateTime = (int)(stateTime*1000);
			GraphicsState graphicsState = GraphicsState.Count;
			switch (state)
			{
				case Reel.State.Starting:
					graphicsState = GraphicsState.Starting;
					SetTiming(reel, TimingState.SpinDelay, intStateTime);
					break;
				case Reel.State.Accelerating:
					graphicsState = GraphicsState.Accelerating;
					SetTiming(reel, TimingState.Accelerating, intStateTime);
					break;
				case Reel.State.Continuing:
				case Reel.State.Anticipating:
					graphicsState = GraphicsState.Continuing;
					SetTiming(reel, TimingState.Continuing, intStateTime);
					break;
				case Reel.State.Stopping:
					graphicsState = GraphicsState.Stopping;
					break;
				case Reel.State.Bounce:
					graphicsState = GraphicsState.Bounce;
					SetTiming(reel, TimingState.Bounce, intStateTime);
					SetTiming(reel, TimingState.TotalSpin, m_totalTime[reel]);
					break;
			}
			if (graphicsState != GraphicsState.Count)
			{
				var graphics = m_graphics[reel];
				// A new bar starts when the list is empty, the state changed, or the time went
				// back because the state was entered again; otherwise the last bar grows. The
				// entry is copied, changed and written back because it is a struct.
				if (graphics.Count == 0 || graphics[graphics.Count - 1].state != graphicsState || graphics[graphics.Count - 1].time > intStateTime)
				{
					graphics.Add(new GraphicsEntry
					{state = graphicsState, time = intStateTime});
				}
				else
				{
					GraphicsEntry entry = graphics[graphics.Count - 1];
					entry.time = intStateTime;
					graphics[graphics.Count - 1] = entry;
				}
			}
		}

		void OnReelLeaveState(int reel, Reel.State state, float stateTime)
		{
			int intStateTime = (int)(stateTime*1000);
			// Every left state's time, including Swing and Anticipating, adds to the reel's total.
			// Stopped from any reel clears all reels' timings and bars.
			m_totalTime[reel] += intStateTime;
			switch (state)
			{
				case Reel.State.Starting:
				case Reel.State.Accelerating:
				case Reel.State.Continuing:
				case Reel.State.Stopping:
				case Reel.State.Bounce:
					SetReelStateTime(reel, state, stateTime);
					break;
				case Reel.State.Stopped:
					ResetTimes();
					Update();
					break;
				case Reel.State.Swing:
				case Reel.State.Anticipating:
					break;

			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				FramePulse.FramePulsate -= UpdateSelf;
				for (int reel = 0; reel < m_timings.Length; reel++)
				{
					m_reelsEngine.GetReel(reel).LeaveState -= OnReelLeaveState;
				}
				m_scene.Dispose();
				// The panel disposes the content manager it was given, so the caller must not keep
				// using it.
				m_contentManager.Dispose();
			}
			base.Dispose(disposing);
		}

		void SetTiming(int reel, TimingState state, int time)
		{
			m_timings[reel][(int) state] = time;
			Update(reel, state);
		}

		void Update(int reel, TimingState counter)
		{
			var times = m_timings[reel];
			// Label ids are numbered from 1 across reels. The step is the counter count, e.g.
			// reel 1, counter 2 gives "8.text".
			string placeholder = (reel*(int)TimingState.Count + (int)counter + 1) + ".text";
			TextSceneObject textScene = m_scene.FindById<TextSceneObject>(placeholder);
			int value = times[(int) counter];
			if (value >= 0)
			{
				textScene.Text = value.ToCommaSeparatedString();
			}
			else
			{
				textScene.Text = "-";
			}
		}

		private void Update()
		{
			for (int i = 0; i < m_timings.Length; i++)
			{
				for (int j = 0; j < (int)TimingState.Count; j++)
				{
					Update(i, (TimingState) j);
				}
			}
		}

		protected void UpdateSelf(float time)
		{
			// Per-frame poll that records the time spent so far in each reel's current state, so
			// bars grow while a state is running.
			for (int reel = 0; reel < m_timings.Length; reel++)
			{
				var reelEngine = m_reelsEngine.GetReel(reel);
				SetReelStateTime(reel, reelEngine.GetCurrentState(), reelEngine.GetStateTime());
			}
		}

		protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
		{
			// Draws with the color modulation effect and with blending and stencil disabled;
			// PopStates restores the previous states.
			manager.PushStates(m_effect, manager.RenderSupport.BlendStatesManager.Disabled, null, null,
				manager.RenderSupport.StencilStatesManager.Disabled);
			float spriteWidth = m_lineSprite.SpriteFrameSheet.GetFrames()[0].Dimension.Width;

			float sceneWidth =
				m_scene.FindById<SceneObject>("container").Model.Size.Width;
			for (int i = 0; i < m_graphics.Length; i++)
			{
				var sprite = m_scene.FindById<SpriteSceneObject>(GraphicsPlaceholders[i]);
				// Bars start 1.2 sprite heights below the reel's placeholder sprite.
				Vector2D startPos = sprite.Model.WorldPosition + new Vector2D(0, sprite.Model.Size.Height*1.2f);
				var list = m_graphics[i];
				for (int j = 0; j < list.Count; j++)
				{
					GraphicsEntry entry = list[j];
					// Bar width is the share of TotalTime across the container, e.g. 3000 ms in a
					// 600-wide container gives 120; zero-length bars are skipped.
					float w = (entry.time/(float)(TotalTime))*sceneWidth;
					if (w > 0)
					{
						Matrix2D matrix2D = Matrix2D.Identity;
						// The line sprite is stretched horizontally to w and drawn at half height;
						// the next bar starts where this one ends.
						Matrix2D.Scale(ref matrix2D, w/spriteWidth, 0.5f);
						m_lineSprite.Draw(startPos, Vector2D.Zero, matrix2D, StatesColors[(int) entry.state],
							new Size((int) spriteWidth, (int) spriteWidth), manager);
						startPos.X += w;
					}
				}
			}
			manager.PopStates();

			return false;
		}
	}
}

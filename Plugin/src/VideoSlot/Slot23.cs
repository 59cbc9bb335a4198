/*
 * Plays the scatter celebration for this slot with one one-shot video per scatter icon, all run in
 * parallel but staggered. StartScatterAnimation resets the per-round lists and shows only the
 * scatter icons of the win line. Each BuildScatterAnimation call places a video over its icon and
 * queues a delay-then-play pair whose delay grows with the icon's build index. ShowScatterResult
 * wraps all pairs in one parallel action behind a 1.5 s lead-in and starts it. ScatterFinished
 * clears the video list once the round ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Video;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Plugin.Windows.Plugins;

namespace Plugin.VideoSlot
{
	public class Slot23 : TouchableSlot
	{
		public event Action ScatterAnimationStarted;
		public event Action ScatterAnimationFinished;

		/// <summary>
		/// Index into IconsOffsets that shifts every scatter video.
		/// </summary>
		public const Int32 ScatterIconId = 13;
		private ActionActivator m_scatterActvtr;
		private List<AbstractIntervalAction> m_scatterAnimations;
		private SceneObject m_container;
		/// <summary>
		/// Build index of the next scatter video. It is the m_addedVideos key and the multiplier
		/// for the stagger delay, reset to 0 by ShowScatterResult.
		/// </summary>
		private Int32 m_videosCount;

		/// <summary>
		/// The videos of the current round, kept so Pause can reach them.
		/// </summary>
		private readonly List<VideoSceneObject> m_scatterVideos = new List<VideoSceneObject>(4);

		public Slot23(SlotsGame game, IContentManager commonContentManager)
			: base(game, commonContentManager)
		{ }

		protected override bool IsNeedHideStartObjects()
		{
			return false;
		}

		protected override bool IsNeedSortResultWinLine()
		{
			return true;
		}

		public void Pause(bool pause)
		{
			if (m_scatterActvtr != null)
				m_scatterActvtr.Pause = pause;

			foreach (VideoSceneObject vso in m_scatterVideos)
			{
				vso.VideoPlayer.Pause = pause;
			}
		}

		public override void StartScatterAnimation(SpinResult spinResult, IScattterAction action)
		{
			m_scatterAnimations = new List<AbstractIntervalAction>(5);
			m_scatterVideos.Clear();
			base.StartScatterAnimation(spinResult, action);

			OnSelectionScatterSlot(0);

			// The line is hidden but its scatter cells are shown. Row-major positions: with 5
			// reels, position 7 is row 1, column 2.
			if (m_scatterAction.Line != null)
			{
				m_scatterAction.Line.IsVisible = false;
				foreach (var chWin in spinResult.winLines)
				{
					if (chWin.scatter)
					{
						foreach (int iconPos in chWin.icons)
						{
							var slotPosY = (iconPos / ReelsCount);
							var slotPosX = (iconPos % ReelsCount);
							m_scatterAction.Line.SetIconVisible(slotPosX, slotPosY, true);
						}
					}
				}
			}
		}

		protected override void BuildScatterAnimation(WinLineResult resultWinLine, int iconIndex, SlotsGame game, SceneObject components)
		{
			var realIconPos = resultWinLine.icons[iconIndex];
			var slotPosY = realIconPos / ReelsCount;
			var slotPosX = realIconPos % ReelsCount;
			var model = GetIconPlaceholder(slotPosX, slotPosY).Model;
			// Centre of the icon placeholder. Position (40,80), Origin (0,0), Size 120x100 gives
			// (100,130).
			Vector2D pos = model.Position - new Vector2D(model.Origin) + new Vector2D(model.Size.Width * 0.5f, model.Size.Height * 0.5f);


			var videoScatter = new VideoSceneObject(m_game, m_scatterContentMngr) { VideoName = Configuration.GetValue(Plugin.Windows.Plugins.Plugin.ConfigurationSectionType.ScatterMap, "scatter_video") };
			videoScatter.VideoPlayer.Loop = false;
			videoScatter.Initialize();

			var videoDescription = videoScatter.VideoPlayer.VideoDecoder.Description;
			videoScatter.Model.Size = new Size((int)videoDescription.FrameWidth, (int)videoDescription.FrameHeight);
			// The frame is centred on the icon and then moved by the scatter offset.
			videoScatter.Model.Position = new Vector2D((int)(pos.X - videoDescription.FrameWidth * 0.5f), (int)(pos.Y - videoDescription.FrameHeight * 0.5f)) + IconsOffsets[ScatterIconId];
			videoScatter.DrawOrder = int.MaxValue - 100;

			m_container = Scene.FindById<SceneObject>("container");
			m_container.AddChild(videoScatter);
			// The video is added to the hide list as well, so it goes away with the other scatter
			// objects.
			videoScatter.VideoPlayer.PresentFrame(0);//scatter should appear before start animation

			m_addedVideos.Add(m_videosCount, videoScatter);

			m_scatterObjectsToHide.Add(videoScatter);
			m_scatterVideos.Add(videoScatter);

			// The delay grows with build order. Under the parallel wrapper, icon 0 plays right
			// after the lead-in, icon 1 after 1200 ms more, and icon 2 after 2400 ms more.
			var emptyAction = new EmptyAction { Duration = 1200.0f * m_videosCount };
			// Started fires when an icon's delay ends, just before its video plays.
			emptyAction.Done += () =>
			{
				if (!IsSafeToChangeScene())
					return;

				if (ScatterAnimationStarted != null)
					ScatterAnimationStarted();
			};

			AbstractIntervalAction startScatterAction = new VideoAction(videoScatter.VideoPlayer);
			startScatterAction.Beginning += () =>
			{
				if (!IsSafeToChangeScene())
					return;

				// The static scatter icon under the video is hidden as playback begins.
				if (m_scatterAction.Line != null)
					m_scatterAction.Line.SetIconVisible(slotPosX, slotPosY, false);
			};

			startScatterAction.Done += () =>
			{
				if (!IsSafeToChangeScene())
					return;

				if (ScatterAnimationFinished != null)
					ScatterAnimationFinished();
			};

			// Each icon gets its own delay-then-play sequence; ShowScatterResult runs them all in
			// parallel.
			m_scatterAnimations.Add(new SequenceAction(emptyAction, startScatterAction));

			m_videosCount++;
		}

		public override void ShowScatterResult(ScatterMiniGameMessage response)
		{
			// The counter is reset before the scene check, so the next round's keys restart at 0
			// either way.
			m_videosCount = 0;

			if (!IsSafeToChangeScene())
				return;

			// A 1.5 s lead-in, then all icon sequences at once. The whole action ends when the
			// longest-delayed video finishes.
			AbstractIntervalAction scatterAction = new SequenceAction(new EmptyAction { Duration = 1500.0f }, new ParallelAction(m_scatterAnimations));
			// The total win is the plain sum of every possible win in the response.
			long win = response.possibleWins.Sum();
			scatterAction.Done += () =>
			{
				ScatterFinished(false, win, response);

				//clear video references. they will be released by clearLine.
				m_scatterVideos.Clear();
			};

			m_scatterActvtr = new ActionActivator(m_game, scatterAction);
			m_scatterActvtr.Start();
		}

		protected override void ScatterFinished(bool wonBonusGame, long totalWin, ScatterMiniGameMessage response)
		{
			// The video list is cleared once the base finish logic has run.
			base.ScatterFinished(wonBonusGame, totalWin, response);

			//clear video references. they will be released by clearLine.
			m_scatterVideos.Clear();
		}
	}
}

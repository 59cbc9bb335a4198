/*
 * Plays the scatter celebration for this slot: one video and one win label per scatter icon, run
 * one icon after another. StartScatterAnimation resets the per-round lists and leaves only the
 * scatter icons visible on the win line. Each BuildScatterAnimation call adds a one-shot video, a
 * looped video, a hidden text label and two timed actions to the shared lists. ShowScatterResult
 * then writes the wins into the labels, chains every queued action into one sequence and starts
 * it. Pause reaches both that sequence and every video of the round.
 */
using System;
using System.Collections.Generic;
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
	public class Slot22 : TouchableSlot
	{
		/// <summary>
		/// Both events fire once per built scatter icon, and only while IsSafeToChangeScene holds:
		/// Started when that icon's 1100 ms lead-in begins, Finished when its one-shot video ends.
		/// </summary>
		public event Action ScatterAnimationStarted;
		public event Action ScatterAnimationFinished;

		public const Int32 ScatterIconId = 5;
		private ActionActivator m_scatterActvtr;

		/// <summary>
		/// Holds the one-shot and looped videos of the current round so Pause can reach them;
		/// emptied at round start and when the whole sequence is done.
		/// </summary>
		private readonly List<VideoSceneObject> m_scatterVideos = new List<VideoSceneObject>(4);
		/// <summary>
		/// One label per built icon, in build order. ShowScatterResult writes possibleWins[i] into
		/// entry i, so possibleWins must not hold more entries than icons were built.
		/// </summary>
		private readonly List<TextSceneObject> m_textValues = new List<TextSceneObject>();
		private List<AbstractIntervalAction> m_scatterAnimations;
		private SceneObject m_container;
		/// <summary>
		/// Key under which each one-shot video goes into m_addedVideos: 0, 1, 2… in build order,
		/// restarting at 0 when ShowScatterResult runs.
		/// </summary>
		private Int32 m_countVideos;

		public Slot22(SlotsGame game, IContentManager commonContentManager) : base(game, commonContentManager)
		{}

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
			// The lists are reset before the base call so they only hold objects of the round that
			// starts here.
			m_textValues.Clear();
			m_scatterAnimations = new List<AbstractIntervalAction>(8);
			m_scatterVideos.Clear();
			base.StartScatterAnimation(spinResult, action);

			OnSelectionScatterSlot(0);

			// The scatter line itself is hidden, but each scatter cell is switched back on.
			// Positions are row-major: with 5 reels, position 12 gives row 2, column 2.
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
			// pos is the centre of the icon placeholder. Example: Position (100,200), Origin
			// (0,0), Size 160x120 gives (180,260).
			Vector2D pos = model.Position - new Vector2D(model.Origin) + new Vector2D(model.Size.Width * 0.5f, model.Size.Height * 0.5f);


			var videoScatter = new VideoSceneObject(m_game, m_scatterContentMngr) { VideoName = Configuration.GetValue(Plugin.Windows.Plugins.Plugin.ConfigurationSectionType.ScatterMap, "scatter_video") };
			videoScatter.VideoPlayer.Loop = false;
			videoScatter.Initialize();
			var videoScatterLooped = new VideoSceneObject(m_game, m_scatterContentMngr) { VideoName = Configuration.GetValue(Plugin.Windows.Plugins.Plugin.ConfigurationSectionType.ScatterMap, "scatter_video_looped") };
			videoScatterLooped.VideoPlayer.Loop = true;
			videoScatterLooped.Initialize();


			var videoDescription = videoScatter.VideoPlayer.VideoDecoder.Description;
			videoScatter.Model.Size = new Size((int)videoDescription.FrameWidth, (int)videoDescription.FrameHeight);
			// The frame is centred on pos and then shifted by the scatter icon offset. A 200x200
			// frame at pos (180,260) starts at (80,160) before the offset.
			videoScatter.Model.Position = new Vector2D((int)(pos.X - videoDescription.FrameWidth * 0.5f), (int)(pos.Y - videoDescription.FrameHeight * 0.5f)) + IconsOffsets[ScatterIconId];
			// Kept below the win label, which uses int.MaxValue.
			videoScatter.DrawOrder = int.MaxValue - 100;

			videoScatterLooped.Model.Size = videoScatter.Model.Size;
			videoScatterLooped.Model.Position = videoScatter.Model.Position;
			videoScatterLooped.DrawOrder = videoScatter.DrawOrder;

			m_container = Scene.FindById<SceneObject>("container");
			m_container.AddChild(videoScatter);
			videoScatter.VideoPlayer.PresentFrame(0);//scatter should appear before start animation

			// Only the one-shot video goes into m_addedVideos; the looped one is tracked through
			// the hide list instead.
			m_addedVideos.Add(m_countVideos, videoScatter);
			m_scatterObjectsToHide.Add(videoScatterLooped);
			m_scatterVideos.Add(videoScatter);
			m_scatterVideos.Add(videoScatterLooped);


			//setup main scatter text
			var winText = new TextSceneObject(m_game, m_scatterContentMngr, Configuration.GetValue(Plugin.Windows.Plugins.Plugin.ConfigurationSectionType.ScatterMap, "scatterSpinsFont"));
			winText.Model.Position = pos;
			winText.TextLineRenderer.HorizontalAlignment = HAlignment.Center;
			winText.TextLineRenderer.VerticalAlignment = VAlignment.Center;
			winText.DrawOrder = int.MaxValue;
			winText.Visible = false;
			m_container.AddChild(winText);
			m_textValues.Add(winText);

			m_scatterObjectsToHide.Add(winText);

			// The 1100 ms pause before each icon's video.
			var emptyAction = new EmptyAction {Duration = 1100.0f};
			emptyAction.Beginning += () =>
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

				HideReelsSceneObject(slotPosX, slotPosY);
			};

			// When the one-shot ends, it is disposed and the looped copy takes its place at the
			// same spot and size. The win label is then shown.
			startScatterAction.Done += () =>
			{
				if (!IsSafeToChangeScene())
					return;

				m_container.RemoveChild(videoScatter, ComponentRemoveMode.Dispose);
				m_container.AddChild(videoScatterLooped);
				videoScatterLooped.VideoPlayer.Start(0);

				winText.Visible = true;

				if (ScatterAnimationFinished != null)
					ScatterAnimationFinished();
			};

			// The actions go in as pairs, so in the final sequence each icon waits 1.1 s, plays,
			// and only then does the next icon start.
			m_scatterAnimations.Add(emptyAction);
			m_scatterAnimations.Add(startScatterAction);

			m_countVideos++;
		}

		public override void ShowScatterResult(ScatterMiniGameMessage response)
		{
			// The counter is reset even when the scene check below returns early.
			m_countVideos = 0;

			if (!IsSafeToChangeScene())
				return;

			// A 2.5 s tail keeps the last looped videos and labels on screen before
			// ScatterFinished runs.
			m_scatterAnimations.Add(new EmptyAction { Duration = 2500.0f });
			AbstractIntervalAction scatterAction = new SequenceAction(m_scatterAnimations);
			long win = 0;
			// Each label gets its formatted win and a matching scale, and win accumulates the
			// total passed to ScatterFinished.
			for (int i = 0; i < response.possibleWins.Count; i++)
			{
				var s = StringFormater.StringSeparatedByCommaFromNumber(response.possibleWins[i]);
				m_textValues[i].TextLineRenderer.Text = s;
				m_textValues[i].Model.Scale = GetScale(s);
				win += response.possibleWins[i];
			}


			scatterAction.Done += () =>
			{
				ScatterFinished(false, win, response);

				//clear video references. they will be released by clearLine.
				m_scatterVideos.Clear();
			};

			// The activator is kept so Pause can halt the running sequence.
			m_scatterActvtr = new ActionActivator(m_game, scatterAction);
			m_scatterActvtr.Start();
		}

	}
}

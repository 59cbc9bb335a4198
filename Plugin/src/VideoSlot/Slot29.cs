/*
 * Drives a slot that, after a spin, can play one large video over a block of identical icons
 * covering at least 3x3 cells. FillVideos records which icon sits at each position. GetSuperStack
 * pads the rest of that map and asks a detector for the block. GetAdditionalVideoAction builds the
 * video object, finds its placeholder, hides the covered background while icon ids 8 and above
 * play, and raises events around playback. The object lives in StackVideo until ClearLines or
 * Dispose removes it. Anticipation uses stack-aware items.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Video;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Size = Evtero.Size;

namespace Plugin.VideoSlot
{
	internal class Slot29 : Slot
	{
		/// <summary>
		/// The smallest block, in reels and in rows, that the detector accepts.
		/// </summary>
		private const int MinStackSize = 3;
		/// <summary>
		/// Icon ids from this value up count as the big icons: they get a square video, a single-id
		/// file name and hidden background, and they play more than once.
		/// </summary>
		private const int FlaskIconId = 8;
		private const int TrumpetIconId = 11;
		/// <summary>
		/// Receives the icon id of the block when its video starts.
		/// </summary>
		public event Action<int> AdditionalVideoStarted;
		public event Action AdditionalVideoFinished;
		private IContentManager slotContentManager;

		public Slot29(SlotsGame game, Evtero.Content.IContentManager commonContentManager) : base(game, commonContentManager)
		{
			slotContentManager = commonContentManager;
		}

		public FoxtrotStackVideoObject StackVideo { private set; get; }

		/// <summary>
		/// Only the first icon seen at a position is recorded; later calls for the same position
		/// keep the earlier value.
		/// </summary>
		protected override void FillVideos(ref List<IDrawableIcon> videos, int icon, int pos, WinLineResult resultWinLine, List<List<int>> viewReels)
		{
			if (!m_iconMap.ContainsKey(pos))
			{
				m_iconMap.Add(pos, icon);
			}

			base.FillVideos(ref videos, icon, pos, resultWinLine, viewReels);
		}

		protected override int GetScatterAmount(int wildAmount, int scatterAmount)
		{
			// The scatter amount passed in is ignored; the result is always one more than the wild
			// amount.
			return wildAmount + 1;
		}

		protected override Dictionary<int, AnticipationItem> InitAnticipator(SceneObject scene, IContentManager cm)
		{
			var result = new Dictionary<int, AnticipationItem>();
			foreach (var index in AnticipationIndexes)
			{
				// Every anticipation index gets a stack-aware item.
				result.Add(index, new StackAnticipationItem(Configuration, m_game, cm, scene, index, 5, null));
			}
			return result;
		}

		protected override bool GetAnticipationFlagValue(int reelIndex, AnticipationItem anticipationItem)
		{
			var stackItem = anticipationItem as StackAnticipationItem;

			if (stackItem == null)
			{
				return base.GetAnticipationFlagValue(reelIndex, anticipationItem);
			}

			// Stack items answer for themselves; any other item falls back to the base rule.
			return stackItem.GetAnticipationFlagValue(reelIndex, stackItem);
		}

		public SuperStackDescription GetSuperStack(SpinResult result)
		{
			// Positions not seen by FillVideos are filled with -1 so the detector gets a full
			// ReelsCount x IconsCount map.
			for (int i = 0; i < IconsCount * ReelsCount; i++)
			{
				if (!m_iconMap.ContainsKey(i))
				{
					m_iconMap.Add(i, -1);
				}
			}

			var detector = new SuperStackDetector(new Size(MinStackSize, MinStackSize), new Size(ReelsCount, IconsCount), new List<int> { 2 });

			detector.IconOrdinalPositionMap = m_iconMap;

			// When no block is found, a default description is returned and callers check IsValid
			// instead of null.
			return detector.GetSuperStack(result) ?? new SuperStackDescription();
		}

		protected override AbstractIntervalAction GetAdditionalVideoAction(SpinResult result)
		{
			var superStack = GetSuperStack(result);

			if (!superStack.IsValid)
			{
				return new EmptyAction();
			}

			// The placeholder id joins the block's first reel and its width. A block starting at
			// reel 1 and spanning 3 reels looks for "video13.placeholder".
			var container = Scene.FindById<SceneObject>(string.Format("video{0}{1}.placeholder", superStack.Position.X, superStack.Size.Width));

			if (container == null)
			{
				return new EmptyAction();
			}

			var videoObject = new FoxtrotStackVideoObject(m_game, slotContentManager);

			//add Big video
			var firstStackIconFilePath = GetVideoFilePath(superStack.IconId, superStack.Size.Width);
			videoObject.CreateExpandedVideo(firstStackIconFilePath, GetVideoSizeSize(superStack, container));

			//add other icons
			if (!videoObject.HasVideo) return new EmptyAction();
			container.AddChild(videoObject.MainVideo);
			// The object stays hidden until it is made visible elsewhere.
			videoObject.Visible = false;

			superStack.AdditionalIcons.ForEach(icon => videoObject.AddAdditionalVideo(CreateIconVideo(icon.IconId, icon.OrdinalNumber)));

			Scene.AddChild(videoObject);

			// Stored so ClearLines, Dispose and Pause can reach the block video.
			StackVideo = videoObject;


			//add Video Events
			var videoAction = GetVideoAction(videoObject, superStack);

			// Runs once at the first Beginning. For big icons it hides the covered background
			// until the video ends, drops back to idle outside free spins, then reports the icon
			// id.
			Utils.SubscribeFireOnceEvent(
				e => videoAction.Beginning += e,
				e => videoAction.Beginning -= e,
				() =>
				{
					//showBigVideo
					if (ShouldHideBgWhilePlayingBigVideo(superStack.IconId))
					{
						SetBgIconsVisibility(superStack, false);
						SetDevidersVisibility(superStack, false);
						videoAction.Done += () => { SetBgIconsVisibility(superStack, true); SetDevidersVisibility(superStack, true); };
					}

					//reset State if it is not freeSpins
					if (!IsFreeSpins(result))
						ToIdle();

					if (AdditionalVideoStarted != null)
						AdditionalVideoStarted(superStack.IconId);
				});

			Utils.SubscribeFireOnceEvent(
				action => videoAction.Done += action,
				action => videoAction.Done -= action,
				() =>
				{
					if (AdditionalVideoFinished != null)
						AdditionalVideoFinished();
				});

			return videoAction;
		}

		private void SetDevidersVisibility(SuperStackDescription superStackDescription, bool visible)
		{
			// Only the dividers between the block's reels are touched. A block at reel 1 with
			// width 3 affects devider2 and devider3; missing dividers are skipped.
			for (var i = 1; i < superStackDescription.Size.Width; i++)
			{
				var devider = Scene.FindById<SceneObject>(string.Format("devider{0}.sprite", i + superStackDescription.Position.X));
				if (devider != null)
					devider.Visible = visible;
			}
		}

		private bool ShouldHideBgWhilePlayingBigVideo(int iconId)
		{
			return iconId >= FlaskIconId;
		}

		private AbstractIntervalAction GetVideoAction(FoxtrotStackVideoObject videoObject, SuperStackDescription superStackDescription)
		{
			var action = new VideoAction(videoObject.MainVideo.VideoPlayer);

			// Ids below 8 play once, ids 8 and 11 play three times, and every other big id plays
			// twice.
			if (superStackDescription.IconId < FlaskIconId)
			{
				return action;
			}

			if (superStackDescription.IconId == FlaskIconId || superStackDescription.IconId == TrumpetIconId)
			{
				//play 3 times
				return new RepeatAction(action, 3);
			}

			//play 2 times
			return new RepeatAction(action, 2);
		}

		private static Size GetVideoSizeSize(SuperStackDescription superStackDescription, SceneObject container)
		{
			if (superStackDescription.IconId >= FlaskIconId)
			{
				// Big icons get a square video as tall as the placeholder: a 600x200 placeholder
				// gives 200x200.
				return new Size(container.Model.Size.Height, container.Model.Size.Height);
			}

			return container.Model.Size;
		}

		private static string GetVideoFilePath(int superStackIconId, int reelCount)
		{
			if (superStackIconId >= FlaskIconId)
			{
				// Big icons use the id plus one alone: id 9 gives slot/video_big_10.bik. Smaller
				// icons put the reel count first: width 3 and id 2 give slot/video_big_33.bik.
				return string.Format("slot/video_big_{0}.bik", superStackIconId + 1);
			}

			return string.Format("slot/video_big_{0}{1}.bik", reelCount, superStackIconId + 1);
		}

		private void SetBgIconsVisibility(SuperStackDescription superStackDescription, bool visible)
		{
			// Each cell of the block is switched in its own reel by row.
			superStackDescription.StackIcons.ForEach(p => m_reelsSceneObjects[p.ReelId].SetIconVisible(p.RowId, visible));



			superStackDescription.StackIcons.ForEach(p => m_reelsSceneObjects[p.ReelId].SetIconVisible(p.RowId, visible));
		}

		public override void ClearLines()
		{
			// The block video is removed before the base clears the lines.
			RemoveAdditionalVideo();
			base.ClearLines();
		}

		private void RemoveAdditionalVideo()
		{
			if (StackVideo == null) return;

			// The object is detached rather than disposed, and only its main video is disposed.
			Scene.RemoveChild(StackVideo, Evtero.ComponentRemoveMode.Detach);

			if (StackVideo.MainVideo != null)
				StackVideo.MainVideo.Dispose();

			StackVideo = null;
		}

		public override void Dispose()
		{
			RemoveAdditionalVideo();

			// The plugin that made this slot owns the content manager and disposes it.
			slotContentManager = null;

			base.Dispose();
		}

		public void Pause(bool pause)
		{
			// Only the main block video is paused; any additional icon videos are not touched
			// here.
			if (StackVideo != null && StackVideo.MainVideo.VideoPlayer != null)
			{
				StackVideo.MainVideo.VideoPlayer.Pause = pause;
			}
		}
	}
}

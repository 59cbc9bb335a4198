/*
 * Plays a full-size character video during respins. Show loads a collapse scene and a video scene
 * for the chosen character into a placeholder and starts the background sound. Hide returns an
 * action that plays the collapse sound, hides the video and shows the collapse scene in parallel.
 * It then stops the sound and detaches both scenes. Hide reads the scenes that Show stored, so it
 * has to come after Show; before that, _videoScene is null.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common.Minigame;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodRespinsBigVideo
	{
		private readonly IContentManager _contentManager;

		private readonly SceneObject _holder;

		private readonly BaseSoundSceneObject _bgSound;

		private readonly BaseSoundSceneObject _collapseSound;

		private SceneObject _videoScene;

		private SceneObject _splitScene;

		public RobinHoodRespinsBigVideo(SceneObject scene, IContentManager contentManager)
		{
			_contentManager = contentManager;
			_holder = scene.FindById<SceneObject>((FastString)"big_video_placeholder");
			_bgSound = scene.FindById<SceneObject>((FastString)"respin_bg_sound").FindByType<BaseSoundSceneObject>()[0];
			_collapseSound = scene.FindById<SceneObject>((FastString)"big_video_collapse").FindByType<BaseSoundSceneObject>()[0];
		}

		public void Show(int character)
		{
			_splitScene = SceneHelper.LoadScene(_contentManager, _holder.Game, "slot/big_video_disappear/scene.object", "root");
			// The character number goes into the path, so character 3 loads
			// slot/big_video_3/scene.object.
			_videoScene = SceneHelper.LoadScene(_contentManager, _holder.Game, string.Format("slot/big_video_{0}/scene.object", character), "root");
			_holder.AddChild(_splitScene);
			_holder.AddChild(_videoScene);
			_videoScene.PostStateMachineEvent("show");
			_bgSound.Play();
		}

		public AbstractIntervalAction Hide()
		{
			return new SequenceAction(new AbstractIntervalAction[2]
			{
				new ParallelAction(new AbstractIntervalAction[3]
				{
					ActionPlans.Sounds.Play(_collapseSound),
					_videoScene.PostStateMachineEventAndWait((FastString)"hide"),
					_splitScene.PostStateMachineEventAndWait((FastString)"show")
				}),
				new FuncAction(delegate
				{
					// This runs only after all three parallel steps have finished, so the scenes
					// are removed once their animations end, and nulling the fields drops the
					// references to the detached scenes.
					_bgSound.Stop();
					_holder.RemoveChild(_videoScene);
					_holder.RemoveChild(_splitScene);
					_videoScene = null;
					_splitScene = null;
				})
			});
		}
	}
}

/*
 * Shows respin anticipation effects reel by reel. The constructor pairs each reel's video and
 * background scene objects by id. Start shows one reel's pair, and StopAll returns every pair to
 * its default state. When the anticipated reel is the last one, the respin stop sound plays at
 * once. For any earlier reel, a flag is set instead, and StopAll restarts the sound and then
 * clears the flag.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodRespinsAnticipationActivator
	{
		private class Anticipator
		{
			public SceneObject Video;

			public SceneObject Background;
		}

		private readonly Anticipator[] _anticipators;

		private readonly BaseSoundSceneObject _sound;

		private bool _soundOnStop;

		public RobinHoodRespinsAnticipationActivator(SceneObject scene, IReelsConfig reelConfig)
		{
			_anticipators = new Anticipator[reelConfig.ReelCount];
			for (int i = 0; i < reelConfig.ReelCount; i++)
			{
				SceneObject video = scene.FindById<SceneObject>((FastString)string.Format("reel_{0}_anticipation_respin_video", i));
				SceneObject background = scene.FindById<SceneObject>((FastString)string.Format("reel_{0}_anticipation_respin", i));
				// A reel missing either object keeps a null slot, and both Start and StopAll skip
				// that slot.
				if (video != null && background != null)
				{
					_anticipators[i] = new Anticipator
					{
						Video = video,
						Background = background
					};
				}
			}
			_sound = scene.FindById<SceneObject>((FastString)"respins_stop").FindByType<BaseSoundSceneObject>()[0];
		}

		public void Start(int reel)
		{
			if (reel >= 0 && reel < _anticipators.Length && _anticipators[reel] != null)
			{
				_anticipators[reel].Video.PostStateMachineEvent("show");
				_anticipators[reel].Background.PostStateMachineEvent("show");
				// With five reels, only Start(4) plays the sound here; Start(0) to Start(3) leave
				// it to StopAll.
				if (reel == _anticipators.Length - 1)
				{
					_sound.Play();
				}
				else
				{
					_soundOnStop = true;
				}
			}
		}

		public void StopAll()
		{
			for (int i = 0; i < _anticipators.Length; i++)
			{
				if (_anticipators[i] != null)
				{
					_anticipators[i].Video.PostStateMachineEvent("default");
					_anticipators[i].Background.PostStateMachineEvent("default");
				}
			}
			if (_soundOnStop)
			{
				_sound.Stop();
				_sound.Play();
			}
			_soundOnStop = false;
		}
	}
}

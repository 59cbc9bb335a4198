/*
 * Plays a sound named in markup, reusing executors through a shared pool keyed by shared area and
 * sound name. Each call yields exactly one executor. It returns a pooled executor when one is
 * available; otherwise it builds a new streaming Ogg Vorbis player and pushes it into the pool.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using Evtero;
using Evtero.Audio;
using Evtero.Audio.Ogg;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Scene;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	class SoundExecuteContainer : BaseExecuteContainer
	{
		private const string SoundNameAttribute = "soundName";
		private const string SharedAreaAttribute = "sharedArea";
		public string SoundName;
		public string SharedArea;

		public SoundExecuteContainer()
			: base(ExecuteType.Sound)
		{
		}

		protected override IEnumerable<IOnceExecute> GetExecutorCore(SceneObject scene, MessageContext context)
		{
			yield return CreateSoundExecutor(scene.ContentManager, scene.Game.Platform, context, SoundName, Loop, IsInitial);
		}

		public override void Load(XmlNode element)
		{
			base.Load(element);
			SoundName = element.GetAttributeAsString(SoundNameAttribute);
			SharedArea = element.GetAttributeAsString(SharedAreaAttribute);
		}

		private IOnceExecute CreateSoundExecutor(IContentManager manager, IPlatform platform, MessageContext context, string soundName, bool loop, bool isInitial)
		{
			// Only the first evaluated name is used, and First throws if the evaluation yields
			// nothing.
			soundName = context.EvalAsEnumerable<string>(soundName).First();
			var action = SharedExecutes.Instance.Pop(SharedArea, soundName);
			if (action != null)
			{
				// A pooled executor is returned as is, keeping the loop and initial flags it was
				// created with.
				return action;
			}

			using (Stream s = manager.OpenStream(soundName))
			{
				var newAction = new StreamSoundExecute(new StreamingPlayer(platform, new OggVorbisDecoder(s)), loop, isInitial);
				newAction.SharedArea = SharedArea;
				SharedExecutes.Instance.Push(SharedArea, soundName, newAction);
				return newAction;
			}
		}
	}
}

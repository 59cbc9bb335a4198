/*
 * Shows the musketeer for the current free-spin mode. When scatters finish or free spins are
 * recovered, the event's FreeSpinModeId is cast to MusketeerType, that character's scene object is
 * loaded under the musketeer holder and sent its show event, and for Aramis a curtain object is
 * also loaded under the curtain holder. Load must run before OnGameSceneLoaded and the handlers,
 * since it creates the scene generator and keeps the game scene. CurrentMusketeer records the mode
 * shown and is reset to None by Unload or by OnMusketeerRemoved, which Slot65CurtainComponent
 * calls after clearing both holders.
 */
using Evtero;
using Evtero.Scene;
using Evtero.Actions;
using BrivaRix.Common.Utils;
using ReelsEngine.BaseGame;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using Slots.Common;
using Slots.Common.Plugin.Model;
using ReelsEngine.EventArgs;
using FreeSpins = ReelsEngine.EventArgs.FreeSpins;

namespace Plugin.Common.Slot.Slot.Slot65
{
	class MusketeerComponent : SlotComponent,
		IListener<SlotEvents.ScatterIsFinished>,
		IListener<FreeSpins.Recovery>,
		IListener<FreeSpins.End>
	{
		private SceneGenerator _sceneGenerator;

		private SceneObject _gameScene;
		// The musketeer
		private SceneObject _musketeerHolder;
		// The curtain
		private SceneObject _curtainHolder;

		/// <summary>
		/// None when no musketeer has been added since load or since the last removal of the
		/// current one.
		/// </summary>
		public MusketeerType CurrentMusketeer { get; private set; }

		public MusketeerComponent()
		{
			CurrentMusketeer = MusketeerType.None;
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);

			MachineEnvironment.EventAggregator.AddListener(this);

			_sceneGenerator = new SceneGenerator(context.SceneBuilder, context.ContentManager);
			_gameScene = context.GameScene;
		}

		static void FixHolderPosition(SceneObject so)
		{
		}

		public override void OnGameSceneLoaded(SceneObject scene)
		{
			_musketeerHolder = scene.FindById<SceneObject>(Slot65.MusketeerHelper.MUSKETEER_HOLDER_NAME);
			_curtainHolder = scene.FindById<SceneObject>(Slot65.MusketeerHelper.CURTAIN_HOLDER_NAME);

			FixHolderPosition(_musketeerHolder);
			FixHolderPosition(_curtainHolder);
		}

		public override void Unload(LoadContext context)
		{
			base.Unload(context);

			MachineEnvironment.EventAggregator.RemoveListener(this);

			_sceneGenerator = null;

			_gameScene = null;
			_musketeerHolder = null;
			_curtainHolder = null;
			CurrentMusketeer = MusketeerType.None;
		}

		private string GetMusketeerPath(MusketeerType id)
		{
			var pathString = string.Empty;
			switch (id)
			{
				case MusketeerType.Athos:
					pathString = "athos";
					break;
				case MusketeerType.Porthos:
					pathString = "porthos";
					break;
				case MusketeerType.Aramis:
					pathString = "aramis";
					break;
			}

			// For example, Porthos gives "slot/porthos.object".
			return string.Format("slot/{0}.object", pathString);
		}

		private void AddMusketeer(MusketeerType id)
		{
			// Set before loading, so it changes even when the object or the holder is missing.
			CurrentMusketeer = id;

			var musketeer = _sceneGenerator.GetSceneObject(GetMusketeerPath(id), "root");
			if (musketeer != null && _musketeerHolder != null)
			{
				_musketeerHolder.AddChild(musketeer);

				var container = musketeer.FindById<SceneObject>(Slot65.MusketeerHelper.CONTAINER_NAME);
				if (container != null)
				{
					container.PostStateMachineEventAsync(Slot65.MusketeerHelper.SHOW_STATE_NAME);
				}
			}

			// Only Aramis gets the curtain; Slot65CurtainComponent lowers and raises its reels
			// later.
			if (id == MusketeerType.Aramis)
			{
				var curtain = _sceneGenerator.GetSceneObject("slot/feature.object", "root");
				if (curtain != null && _curtainHolder != null)
				{
					_curtainHolder.AddChild(curtain);

					var container = curtain.FindById<SceneObject>(Slot65.MusketeerHelper.CONTAINER_NAME);
					if (container != null)
					{
						container.PostStateMachineEventAsync(Slot65.MusketeerHelper.SHOW_STATE_NAME);
					}
				}
			}
		}

		private void PlayMusketeerSound()
		{
			if (_gameScene == null)
			{
				return;
			}

			var musketeerSound = _gameScene.FindById<SceneObject>(Slot65.MusketeerHelper.SPEAK_SOUND_NAME);
			if (musketeerSound == null)
			{
				return;
			}

			// Default is posted before speak, so the sound's state machine passes through default
			// on its way to speak.
			musketeerSound.PostStateMachineEventAsync(Slot65.MusketeerHelper.DEFAULT_STATE_NAME);
			musketeerSound.PostStateMachineEventAsync(Slot65.MusketeerHelper.SPEAK_STATE_NAME);
		}

		public void Handle(SlotEvents.ScatterIsFinished e)
		{
			AddMusketeer((MusketeerType)e.FreeSpinModeId);
			PlayMusketeerSound();
		}

		public void Handle(FreeSpins.Recovery e)
		{
			// Recovery rebuilds the musketeer without the speech sound that plays after scatters.
			AddMusketeer((MusketeerType)e.FreeSpinModeId);
		}

		public void Handle(FreeSpins.End e)
		{
		}

		public void OnMusketeerRemoved(MusketeerType type)
		{
			// Removals of a musketeer that is not the current one are ignored.
			if (type == CurrentMusketeer)
			{
				CurrentMusketeer = MusketeerType.None;
			}
		}
	}
}

/*
 * Wraps one StackedAnimationComponent of type T and forwards load, initialise, unload and dispose
 * to it. On Run it trims the spin's super stacks to at most one before starting animations. When
 * animations start, the awaiter holds a reference until the first OnAnimationEnded. That event
 * then plays a random voice state if the scene has a random_voice object.
 */
using System;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Components.Stack;
using ReelsEngine;
using Slots.Common.Plugin.Model;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot82
{
	internal class Slot82SingleStackedAnimComponent<T> : SlotComponent, IRunnerComponent
		where T : StackedAnimationComponent, new()
	{
		private const int WILD_ICON_ID = 2;
		private const int SPLIT_WILD_ICON_ID = 17;

		private LoadContext _loadContext;
		private StackedAnimationComponent _stackedAnimComponent = new T();
		private Random _random = new Random();

		private SceneObject _randomVoice;

		public override void Load(LoadContext context)
		{
			_loadContext = context;
			_stackedAnimComponent.Load(context);
		}

		public override void OnGameSceneLoaded(SceneObject scene)
		{
			_randomVoice = scene.FindById<SceneObject>(new FastString("random_voice"));
		}

		public override void Initialize()
		{
			_stackedAnimComponent.Initialize();
		}

		public override void Unload(LoadContext context)
		{
			_stackedAnimComponent.Unload(context);
		}

		public void Run(Awaiter<bool> awaiter)
		{
			if (_loadContext == null || _loadContext.ResponseWrapper == null || _loadContext.ResponseWrapper.SpinResult == null || _loadContext.ResponseWrapper.SpinResult.superStacks == null)
			{
				return;
			}

			var supstack = _loadContext.ResponseWrapper.SpinResult.superStacks;
			// Drops leading stacks until the first SuperStackWithMultiplier, which is kept. If its
			// lead icon is 17, it becomes 2. For example, [plain, multiplier(17), plain] becomes
			// [multiplier(2), plain].
			while (supstack.Count > 0)
			{
				if (supstack[0] is SuperStackWithMultiplier)
				{
					if (supstack[0].leadIconId != SPLIT_WILD_ICON_ID)
					{
						break;
					}
					supstack[0].leadIconId = WILD_ICON_ID;
					break;
				}
				supstack.RemoveAt(0);
			}

			// Keeps only the first stack, so the example ends as [multiplier(2)]. A result with no
			// multiplier stack is emptied and set to null. These changes are made on the shared
			// spin result itself.
			if (supstack.Count > 1)
			{
				supstack.RemoveRange(1, supstack.Count - 1);
			}
			else if (supstack.Count == 0)
			{
				_loadContext.ResponseWrapper.SpinResult.superStacks = null;
			}

			if (!_stackedAnimComponent.StartAnimations(_loadContext.ResponseWrapper.SpinResult))
			{
				return;
			}
			awaiter.AddRef();
			// The awaiter is released on the first end event only. The voice is then reset to
			// default and given vo_0 to vo_7 at random.
			Utils.SubscribeFireOnceEvent(a => _stackedAnimComponent.OnAnimationEnded += a, a => _stackedAnimComponent.OnAnimationEnded -= a, () => {
				awaiter.Release();
				if (_randomVoice == null)
				{
					return;
				}
				_randomVoice.PostStateMachineEventAsync("default");
				_randomVoice.PostStateMachineEventAsync("vo_" + _random.Next(0, 8));
			});
		}

		public override void Dispose()
		{
			_stackedAnimComponent.Dispose();
			base.Dispose();
		}

	}
}

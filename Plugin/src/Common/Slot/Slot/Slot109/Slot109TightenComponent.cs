/*
 * After each spin, finds middle reels partly or fully covered by Zeus symbols. It nudges the
 * partial ones by restarting them at a fixed speed, then rewrites their tapes and braking so they
 * stop shifted by the missing rows. Run fills _zeusMovingsData from the spin result, and the
 * ReelAccelerated, ReelStoped and SlotsStoped handlers update those entries in place as reels
 * correct, stop and the slot ends. During free spins, stationary Zeus reels become sticky wild
 * entities; when three reels are covered, a large Zeus scene object plays. The awaiter given to
 * Run is held with AddRef and released on whichever path ends the sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using SpinState = Plugin.Common.Slot.Common.Infra.SlotState;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Evtero.States;
using static Evtero.Tweeners;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using XLog;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot109
{
	internal class Slot109TightenComponent : EnvironmentComponent, IRunnerComponent
	{
		/// <summary>
		/// Per-reel tracking record. The list of these is shared by Run, the event handlers and the
		/// free-spin cleanup.
		/// </summary>
		private class MovingData
		{
			public int Reel;
			/// <summary>
			/// Rows the reel must shift, with the sign giving travel direction. 0 means the reel is
			/// full or has already stopped after nudging.
			/// </summary>
			public int Direction;
			/// <summary>
			/// Entity that plays the nudging effect while the reel moves. It is unset for full
			/// reels.
			/// </summary>
			public Entity Entity;
			/// <summary>
			/// Set once the reel's win tapes and braking are rewritten, or from the start for full
			/// reels.
			/// </summary>
			public bool Corrected;
			/// <summary>
			/// Set once a sticky wild exists for the reel, or when a big Zeus covers it, so no
			/// second sticky is made.
			/// </summary>
			public bool IsSticky;
			public bool IsAnimStoped;

			/// <summary>
			/// In regular free spins every reel with a nonzero Direction moves; otherwise only reel
			/// 2 does. For example, a partial reel 1 outside free spins is not nudged.
			/// </summary>
			public bool IsMovingItem(bool isRegularFreespins)
			{
				return (isRegularFreespins && Direction != 0) || Reel == 2 && Direction != 0;
			}
		}

		private const float INTEGRATION_PRECISION = 0.0001f;
		private const float FADING_VALUE = 0.3f;
		/// <summary>
		/// Passed to ReelEngine.Start as the acceleration time when a reel is nudged.
		/// </summary>
		private const int ACCELERATION_TIME = 30;
		private const int FREE_SPINS_ZEUS_ID = 2;
		private const int ORDINARY_SPINS_ZEUS_ID = 14;
		private const int STICKY_ZEUS_ICON_ID = 15;
		/// <summary>
		/// Number of covered reels that triggers the big Zeus animation instead of per-reel
		/// stickies.
		/// </summary>
		private const int ZEUS_ANIMATED_REELS_COUNT = 3;
		private const string NUDGING_EFFECT_ID = "nudging";
		private const string ZEUS_ANIM_ID = "play";
		private const string ZEUS_RESET_ID = "default";
		private const string ZEUS_CYCLE_ID = "cycle";
		private const string ZEUS_ORDINARY_PATH = "slot/big_expanding.object";
		private const string ZEUS_FREE_SPINS_PATH = "slot/big_expanding_blue.object";
		private const string ANIM_LIGHTING_STATE = "anim";
		private const string DEFAULT_LIGHTING_STATE = "default";
		private const string ZEUS_APPEAR_SOUND_ID = "light";
		private const string BIG_ZEUS_APPEAR_SOUND_ID = "light_reel";

		private BaseSoundSceneObject _zeusAppearSound;
		private BaseSoundSceneObject _bigZeusAppearSound;

		private SceneObject _zeus;

		private ResponseWrapper _responseWrapper;

		/// <summary>
		/// Nudge speed along Y. It is copied and negated for reels whose Direction is negative.
		/// </summary>
		private readonly Vector2D _velocity = new Vector2D(0, 360);
		/// <summary>
		/// Both ids count as Zeus when the view reels are scanned.
		/// </summary>
		private readonly List<int> _zeusIconIds = new List<int>() { FREE_SPINS_ZEUS_ID, ORDINARY_SPINS_ZEUS_ID };
		/// <summary>
		/// Replaced by Run on each spin. In free spins, the sticky entries of the previous spin are
		/// carried into the new list.
		/// </summary>
		private List<MovingData> _zeusMovingsData = new List<MovingData>();
		/// <summary>
		/// Lightning scene objects keyed from 1 upward and looked up through GetLighingAnimIndex.
		/// </summary>
		private Dictionary<int, SceneObject> _lightings = new Dictionary<int, SceneObject>();

		private Slot109SymbolEnumerator _iconEnumerator;

		private SceneObject _iconHolder;

		/// <summary>
		/// Awaiter from Run, held with AddRef until the sequence ends. It is released by Run, the
		/// slot-stop handler, the big Zeus exit handler or Unload.
		/// </summary>
		private Awaiter<bool> _animAwaiter;

		/// <summary>
		/// Prevents the big Zeus animation from starting twice; cleared when the animation is
		/// reset.
		/// </summary>
		private bool _bigZeusAnimating;

		private InternalReelsConfig _config;

		#region CachedIndexes
		private Index _enumerationIndex;
		private Index _velocityIndex;
		private Index _positionIndex;
		private Index _reelIndex;
		private Index _maxVelocityIndex;
		private IArrayHolder<Entity> _movables;
		private Filter _movedFilter;
		#endregion

		#region Integration

		private IntegrationHelper _integrationHelper;
		/// <summary>
		/// Per-reel integral of the unit braking curve, computed once in Initialize and used to
		/// turn a constant-speed time into a braking duration.
		/// </summary>
		private float[] _integratedDest;
		/// <summary>
		/// Per-reel braking duration cache for the current correction, where 0 means not yet
		/// computed. The array is replaced after CorrectReel runs.
		/// </summary>
		private float[] _integratedTime;

		#endregion

		private FadeSceneObject _fadeScene;

		#region PluginImplementation

		public Slot109TightenComponent()
		{
			_integrationHelper = new IntegrationHelper();
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			_responseWrapper = environment.ResponseWrapper;
		}
	
		/// <summary>
		/// Calls RestoreZeusIcons, which reads _responseWrapper, so ProcessEnvironment must have
		/// run first.
		/// </summary>
		public override void OnSlotStarted()
		{
			RestoreZeusIcons();
		}

		public override void Initialize()
		{
			base.Initialize();

			if (MachineEnvironment.ReelEngine != null)
			{
				_config = MachineEnvironment.ReelEngine.InternalConfig;

				_enumerationIndex = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.EnumerationIndex);
				_velocityIndex = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Velocity);
				_positionIndex = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);
				_reelIndex = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
				_maxVelocityIndex = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.MaxVelocity);
				_movedFilter = MachineEnvironment.ReelEngine.EntitiesEngine.GetFilterByIndex(_velocityIndex, _positionIndex, _reelIndex);
				_movables = MachineEnvironment.ReelEngine.EntitiesEngine.GetEntities(_movedFilter);
			}

			_integratedTime = new float[_config.ReelCount];
			_integratedDest = new float[_config.ReelCount];

			// Every reel gets the same value: the integral of a velocity curve easing from 1 to 0
			// with Back.EaseIn, at INTEGRATION_PRECISION.
			for (int i = 0; i < _config.ReelCount; i++)
			{
				var toIntegrate = new VelocityInterpolation()
					.WithParameters(1, Vector2D.One, Vector2D.Zero, Vector2D.LinearInterpolation)
					.WithTimeFunction(Back.EaseIn);
				_integratedDest[i] = _integrationHelper.Integrate(toIntegrate, INTEGRATION_PRECISION);
			}

			_iconHolder = MachineEnvironment.SlotScene.FindById<SceneObject>("icons_holder");

			_iconEnumerator = MachineEnvironment.IconEnumerator as Slot109SymbolEnumerator;

			InitZeusSounds();
			InitLightings();
			BuildStickyIconAnimation();
		}

		public override void Subscribe()
		{
			base.Subscribe();

			// Both the start of gift free spins and the end of free spins clear stickies and the
			// big Zeus.
			MachineEnvironment.SlotState.StartGiftFreeSpins += OnEndFreeSpin;
			MachineEnvironment.SlotState.StopFreeSpins += OnEndFreeSpin;
		}

		public override void Unsubscribe()
		{
			MachineEnvironment.SlotState.StartGiftFreeSpins -= OnEndFreeSpin;
			MachineEnvironment.SlotState.StopFreeSpins -= OnEndFreeSpin;

			base.Unsubscribe();
		}
	
		private void InitZeusSounds()
		{
			_zeusAppearSound = MachineEnvironment.SoundsScene.BFSearch<SceneObject>(ZEUS_APPEAR_SOUND_ID).GetSound();
			_bigZeusAppearSound = MachineEnvironment.SoundsScene.BFSearch<SceneObject>(BIG_ZEUS_APPEAR_SOUND_ID).GetSound();
		}

		/// <summary>
		/// Collects lightning_1, lightning_2 and so on until the first name not found, so keys are
		/// contiguous from 1.
		/// </summary>
		private void InitLightings()
		{
			int index = 1;
		
			while (true)
			{
				String name = String.Format("lightning_{0}", index);
				SceneObject obj = MachineEnvironment.GameScene.BFSearch<SceneObject> (name);

				if (obj == null)
				{
					break;
				}

				_lightings.Add(index, obj);
			
				index++;
			}
		}

		/// <summary>
		/// Replaces the sticky Zeus icon's actions with one looping action named repeated.
		/// StartStikyWilds and RestoreZeusAnimations start it by that name.
		/// </summary>
		private void BuildStickyIconAnimation()
		{
			SceneObject zeus = MachineEnvironment.ReelEngine.IconModel.Icon(STICKY_ZEUS_ICON_ID, true, 0);

			zeus.Actions.Clear();
			ParallelAction zeusCycleAction = zeus.CollectParallelAction(ZEUS_CYCLE_ID);
			zeus.Actions.Add ("repeated", new RepeatAction (zeusCycleAction));
		}

		public override void Unload(LoadContext context)
		{
			_responseWrapper = null;

			// Run took a reference on the awaiter. Releasing it here lets a pending wait finish if
			// the component unloads mid-sequence.
			if (_animAwaiter != null)
			{
				_animAwaiter.Release();
			}

			_animAwaiter = null;
		
			_integrationHelper = null;

			_movables = null;
		
			_zeusMovingsData.Clear();

			_zeusAppearSound = null;
			_bigZeusAppearSound = null;

			_zeus = null;

			_lightings.Clear();
		
			_iconEnumerator = null;

			_iconHolder = null;

			_config = null;

			_enumerationIndex = null;
			_velocityIndex = null;
			_positionIndex = null;
			_reelIndex = null;
			_maxVelocityIndex = null;

			base.Unload(context);
		}

		#endregion

		#region Zeus Behaviour

		/// <summary>
		/// Rebuilds tracking from the restored icon indexes when the slot starts. Each index maps
		/// to a reel by modulo; for example, index 7 with five reels gives reel 2. Repeated reels
		/// add only one entry.
		/// </summary>
		private void RestoreZeusIcons()
		{
			SpinResult lastSpin = (_responseWrapper.SpinResult != null) ?
				_responseWrapper.SpinResult : _responseWrapper.GameResponse.lastSpinResult;

			if (lastSpin.restoredIconsIndexes == null)
			{
				return;
			}

			List<int> offsetReels = new List<int>();
		
			for (int i = 0; i < lastSpin.restoredIconsIndexes.Count; i++)
			{
				int reel = lastSpin.restoredIconsIndexes[i] % MachineEnvironment.ReelEngine.ReelConfig.ReelCount;

				if (!offsetReels.Contains(reel))
				{
					offsetReels.Add (reel);
				
					_zeusMovingsData.Add(
						new MovingData()
						{
							Corrected = true,
							Direction = 0,
							IsAnimStoped = true,
							Reel = reel
						}
					);
				}
			}

			// With three distinct reels, the big Zeus plays at once, and every entry is marked
			// sticky so no per-reel sticky wilds are created. Otherwise each reel goes through the
			// sticky check.
			if (offsetReels.Count == ZEUS_ANIMATED_REELS_COUNT)
			{
				_zeus = BuildBigZeusAnimation();

				if (_zeus != null)
				{
					_zeus.PostStateMachineEventAsync(ZEUS_ANIM_ID);
				
					_bigZeusAnimating = true;
				}

				_zeusMovingsData.ForEach(node => node.IsSticky = true);
			}
			else
			{ 
				foreach (var zeusData in _zeusMovingsData)
				{
					StartStikyProcess(zeusData);
				}
			}
		}

		/// <summary>
		/// Clears sticky entities and the big Zeus. Then, for each full or stopped Zeus reel, puts
		/// four ordinary Zeus symbols on its tape and switches the row 0 entity's drawable to the
		/// ordinary Zeus super symbol.
		/// </summary>
		private void OnEndFreeSpin(SpinResponse obj)
		{
			MachineEnvironment.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();

			if (_zeus != null)
			{
				_zeus.PostStateMachineEventAsync(ZEUS_RESET_ID);
				_bigZeusAnimating = false;

				MachineEnvironment.GameScene.RemoveChild(_zeus, ComponentRemoveMode.Remove);
			
				_zeus = null;
			}

			foreach (var zeusData in _zeusMovingsData)
			{
				if (zeusData.Corrected && zeusData.Direction == 0)
				{
					_iconEnumerator.SetWinTapes(zeusData.Reel, Enumerable.Repeat(ORDINARY_SPINS_ZEUS_ID, 4));

					Entity entity = MachineEnvironment.ReelEngine.GetStopedEntity(zeusData.Reel, 0);

					entity.Set(
						MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex), 
						MachineEnvironment.SlotParams.SuperSymbols.Find(dr => dr.Index == ORDINARY_SPINS_ZEUS_ID).ComplexIndex);
				}
			}
		}

		/// <summary>
		/// With no Zeus reels, returns without touching the awaiter. Otherwise it takes a reference
		/// and releases it directly only when nothing moves and no big animation starts.
		/// </summary>
		public async void Run(Awaiter<bool> awaiter)
		{
			var lastSpin = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
		
			_zeusMovingsData = FindZeusMovingData(lastSpin.viewReels);
		
			if (_zeusMovingsData.Count == 0)
			{
				return;
			}

			// The big Zeus is built here only if the other reels already qualify.
			// BuildBigZeusAnimation returns the existing object if one is present.
			if (_zeusMovingsData.Count == ZEUS_ANIMATED_REELS_COUNT && CheckBigZeusCondition())
			{
				_zeus = BuildBigZeusAnimation();
			}

			// Reels that are already full go straight to the sticky check, before any nudging
			// starts.
			foreach (var zeusData in _zeusMovingsData)
			{
				if (zeusData.Direction == 0)
				{
					StartStikyProcess(zeusData);
				}
			}

			_animAwaiter = awaiter;
			_animAwaiter.AddRef();

			// Every reel is already full, so nothing moves. With three reels, the big animation's
			// exit handler releases the awaiter.
			if (_zeusMovingsData.All(item => item.Corrected))
			{
				if (_zeusMovingsData.Count == ZEUS_ANIMATED_REELS_COUNT && !_bigZeusAnimating)
				{
					_bigZeusAnimating = true;
				
					MachineEnvironment.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();

					await _zeus.PostStateMachineEventAsync(ZEUS_ANIM_ID);

					return;
				}
				_animAwaiter.Release();
			
				return;
			}

			// Partial reels exist but none may move, for example reels 1 or 3 outside free spins.
			if (CalculateMovingItems() == 0)
			{
				_animAwaiter.Release();
				return;
			}

			// The handlers are attached before the reels restart, so the events raised by the
			// restarted reels reach them.
			SubscribeCorrectAction();
			
			SubscribeReelStopAction();
			
			SubscribeSlotStopAction();

			AddFading();

			_zeusAppearSound.Stop();
			_zeusAppearSound.Play();

			foreach (var zeusData in _zeusMovingsData)
			{
				if (zeusData.IsMovingItem(MachineEnvironment.SlotState.IsRegularFreespins))
				{
					StartMovingProcess(zeusData);
				}
			}
		}

		private int CalculateMovingItems()
		{
			return _zeusMovingsData.Count(item =>
				item.IsMovingItem(MachineEnvironment.SlotState.IsRegularFreespins));
		}
	
		/// <summary>
		/// On the first acceleration event of each tracked reel, fills its tape with four Zeus
		/// symbols of the current mode and rewrites its braking through CorrectReel. The handler
		/// detaches itself when an event arrives for an untracked reel, or once all reels are
		/// corrected.
		/// </summary>
		private void SubscribeCorrectAction()
		{
			Action<int> correct = null;

			correct = reel =>
			{
				MovingData data = _zeusMovingsData.Find(d => d.Reel == reel);
			
				if (data == null || _zeusMovingsData.All(item => item.Corrected))
				{
					MachineEnvironment.ReelEngine.ReelAccelerated -= correct;
					return;
				}

				if (data.Corrected)
				{
					return;
				}

				data.Corrected = true;

				int iconIndex = MachineEnvironment.SlotState.IsRegularFreespins ? 
					FREE_SPINS_ZEUS_ID : 
					ORDINARY_SPINS_ZEUS_ID;

				_iconEnumerator.SetWinTapes(data.Reel, Enumerable.Repeat(iconIndex, 4));

				CorrectReel(data.Reel);
			};

			MachineEnvironment.ReelEngine.ReelAccelerated += correct;
		}

		/// <summary>
		/// On a tracked reel's first stop, ends its nudging effect and lightning and sets Direction
		/// to 0 so the reel counts as stationary. It then runs the sticky check, and detaches under
		/// the same conditions as the acceleration handler.
		/// </summary>
		private void SubscribeReelStopAction()
		{
			Action<int> reelStoped = null;
		
			reelStoped = (reel) =>
			{
				var data = _zeusMovingsData.Find(f => f.Reel == reel);
			
				if (data == null || _zeusMovingsData.All(d => d.IsAnimStoped))
				{
					MachineEnvironment.ReelEngine.ReelStoped -= reelStoped;
					return;
				}

				if (data.IsAnimStoped)
				{
					return;
				}

				data.IsAnimStoped = true;
			
				Entity entity = MachineEnvironment.ReelEngine.GetForceStopedEntity(data.Reel, 0);

				MachineEnvironment.ReelEngine.StopAnimation(entity, NUDGING_EFFECT_ID);
				StopLightingAnimation(data);
			
				data.Direction = 0;

				StartStikyProcess(data);
			};
		
			MachineEnvironment.ReelEngine.ReelStoped += reelStoped;
		}
	
		/// <summary>
		/// One-shot handler that detaches on its first call. It restarts the sticky loops and
		/// removes the fade. It then releases the awaiter, unless a big Zeus exists for three
		/// reels, in which case the animation's exit handler releases it.
		/// </summary>
		private void SubscribeSlotStopAction()
		{
			Action stop = null;

			stop = () =>
			{
				MachineEnvironment.ReelEngine.SlotsStoped -= stop;
			
				if (_zeusMovingsData.Count == 0)
				{
					return;
				}
			
				MachineEnvironment.ReelEngine.StopAllAnimations();

				RestoreZeusAnimations();

				RemoveFading();

				if (_zeusMovingsData.Count < ZEUS_ANIMATED_REELS_COUNT || _zeus == null)
				{
					_animAwaiter.Release();
					return;
				}

				if (!_bigZeusAnimating)
				{
					_bigZeusAnimating = true;
					
					MachineEnvironment.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();

					_zeus.PostStateMachineEventAsync(ZEUS_ANIM_ID);
				}
			};
		
			MachineEnvironment.ReelEngine.SlotsStoped += stop;
		}

		/// <summary>
		/// Always true in free spins. Otherwise every entry except the one on reel 2 must already
		/// be Corrected, which at scan time means a full reel. Reel 2 may be partial because it is
		/// the only reel nudged outside free spins.
		/// </summary>
		private bool CheckBigZeusCondition()
		{
			if (MachineEnvironment.SlotState.IsRegularFreespins)
			{
				return true;
			}

			bool correcting = true;
		
			foreach (var zeusData in _zeusMovingsData)
			{
				if (zeusData.Reel == FREE_SPINS_ZEUS_ID)
				{
					continue;
				}
			
				if (!zeusData.Corrected)
				{
					correcting = false;
					break;
				}
			}

			return correcting;
		}
	
		/// <summary>
		/// The nudging effect plays on the tracked entity while the reel restarts at the fixed
		/// speed, reversed for a negative Direction.
		/// </summary>
		private void StartMovingProcess(MovingData data)
		{
			Vector2D velocity = new Vector2D(_velocity.X, _velocity.Y);

			if (data.Direction < 0)
			{	
				velocity *= -1;
			}

			StartLightingAnimation(data);
			
			MachineEnvironment.ReelEngine.StartAnimation(data.Entity, NUDGING_EFFECT_ID);
			MachineEnvironment.ReelEngine.Start(data.Reel, velocity, ACCELERATION_TIME);
		}
	
		/// <summary>
		/// The fade is attached to the Zeus super-symbol icon of the current mode. RemoveFading
		/// looks that icon up again, so the mode must be the same when the slot stops.
		/// </summary>
		private void AddFading()
		{
			SceneObject iconScene = MachineEnvironment.ReelEngine.IconModel.Icon( GetIconId());

			_fadeScene = new FadeSceneObject(iconScene.Game, iconScene.ContentManager, FADING_VALUE);
			iconScene.AddChild(_fadeScene);
		}

		private void RemoveFading()
		{
			SceneObject iconScene = MachineEnvironment.ReelEngine.IconModel.Icon( GetIconId());

			iconScene.RemoveChild(_fadeScene, ComponentRemoveMode.Remove);

			_fadeScene = null;
		}

		private int GetIconId()
		{
			return !MachineEnvironment.SlotState.IsRegularFreespins ? 
				MachineEnvironment.SlotParams.SuperSymbols.Find(dr => dr.Index == ORDINARY_SPINS_ZEUS_ID).ComplexIndex :
				MachineEnvironment.SlotParams.SuperSymbols.Find(dr => dr.Index == FREE_SPINS_ZEUS_ID).ComplexIndex;
		}

		private void StartLightingAnimation(MovingData data)
		{
			int animIndex = GetLighingAnimIndex(data);

			_lightings[animIndex].PostStateMachineEventAsync(DEFAULT_LIGHTING_STATE);
			_lightings[animIndex].PostStateMachineEventAsync(ANIM_LIGHTING_STATE);
		}
	
		private void StopLightingAnimation(MovingData data)
		{
			_lightings[GetLighingAnimIndex(data)].PostStateMachineEventAsync(DEFAULT_LIGHTING_STATE);
		}

		/// <summary>
		/// The reel index selects the lightning, offset by 3 for a negative Direction. For example,
		/// reel 2 with Direction -1 uses lightning_5.
		/// </summary>
		private int GetLighingAnimIndex(MovingData data)
		{
			int animIndex = data.Reel;

			if (data.Direction < 0)
			{
				animIndex += 3;
			}

			return animIndex;
		}

		/// <summary>
		/// In the gamble state, the decision comes from the spin response; otherwise it comes from
		/// IsRegularFreespins. IsSticky is set only after StartStikyWilds, so that call still sees
		/// this reel as new.
		/// </summary>
		private void StartStikyProcess(MovingData data)
		{
			bool canCreateSticky;
			if (MachineEnvironment.SlotState.State == SpinState.Gamble)
			{
				canCreateSticky = IsFreeSpinsState() && !data.IsSticky;
			}
			else
			{
				canCreateSticky = MachineEnvironment.SlotState.IsRegularFreespins && !data.IsSticky;
			}
		
			if (!canCreateSticky)
			{
				return;
			}

			MachineEnvironment.ReelEngine.CreateStickyWildIconEntity(data.Reel, 0, STICKY_ZEUS_ICON_ID);

			StartStikyWilds();

			data.IsSticky = true;
		}
	
		private bool IsFreeSpinsState()
		{
			var lastSpin = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
			return (lastSpin.freeSpins > 0) && !lastSpin.nextSpinWillBeGift;
		}

		/// <summary>
		/// Returns the existing big Zeus if there is one. Otherwise it loads the blue or ordinary
		/// resource by mode, places it one scaled symbol width to the right of the icon holder and
		/// copies the slot scene's scale.
		/// </summary>
		private SceneObject BuildBigZeusAnimation()
		{
			if (_zeus != null)
			{
				return _zeus;
			}

			bool allFreeSpins;

			if (MachineEnvironment.SlotState.State == SpinState.Gamble)
			{
				allFreeSpins = IsFreeSpinsState();
			}
			else
			{
				allFreeSpins = MachineEnvironment.SlotState.IsRegularFreespins;
			}

			SceneResource zeusResource = MachineEnvironment.ContentManager.Load<SceneResource>(allFreeSpins ? ZEUS_FREE_SPINS_PATH : ZEUS_ORDINARY_PATH);
			SceneObject holder = MachineEnvironment.SceneBuilder.BuildSceneObject<SceneObject>("root", zeusResource);
			
			MachineEnvironment.GameScene.AddChild(holder);

			// Refreshes parent models so the WorldPosition read below reflects current transforms.
			_iconHolder.UpdateModelsForAllParents();

			holder.Model.Position = MachineEnvironment.GameScene.TransformWorldToLocal(
				_iconHolder.Model.WorldPosition + 
				new Vector2D(_config.SymbolSize.X * MachineEnvironment.SlotScene.Model.Scale.X, 0));
			
			holder.Model.Scale = new Vector2D(MachineEnvironment.SlotScene.Model.Scale.X, MachineEnvironment.SlotScene.Model.Scale.Y);

			AbstractState anim = holder.StateMachine.FindStateById(ZEUS_ANIM_ID);

			Action enterAction = null;
			// Plays the appear sound on the first entry into the play state only.
			enterAction = () =>
			{
				anim.Entering -= enterAction;
				_bigZeusAppearSound.Play();
			};

			anim.Entering += enterAction;

			Action exitAction = null;

			// On leaving the play state, releases the held awaiter. Outside free spins it also
			// resets and removes the object; in free spins the object stays until OnEndFreeSpin.
			exitAction = () =>
			{
				anim.Exited -= exitAction;
			
				if (_animAwaiter != null)
				{
					_animAwaiter.Release();
				}

				if (!MachineEnvironment.SlotState.IsRegularFreespins)
				{
					_bigZeusAnimating = false;

					_zeus.PostStateMachineEventAsync(ZEUS_RESET_ID);

					MachineEnvironment.GameScene.RemoveChild(holder, ComponentRemoveMode.Remove);

					_zeus = null;
				}
			};

			anim.Exited += exitAction;			

			return holder;
		}

		/// <summary>
		/// Rewrites braking for every moving entity on the reel so that it stops shifted by
		/// Direction rows.
		/// </summary>
		private void CorrectReel(int reel)
		{
			Entity[] entities = _movables.Array;

			for (int i = 0; i < entities.Length; i++)
			{
				if (entities [i].Get<int> (_reelIndex) != reel)
				{
					continue;
				}

				entities [i].RemoveComponent (ComponentNames.AccelerationInterpolate);
				entities [i].RemoveComponent (ComponentNames.BrakingCalculationInfo);

				Vector2D pst = entities [i].Get<Vector2D> (_positionIndex);
				Vector2D mvt = entities [i].Get<Vector2D> (_maxVelocityIndex);

				MovingData data = _zeusMovingsData.Find(item => item.Reel == reel);

				// The duration is computed once per reel, by the first entity found, and reused by
				// the reel's other entities.
				if (_integratedTime [reel] == 0)
				{
					float yShift = pst.Y;

					// Offset inside the current symbol, always in [0, SymbolSize.Y). For example,
					// with size 100, a position of 250 gives 50 and -30 gives 70.
					float cxt = yShift - 
						(float)
						Math.Floor ((double) (yShift / _config.SymbolSize.Y)) * 
						_config.SymbolSize.Y;

					float dr = 
						mvt.Y < 0 ? 
						(Math.Abs(data.Direction) - 1) :
						Math.Abs(data.Direction);
				
					// Example with size 100, speed 360 and offset 50: Direction 2 gives
					// (200-50)/360, and Direction -2 gives (100+50)/360. Both come to about 0.417.
					float time = (dr * _config.SymbolSize.Y - Math.Sign(mvt.Y) * cxt) / Math.Abs(mvt.Y);

					// The first estimate is the constant-speed time divided by the unit curve's
					// integral. The curve is then integrated again with 1/estimate as the step,
					// and the time divided by that result becomes the braking duration.
					_integratedTime[reel] = time / _integratedDest[reel];

					var deccelerateItp = new VelocityInterpolation()
						.WithParameters(1, Vector2D.One, Vector2D.Zero, Vector2D.LinearInterpolation)
						.WithTimeFunction(Back.EaseIn);
					float integratedValueDest = _integrationHelper.Integrate(deccelerateItp, 1.0f / _integratedTime[reel]);

					_integratedTime[reel] = time / integratedValueDest;
				}

				VelocityInterpolation brakingAcceleration = new VelocityInterpolation()
					.WithParameters (_integratedTime[reel], new Vector2D (0, mvt.Y), Vector2D.Zero, Vector2D.LinearInterpolation)
					.WithTimeFunction (Back.EaseIn);
			
				// Current row, floored. FinalPosition snaps the entity to the start of this row.
				int curRowIndex = (int)Math.Floor(pst.Y / _config.SymbolSize.Y);

				int shift = mvt.Y < 0 ? 
					(Math.Abs(data.Direction) - 1) : Math.Abs(data.Direction);

				// Enumeration index shift, signed by Direction and sized like the row count above.
				int moves = Math.Sign(data.Direction) * shift;
				uint enmIndex = entities [i].Get<uint> (_enumerationIndex);

				// Rows at negative positions get their braking components but no win-index
				// mapping.
				if (curRowIndex >= 0)
				{
					_iconEnumerator.SetMappedWinIndex(
						reel, 
						curRowIndex,
						(uint)(enmIndex + moves));
				}
			
				entities [i].AddComponent<int> (ComponentNames.PositionInReel, curRowIndex);
				entities [i].AddComponent<bool> (ComponentNames.CalculationReadyFlag, true);
				entities [i].AddComponent<VelocityInterpolation> (ComponentNames.BrakingInterpolate, brakingAcceleration);
				entities [i].AddComponent<Vector2D> (ComponentNames.FinalPosition, 
					new Vector2D (pst.X, curRowIndex * _config.SymbolSize.Y));
				entities [i].AddComponent<uint> (ComponentNames.FinalEnumerationIndex, 
					(uint)(enmIndex + moves));
			}

			// Clears the duration cache so the next correction recomputes it. This happens
			// whenever any movable entity exists, whether or not it was on this reel.
			if (entities.Length != 0)
			{
				_integratedTime = new float[_config.ReelCount];
			}
		}

		/// <summary>
		/// Starts the looping animation on sticky entities whose reel is not yet marked IsSticky,
		/// which includes the one StartStikyProcess just created.
		/// </summary>
		private void StartStikyWilds()
		{
			var entities = MachineEnvironment.ReelEngine.EntitiesEngine.GetStickyEntities();

			foreach (var entity in entities.Array)
			{
				int reel = entity.Get<int>(_reelIndex);

				MovingData data = _zeusMovingsData.Find(node => node.Reel == reel);

				if (data.IsSticky)
				{
					continue;
				}

				MachineEnvironment.ReelEngine.StartAnimation(entity, "repeated");
			}
		}

		/// <summary>
		/// Restarts the sticky loops after StopAllAnimations in the slot-stop handler.
		/// </summary>
		private void RestoreZeusAnimations()
		{
			var entities = MachineEnvironment.ReelEngine.EntitiesEngine.GetStickyEntities();

			foreach (var entity in entities.Array)
			{
				MachineEnvironment.ReelEngine.StartAnimation(entity, "repeated");
			}
		}

		/// <summary>
		/// Scans each reel from 1 up to ReelCount-2 across the rows. Here the loop index is used as
		/// the reel. A full count marks the reel as full. A partial count gives Direction =
		/// LineCount - count, negated when the last column is involved. stopIndex picks the entity
		/// to track. For example, LineCount 3 and count 1 give direction 2 and stopIndex 1.
		/// </summary>
		private List<MovingData> FindZeusMovingData(List<List<int>> viewReels)
		{
			List<MovingData> details = new List<MovingData>();

			// In free spins, stickies from earlier spins stay tracked, and the scan below does not
			// add their reels again.
			if (MachineEnvironment.SlotState.IsRegularFreespins)
			{
				details.AddRange(_zeusMovingsData.FindAll (item => item.IsSticky));
			}
		
			List<int> ids = _zeusIconIds;

			// With five reels, for example, this inspects reels 1 to 3, matching
			// ZEUS_ANIMATED_REELS_COUNT.
			for (int i = 1; i < MachineEnvironment.ReelEngine.ReelConfig.ReelCount - 1; i++)
			{
				bool lastWhnningReel = false;
				int count = 0;

				for (int j = 0; j < viewReels.Count; j++)
				{
					if (ids.Contains(viewReels[j][i]))
					{
						if (j == viewReels.Count - 1)
						{
							lastWhnningReel = true;
						}

						count++;
					}
				}

				// A full reel needs no nudge and is treated as already corrected and stopped.
				if (count == MachineEnvironment.ReelEngine.ReelConfig.LineCount)
				{
					if (!details.Exists (item => item.Reel == i))
					{
						details.Add(new MovingData() { Reel = i, Direction = 0, Corrected = true, IsAnimStoped = true });
					}
				}
				else if (count != 0)
				{
					int direction = MachineEnvironment.ReelEngine.ReelConfig.LineCount - count;

					if (lastWhnningReel)
					{
						direction *= -1;
					}

					// With LineCount 3 and count 2, a Zeus in the last row gives direction -1 and
					// stopIndex 1; without it, direction 1 and stopIndex 2.
					int stopIndex = direction < 0 ? Math.Abs(direction) : 3 - direction;
					Entity entity = MachineEnvironment.ReelEngine.GetForceStopedEntity(i, stopIndex);
					
					if (!details.Exists (item => item.Reel == i))
					{
						details.Add(new MovingData() { Reel = i, Direction = direction, Entity = entity });
					}
				}
			}

			return details;
		}
		#endregion
	}
}

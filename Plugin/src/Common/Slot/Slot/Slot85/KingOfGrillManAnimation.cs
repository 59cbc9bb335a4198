/*
 * Plays the grill-master feature animation over the reels. The component calls these methods in
 * order. Initialize binds scene objects, text fields and animation durations, and StartAnimation
 * brings in the master. GrillAnimation flings items onto the grill icon and keeps a running total,
 * BoomAnimation and the X2/X3 passes turn target icons into wilds, and FinishAnimation flies the
 * total to the footer. Every throw goes through FlingAnimation, which drives the master's state
 * machine and moves the shared fly item along a Bezier curve from the master to an icon. _totalWin
 * carries the total from the grill passes to the finish.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Minigame;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.Common.Slot.Slot.Slot85
{
	internal class KingOfGrillManAnimation
	{
		private static class FlayItemStates
		{
			public const string DEFAULT = "default";
			public const string SAUSAGE = "sausage";
			public const string STEAK = "steak";
			public const string ROCKET = "rocket";
		}

		private static class FlayTextStates
		{
			public const string DEFAULT = "default";
			public const string SHOW = "show";
			public const string WIN_ANIMATION = "partical";
		}

		private static class GrillMasterStates
		{
			public const string THROW_SAUSAGES = "throw_sausages";
			public const string EXPLOSION = "explosion";
			public const string DEFAULT = "default";
			public const string EXPLOSION_END = "explosion_end";
			public const string WORRIED = "worried";
			public const string START = "start";
			public const string THROW_FIREWORK = "throw_firework";
			public const string DISAPPEAR = "disappear";
			public const string THROW_STEAK = "throw_steak";
			public const string SURPRISED = "surprised";
			public const string IDLE = "idle";
			public const string TILT = "tilt";
			public const string THROW_FINISH = "throw_finish";
		}

		private static class GrillSounds
		{
			public const string ON = "on";
			public const string PLAY = "play";
			public const string OFF = "off";
			public const string DEFAULT = "default";
			public const string ITEM = "item";
			public const string ROCKET = "rocket";
		}

		private const string SceneName = "slot/grillMaster/scene.object";

		private const string GRILL_MASTER_ID = "grill_master";

		private const string FLY_ITEM_ID = "fly_item";

		private const string FLY_TEXT_ID = "fly_text";

		private const string WIN_TEXT_ID = "win_text";

		private const string TOTAL_WIN_TEXT_ID = "total_win_text";

		private const string GREEL_TEXT_ID = "bottom_text";

		private const string BG_SOUND_ID = "feature_bg_sound";

		private const string FLY_TEXT_SOUND_ID = "fly_text_sound";

		private const string GRILL_SOUNDS_ID = "grill_sound";

		/// <summary>
		/// Flight time in milliseconds of a thrown item from the master to its target icon.
		/// </summary>
		private const int FLY_DURATION = 250;

		/// <summary>
		/// Milliseconds the total-win text takes to fly to the footer.
		/// </summary>
		private const int FINAL_DELAY = 750;

		/// <summary>
		/// Milliseconds held after the final text arrives before FinishAnimation returns.
		/// </summary>
		private const int TEXT_TO_SHOW_DELAY = 1250;

		private const long K = 1000L;

		private const long M = 1000000L;

		private readonly KingOfGrillFooter _footer;

		private readonly SceneObject _gameScene;

		private readonly SceneObject _scene;

		private ReelEngine _reelEngine;

		private SceneObject _flyItem;

		private SceneObject _flyPoints;

		private SceneObject _grillMaster;

        private TextSceneObject _winTextAnim;

		private TextSceneObject _totalWinTextAnim;

		private TextSceneObject _totalWinTextStatic;

		private SceneObject _grillTextPlaceholder;

		private SceneObject _bgSound;

		private SceneObject _flyTextSound;

		private SceneObject _grillSounds;

		private SceneObject _iconsHolder;

		private Index _positionIndex;

		/// <summary>
		/// Set by each grill pass; FinishAnimation shows it on the flying total-win text.
		/// </summary>
		private long _totalWin;

		/// <summary>
		/// These durations are read once in Initialize from the icon model's animations and used as
		/// wait times, so each step finishes before the next starts.
		/// </summary>
		private int _wildShowTransformDuraion;

		private int _wildRegularTransformAnimationDuration;

		private int _fireItemDuration;

		/// <summary>
		/// Zero or negative values give an empty string, so a field with no win shows nothing.
		/// </summary>
		private static string WinToString(long value)
		{
			if (value <= 0L)
			{
				return string.Empty;
			}
			return ToStringWithDimension(value);
		}

		/// <summary>
		/// From one million upward the value is shown in thousands with a K suffix, so 2,500,000
		/// becomes 2500 then K. Smaller values are shown whole. Integer division drops the
		/// remainder, so 1,000,999 also shows as 1000K.
		/// </summary>
		private static string ToStringWithDimension(long value)
		{
			if (value >= 1000000)
			{
				return (value / 1000).ToCommaSeparatedString() + "K";
			}
			return value.ToCommaSeparatedString();
		}

		public KingOfGrillManAnimation(LoadContext context, KingOfGrillFooter footer)
		{
			_footer = footer;
			_gameScene = context.GameScene;
			_scene = SceneHelper.LoadScene(context.ContentManager, context.Game, SceneName, "root");
		}

		/// <summary>
		/// Must run before any animation method, since it binds every scene object, text field and
		/// duration they use. It needs the icon model to give icons 22, 23 and 24 a default action,
		/// and icon 24 the rocket action that KingOfGrillIconModel registers.
		/// </summary>
		public void Initialize(BaseReelsGame reelsGame)
		{
			_reelEngine = reelsGame.ReelEngine;
			_gameScene.AddChild(_scene);
			Utils.CenterSceneFullPosition(_scene);
			_flyPoints = _scene.BFSearch<SceneObject>("fly_text");
			_flyItem = _scene.BFSearch<SceneObject>("fly_item");
			_grillMaster = _scene.BFSearch<SceneObject>("grill_master");
			// The fly text is moved from the feature scene to the game scene with the highest draw
			// order, so it renders above everything while it moves to the footer.
			_flyPoints.SceneParent.RemoveChild(_flyPoints);
			_flyPoints.BlendState = _scene.RenderSupport.BlendStatesManager.AlphaBlend;
			_gameScene.AddChild(_flyPoints);
			_flyPoints.DrawOrder = int.MaxValue;
			_bgSound = _scene.BFSearch<SceneObject>("feature_bg_sound");
			_flyTextSound = _scene.BFSearch<SceneObject>("fly_text_sound");
			_grillSounds = _scene.BFSearch<SceneObject>("grill_sound");
			_iconsHolder = _gameScene.BFSearch<SceneObject>("icons_holder");
			// The win texts live inside the first component of icon 24's animated and static
			// versions, so values written later appear on the grill icon itself.
			SceneObject animatedGrill = reelsGame.ReelEngine.IconModel.Icon(24, true).Components.All[0] as SceneObject;
			SceneObject staticGrill = reelsGame.ReelEngine.IconModel.Icon(24, false).Components.All[0] as SceneObject;
			_winTextAnim = animatedGrill.FindById<TextSceneObject>("win_text");
			_totalWinTextAnim = animatedGrill.FindById<TextSceneObject>("total_win_text");
			_totalWinTextStatic = staticGrill.FindById<TextSceneObject>("total_win_text");
			_grillTextPlaceholder = staticGrill.FindById<SceneObject>("bottom_text");
			_positionIndex = reelsGame.GameEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);
            _wildShowTransformDuraion = (int)reelsGame.ReelEngine.IconModel.Icon(23, true).Actions[string.Empty].Duration;
            _fireItemDuration = (int)reelsGame.ReelEngine.IconModel.Icon(24, true).Actions["rocket"].Duration;
			_wildRegularTransformAnimationDuration = (int)reelsGame.ReelEngine.IconModel.Icon(22, true).Actions[string.Empty].Duration;
		}

		/// <summary>
		/// Starts the grill icon's default animation and grill sound. The master's start event is
		/// awaited only when its idle state is missing or inactive, so a master already on screen
		/// is not restarted. Nothing happens if no stopped entity is at the grill position.
		/// </summary>
		public async Task StartAnimation(KingOfGrillManDto dto, bool playBgSound)
		{
			Entity entity = _reelEngine.GetStopedEntity(dto.GrillPosition.Reel, dto.GrillPosition.Line);
			if (entity != null)
			{
				_reelEngine.StartAnimation(entity, string.Empty);
				_grillSounds.PostStateMachineEvent("item");
				State state = _grillMaster.StateMachine.FindStateById<State>("idle");
				if (state == null || !_grillMaster.StateMachine.ActiveStates.Contains(state))
				{
					if (playBgSound)
					{
						_bgSound.PostStateMachineEvent("on");
					}
					await _grillMaster.PostStateMachineEventAsync("start");
				}
			}
		}

		/// <summary>
		/// Clears all three win texts, then plays one throw per entry in dto.Values: the first uses
		/// the sausage states and later ones the steak states. With Values 100 and 250 the passes
		/// get (0,100) then (100,250), leaving _totalWin at 350.
		/// </summary>
		public async Task GrillAnimation(KingOfGrillManDto dto)
		{
			Entity[] grills = new Entity[1] { _reelEngine.GetStopedEntity(dto.GrillPosition.Reel, dto.GrillPosition.Line) };
			_totalWinTextStatic.Text = (_totalWinTextAnim.Text = (_winTextAnim.Text = string.Empty));
			int sum = 0;
			for (int i = 0; i < dto.Values.Count; i++)
			{
				string masterState = ((i > 0) ? "throw_steak" : "throw_sausages");
				string itemState = ((i > 0) ? "steak" : "sausage");
				await GrillAnimation(grills[0], masterState, itemState, sum, dto.Values[i]);
				sum += dto.Values[i];
			}
		}

		/// <summary>
		/// Throws a rocket at the grill and waits for its rocket animation. Each boom position then
		/// becomes icon 23 and then icon 22, with a wait for each icon's default animation. The
		/// grill is left looping its static animation.
		/// </summary>
		public async Task BoomAnimation(KingOfGrillManDto dto)
		{
			Entity entity = _reelEngine.GetStopedEntity(dto.GrillPosition.Reel, dto.GrillPosition.Line);
			List<Entity> icons = (from x in dto.BoomPositions
				select _reelEngine.GetStopedEntity(x.Reel, x.Line)).ToList();
			await FlingAnimationOnGrill(entity, "throw_firework", "rocket", "explosion");
			_grillSounds.PostStateMachineEvent("rocket");
			await GameTimer.Wait(_fireItemDuration);
			_reelEngine.StopAnimation(entity, "rocket");
			foreach (Entity item in icons)
			{
				item.AddComponent(ComponentNames.DrawableIndex, 23);
				_reelEngine.StartAnimation(item, string.Empty);
			}
			PlaySound(21);
			await GameTimer.Wait(_wildShowTransformDuraion);
			foreach (Entity item in icons)
			{
				// Stopping before restarting makes the default animation start again for the new
				// drawable index.
				item.AddComponent(ComponentNames.DrawableIndex, 22);
				_reelEngine.StopAnimation(item, string.Empty);
				_reelEngine.StartAnimation(item, string.Empty);
			}
			await GameTimer.Wait(_wildRegularTransformAnimationDuration);
			foreach (Entity item in icons)
			{
				_reelEngine.StopAnimation(item, string.Empty);
			}
			_reelEngine.StartAnimation(entity, "static");
		}

		public async Task X2Animation(KingOfGrillManDto dto)
		{
			await WildDogAnimation(dto.X2Positions, 19, 25);
		}

		public async Task X3Animation(KingOfGrillManDto dto)
		{
			await WildDogAnimation(dto.X3Positions, 20, 26);
		}

		public async Task FinishAnimation(KingOfGrillManDto dto, bool hideMaster)
		{
            if (hideMaster)
            {
                _grillMaster.PostStateMachineEvent("disappear");
            }

			Entity entity = _reelEngine.GetStopedEntity(dto.GrillPosition.Reel, dto.GrillPosition.Line);
			if (entity != null)
			{
				_reelEngine.StopAnimation(entity, string.Empty);
				// Places the fly text over the static grill's bottom text. The position is
				// relative to the fly text's parent, because Initialize moved it to the game
				// scene.
				Vector2D pos = _grillTextPlaceholder.Model.WorldPosition - _flyPoints.SceneParent.Model.WorldPosition;
				_flyPoints.Model.Position = pos;
				_flyPoints.BFSearch<TextSceneObject>("total_win_text").Text = WinToString(_totalWin);
				_flyPoints.PostStateMachineEvent("show");
				_flyTextSound.PostStateMachineEvent("play");
				entity.AddComponent(ComponentNames.DrawableIndex, 21);
				await _flyPoints.MoveAsync(_footer.TotalWinCenter, FINAL_DELAY);
				// After the flight the footer shows the full dto.WinAmount, not the grill total.
				_footer.TotalWinCenter.Text = dto.WinAmount.ToCommaSeparatedString();
				_flyPoints.PostStateMachineEvent("partical");
				_bgSound.PostStateMachineEvent("off");
				await GameTimer.Wait(TEXT_TO_SHOW_DELAY);
			}
		}

		/// <summary>
		/// Called when free spins end. The master is hidden only if its default state exists and is
		/// not already active.
		/// </summary>
		public void FinishFromIdle()
		{
			State state = _grillMaster.StateMachine.FindStateById<State>("default");
			if (state != null && !_grillMaster.StateMachine.ActiveStates.Contains(state))
			{
				_grillMaster.PostStateMachineEvent("disappear");
			}
		}

		/// <summary>
		/// Positions are handled one after another. Each gets a sausage throw, swaps to the catch
		/// icon, and plays that icon's animation and sound for its full duration, then settles on
		/// the wild index and stops animating.
		/// </summary>
		private async Task WildDogAnimation(IEnumerable<KingOfGrillManDto.Position> positions, int wildIndex, int wildCatchIndex)
		{
			foreach (KingOfGrillManDto.Position position in positions)
			{
				Entity entity = _reelEngine.GetStopedEntity(position.Reel, position.Line);
				await FlingAnimation(entity, "throw_sausages", "sausage", "worried");
				entity.AddComponent(ComponentNames.DrawableIndex, wildCatchIndex);
				_reelEngine.StartAnimation(entity, string.Empty);
				PlaySound(wildCatchIndex);
				await GameTimer.Wait((int)_reelEngine.IconModel.Icon(wildCatchIndex, true).Actions[string.Empty].Duration);
				entity.AddComponent(ComponentNames.DrawableIndex, wildIndex);
				_reelEngine.StopAnimation(entity, string.Empty);
			}
		}

		private void PlaySound(int wildCatchIndex)
		{
			BaseSoundSceneObject iconSound = _reelEngine.IconModel.GetIconSound(wildCatchIndex);
			if (iconSound != null)
			{
				iconSound.Play();
			}
		}

		/// <summary>
		/// The total is updated before the throw so the static text can show it. The animated total
		/// is written only after the item animation, so it appears when the item lands.
		/// </summary>
		private async Task GrillAnimation(Entity grill, string masterState, string itemState, long prevAmount, long currentAmount)
		{
			_totalWin = prevAmount + currentAmount;
			await FlingAnimationOnGrill(grill, masterState, itemState, "surprised");
			_grillSounds.PostStateMachineEvent("item");
			_winTextAnim.Text = WinToString(currentAmount);
			_totalWinTextStatic.Text = WinToString(_totalWin);
			await GameTimer.Wait(_fireItemDuration);
			_totalWinTextAnim.Text = WinToString(_totalWin);
			_winTextAnim.Text = string.Empty;
			_reelEngine.StopAnimation(grill, itemState);
		}

		/// <summary>
		/// Once the throw lands, the grill switches to icon 24 and starts the named item animation
		/// that KingOfGrillIconModel registered on that icon.
		/// </summary>
		private async Task FlingAnimationOnGrill(Entity grill, string masterState, string itemState, string emotionState)
		{
			await FlingAnimation(grill, masterState, itemState, emotionState);
			_reelEngine.StopAnimation(grill, string.Empty);
			grill.AddComponent(ComponentNames.DrawableIndex, 24);
			_reelEngine.StartAnimation(grill, itemState);
		}

		/// <summary>
		/// Waits for the master's tilt and throw states, then starts throw_finish and the emotion
		/// without awaiting them, so the master reacts while the item flies.
		/// </summary>
		private async Task FlingAnimation(Entity entity, string masterState, string itemState, string emotionState)
		{
			await _grillMaster.PostStateMachineEventAsync("tilt");

            await _grillMaster.PostStateMachineEventAsync(masterState);
            new Action(async () =>
            {
                await _grillMaster.PostStateMachineEventAsync("throw_finish");
                _grillMaster.PostStateMachineEvent(emotionState);
            }).Invoke();

            Vector2D start = GetPosition(entity);
			Vector2D masterPosition = _grillMaster.Model.Position;
			// The control point sits midway in x between master and target, at y 0: master x 100
			// and target x 500 give (300, 0), which arches the flight.
			Vector2D controlPoint = new Vector2D((masterPosition.X + start.X) * 0.5f, 0f);
			_flyItem.PostStateMachineEvent(itemState);
			_flyItem.Model.Position = masterPosition;
			await _flyItem.QuadraticBezierMoveAsync(FLY_DURATION, masterPosition, controlPoint, start);
			_flyItem.PostStateMachineEvent("default");
		}

		/// <summary>
		/// Converts the entity's position inside the icons holder into the feature scene's space by
		/// adding the holder's world position and subtracting the scene's.
		/// </summary>
		private Vector2D GetPosition(Entity entity)
		{
            return entity.Get<Vector2D>(_positionIndex) + _iconsHolder.Model.WorldPosition - _scene.Model.WorldPosition;
		}
	}
}

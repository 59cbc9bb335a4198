/*
 * Builds slot game objects for numeric game sub-type ids and reports whether a sub-type is known,
 * whether it is supported, and what its title is. The constructor fills a table that maps each
 * sub-type id to a builder function. CreateSlotGame looks the id up, and the chosen function makes
 * a config through GetConfig or GetMultiConfigs, puts it in a reels game, and hands that game to a
 * wrapper along with a components builder made for this one game. Configs take their screen height
 * from the static Utils.CoordinateSystem, which SetCoordinateSystem writes, so that call has to
 * come before games are created. Support and name queries ask the base factory first and fall back
 * to this table and the title switch.
 */
using System;
using BrivaRix.Common;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Content;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Factory.Components;
using Plugin.Common.Slot.MultiEngine;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot57;
using Plugin.Common.Slot.Slot.Slot75;
using Plugin.Common.Slot.Slot.Slot83;
using Plugin.Common.Slot.Slot.Slot86;
using Plugin.Common.Slot.Slot.Slot98;
using Plugin.Common.Slot.Slot.Slot111;
using Plugin.VideoSlot;

namespace Plugin.Common.Slot
{
    /// <summary>
    /// The PluginFactory base receives the services from the constructor and is asked first by
    /// IsSlotSupported and GetSlotName. This class adds answers only for the sub-types it registers
    /// itself.
    /// </summary>
    public class SlotGameFactory : PluginFactory, ISlotGameFactory
    {
        /// <summary>
        /// Keyed by gameSubTypeId. The readonly modifier fixes only the reference. Entries are
        /// added in RegisterSlots during construction and none are removed. Each stored function
        /// runs again on every CreateSlotGame call.
        /// </summary>
        private readonly Dictionary<int, Func<GameInfo, IRequestFacade, IHierarchicContentManager, IAbstractSlotGame>> _slots;
        /// <summary>
        /// Passed to the config managers, which pick the engine config from this game and a
        /// sub-type. It is also passed to every wrapper, so all games from one factory share this
        /// instance.
        /// </summary>
        private readonly SlotsGame _game;
        /// <summary>
        /// Handed unchanged to every wrapper. The same object also goes to the base constructor.
        /// </summary>
        private readonly GameService _gameService;
        /// <summary>
        /// Like _gameService, it is forwarded to the base and to every wrapper and is not read
        /// anywhere else in this class.
        /// </summary>
        private readonly GameSession _gameSession;
        /// <summary>
        /// Read only in IsSlotSupported, to get the installed application version that is compared
        /// with each game's minAppVersion.
        /// </summary>
        private readonly IDeviceInfo _deviceInfo;

        /// <summary>
        /// Writes process-wide statics in Utils, so the values are shared by every factory
        /// instance. Calling this again changes the height used by any game configs built
        /// afterwards.
        /// </summary>
        public static void SetCoordinateSystem(Rectangle coordinateSystem, bool isIpad, bool needFixPosition)
        {
            // GetConfig and GetMultiConfigs read this rectangle's Height each time a game is
            // built. A later call here therefore affects only games created after it.
            Utils.CoordinateSystem = coordinateSystem;
            // No member of this class reads IsIPad or NeedFixPosition. This method writes them
            // together with the coordinate system.
            Utils.IsIPad = isIpad;
            Utils.NeedFixPosition = needFixPosition;
        }

        /// <summary>
        /// The dictionary is created before RegisterSlots fills it, and it is not changed after
        /// construction. The same factory therefore always gives the same answers for
        /// ContainsSlotGame and IsSlotSupported.
        /// </summary>
        public SlotGameFactory(SlotsGame game, GameService gameService, UserSettings userSettings, GameSession gameSession, IUserAvatarLoader userAvatarLoader, IDeviceInfo deviceInfo, IEventAggregator eventAggregator)
            : base(gameService, userSettings, gameSession, userAvatarLoader, eventAggregator)
        {
            // These fields are assigned before RegisterSlots runs, but the registered lambdas read
            // them only when a game is built.
            _game = game;
            _gameService = gameService;
            _gameSession = gameSession;
            _deviceInfo = deviceInfo;

            // Maps a sub-type id to a function that builds a new game from the game info, the
            // request facade and the content manager.
            _slots = new Dictionary<int, Func<GameInfo, IRequestFacade, IHierarchicContentManager, IAbstractSlotGame>>();

            // Must come after _slots is created, because the first Add on a null dictionary would
            // throw NullReferenceException. Since _slots is readonly it can only be assigned in
            // the constructor, so this call has to stay here.
            RegisterSlots();
        }

        /// <summary>
        /// Each key is a gameSubTypeId. Dictionary.Add throws ArgumentException on a duplicate key,
        /// so reusing a sub-type number makes the constructor fail. Registration order has no
        /// effect on lookups, which is why 106 can follow 107. Sub-types that are not added here
        /// are unknown to this factory and are reported unsupported unless the base factory accepts
        /// them.
        /// </summary>
        private void RegisterSlots()
        {
            // Every factory below builds its reels game and its config only when invoked. The
            // lambdas capture this factory, so they read _game, _gameService, _gameSession and
            // _eventAggregator at call time, not at registration.
            _slots.Add(4, (gameInfo, RequestFacade, CommonContentManager) =>
            {
                // CreateSlotGame builds gameInfo from the same sub-type id that is used as the
                // key. For key 4, this line therefore asks GetConfig for sub-type 4. This entry
                // uses NewReelsGame rather than the plain BaseReelsGame.
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                // The wrapper is generic over BaseReelsGame, so any reels game passed in must be a
                // BaseReelsGame or derive from it. A new Slot4Builder is made on each call, so two
                // games never share a builder.
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, RequestFacade, CommonContentManager, new Slot4Builder(), _eventAggregator);
            });
            // In this entry and several later ones the lambda parameters are spelled RequestFacade
            // and CommonContentManager. These are only parameter names for the arguments
            // CreateSlotGame passes, not types or members.
            _slots.Add(38, (gameInfo, RequestFacade, CommonContentManager) =>
            {
                // Uses the plain BaseReelsGame with a single argument. Entries 62 and 74 pass a
                // second argument, and other entries use a derived reels game instead.
                var slot = new BaseReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, RequestFacade, CommonContentManager, new Slot38Builder(), _eventAggregator);
            });
            _slots.Add(45, (gameInfo, requestFacade, commonContentManager) =>
            {
                // This game and those built the same way below get an extra icon update system.
                // Each uses the same UpdateOrder value, so a change to it should be made to all of
                // them together.
                var baseReelsGame = new BaseReelsGame(GetConfig(gameInfo.gameSubTypeId));
                // The Lazy defers creating UpdateIconSystem until its Value is first read. By then
                // baseReelsGame.ReelEngine can be read, and the system is bound to this game
                // instance's entities, icon enumerator and config.
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot45Builder(), _eventAggregator, new AdditionalSystemComponent(new Lazy<Evtero.Entities.AbstractSystem>(()
                    => new ReelsEngine.Systems.UpdateIconSystem(baseReelsGame.ReelEngine.EntitiesEngine, baseReelsGame.ReelEngine.IconEnumerator, baseReelsGame.ReelEngine.InternalConfig) { UpdateOrder = 301 }
                    )));
            });
            // One of seven entries built with MultiplierSlotGame: 49, 60, 61, 70, 72, 79 and 96.
            _slots.Add(49, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new BaseReelsGame(GetConfig(gameInfo.gameSubTypeId));
                // Entries built with MultiplierSlotGame differ from the others only in the
                // wrapper; the reels game and config are made the same way.
                return new MultiplierSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot49Builder(), _eventAggregator);
            });
            // Same shape as 38, 51 and 53: a plain BaseReelsGame, the graphics wrapper and no
            // extra system. Only the builder class differs.
            _slots.Add(50, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new BaseReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot50Builder(), _eventAggregator);
            });
            _slots.Add(51, (gameInfo, requestFacade, commonContentManager) =>
            {
                // Built the same way as 50. Only the local variable name and the builder differ,
                // and the variable name has no effect.
                var baseReelsGame = new BaseReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot51Builder(), _eventAggregator);
            });
            _slots.Add(52, (gameInfo, requestFacade, commonContentManager) =>
            {
                // The Slot52ReelsGame is kept in a variable of its own type. The lazy system reads
                // ReelEngine from this same object, which the wrapper also receives, so the system
                // and the wrapper work on one engine.
                var baseReelsGame = new Slot52ReelsGame(GetConfig(gameInfo.gameSubTypeId));
                // Every call makes a new Lazy and a new AdditionalSystemComponent, so two games of
                // this sub-type never share an UpdateIconSystem. Once Value has been read, the
                // Lazy keeps returning the same system for this game.
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot52Builder(), _eventAggregator, new AdditionalSystemComponent(new Lazy<Evtero.Entities.AbstractSystem>(()
                    => new ReelsEngine.Systems.UpdateIconSystem(baseReelsGame.ReelEngine.EntitiesEngine, baseReelsGame.ReelEngine.IconEnumerator, baseReelsGame.ReelEngine.InternalConfig) { UpdateOrder = 301 }
                    )));
            });
            _slots.Add(53, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new BaseReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot53Builder(), _eventAggregator);
            });
            // Entries 54 and 68 are the only two that use ProgressiveReelsGame. Both pass 2 as the
            // second argument and both add the icon update system.
            _slots.Add(54, (gameInfo, requestFacade, commonContentManager) =>
            {
                var baseReelsGame = new ProgressiveReelsGame(GetConfig(gameInfo.gameSubTypeId), 2);
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot54Builder(), _eventAggregator, new AdditionalSystemComponent(new Lazy<Evtero.Entities.AbstractSystem>(()
                    => new ReelsEngine.Systems.UpdateIconSystem(baseReelsGame.ReelEngine.EntitiesEngine, baseReelsGame.ReelEngine.IconEnumerator, baseReelsGame.ReelEngine.InternalConfig) { UpdateOrder = 301 }
                    )));
            });
            // Same as 45: a plain BaseReelsGame plus the lazily created icon system, differing
            // only in its builder.
            _slots.Add(55, (gameInfo, requestFacade, commonContentManager) =>
            {
                var baseReelsGame = new BaseReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot55Builder(), _eventAggregator, new AdditionalSystemComponent(new Lazy<Evtero.Entities.AbstractSystem>(()
                    => new ReelsEngine.Systems.UpdateIconSystem(baseReelsGame.ReelEngine.EntitiesEngine, baseReelsGame.ReelEngine.IconEnumerator, baseReelsGame.ReelEngine.InternalConfig) { UpdateOrder = 301 }
                    )));
            });
            // FreeFallReelsGame is used by six entries: 57, 61, 71, 84, 93 and 99.
            _slots.Add(57, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new FreeFallReelsGame(GetConfig(gameInfo.gameSubTypeId));
                // This is the only entry whose builder is not named after its sub-type. It uses
                // FreeFallComponentsBuilder.
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new FreeFallComponentsBuilder(), _eventAggregator);
            });
            _slots.Add(58, (gameInfo, requestFacade, commonContentManager) =>
            {
                // A NewReelsGame that also gets the extra icon system. Most other NewReelsGame
                // entries get no additional component.
                var baseReelsGame = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot58Builder(), _eventAggregator, new AdditionalSystemComponent(new Lazy<Evtero.Entities.AbstractSystem>(()
                    => new ReelsEngine.Systems.UpdateIconSystem(baseReelsGame.ReelEngine.EntitiesEngine, baseReelsGame.ReelEngine.IconEnumerator, baseReelsGame.ReelEngine.InternalConfig) { UpdateOrder = 301 }
                    )));
            });
            // The most common shape in the table: NewReelsGame, the graphics wrapper, a builder
            // named after the sub-type, and no extra system.
            _slots.Add(59, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot59Builder(), _eventAggregator);
            });
            // A plain BaseReelsGame behind the multiplier wrapper. Entries 70, 79 and 96 use the
            // same wrapper with NewReelsGame instead.
            _slots.Add(60, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new BaseReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new MultiplierSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot60Builder(), _eventAggregator);
            });
            // Uses a free-fall reels game with the multiplier wrapper. The other free-fall entries
            // use the graphics wrapper.
            _slots.Add(61, (gameInfo, requestFacade, commonContentManager) =>
            {
                var freeFallReelsGame = new FreeFallReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new MultiplierSlotGame<BaseReelsGame>(gameInfo, _game, freeFallReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot61Builder(), _eventAggregator);
            });
            _slots.Add(62, (gameInfo, requestFacade, commonContentManager) =>
            {
                // BaseReelsGame with a second argument of 2. Entry 74 passes 1, and the other
                // BaseReelsGame entries pass none. The value goes straight to the BaseReelsGame
                // constructor.
                var baseReelsGame = new BaseReelsGame(GetConfig(gameInfo.gameSubTypeId), 2);
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot62Builder(), _eventAggregator, new AdditionalSystemComponent(new Lazy<Evtero.Entities.AbstractSystem>(()
                    => new ReelsEngine.Systems.UpdateIconSystem(baseReelsGame.ReelEngine.EntitiesEngine, baseReelsGame.ReelEngine.IconEnumerator, baseReelsGame.ReelEngine.InternalConfig) { UpdateOrder = 301 }
                    )));
            });
            // Same construction as 55, with its own builder.
            _slots.Add(63, (gameInfo, requestFacade, commonContentManager) =>
            {
                var baseReelsGame = new BaseReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot63Builder(), _eventAggregator, new AdditionalSystemComponent(new Lazy<Evtero.Entities.AbstractSystem>(()
                    => new ReelsEngine.Systems.UpdateIconSystem(baseReelsGame.ReelEngine.EntitiesEngine, baseReelsGame.ReelEngine.IconEnumerator, baseReelsGame.ReelEngine.InternalConfig) { UpdateOrder = 301 }
                    )));
            });
            // 65 is the next key after 63. Sub-type 64 has no entry here and no title below.
            _slots.Add(65, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new Slot65ReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot65Builder(), _eventAggregator);
            });
            // The second argument goes straight to StackedReelsGame. This entry passes 3000 and
            // entry 82, the only other stacked one, passes 1500.
            _slots.Add(66, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new StackedReelsGame(GetConfig(gameInfo.gameSubTypeId), 3000);
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot66Builder(), _eventAggregator);
            });
            // Uses its own reels game class, Slot67ReelsGame, with the single-argument
            // constructor.
            _slots.Add(67, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new Slot67ReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot67Builder(), _eventAggregator);
            });
            // Same construction as 54. Only the builder differs.
            _slots.Add(68, (gameInfo, requestFacade, commonContentManager) =>
            {
                var baseReelsGame = new ProgressiveReelsGame(GetConfig(gameInfo.gameSubTypeId), 2);
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot68Builder(), _eventAggregator, new AdditionalSystemComponent(new Lazy<Evtero.Entities.AbstractSystem>(()
                    => new ReelsEngine.Systems.UpdateIconSystem(baseReelsGame.ReelEngine.EntitiesEngine, baseReelsGame.ReelEngine.IconEnumerator, baseReelsGame.ReelEngine.InternalConfig) { UpdateOrder = 301 }
                    )));
            });
            _slots.Add(69, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot69Builder(), _eventAggregator);
            });
            // NewReelsGame with the multiplier wrapper and no extra system.
            _slots.Add(70, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new MultiplierSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot70Builder(), _eventAggregator);
            });
            _slots.Add(71, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new FreeFallReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot71Builder(), _eventAggregator);
            });
            // The only entry that combines the multiplier wrapper with the lazily created icon
            // system.
            _slots.Add(72, (gameInfo, requestFacade, commonContentManager) =>
            {
                var baseReelsGame = new Slot72ReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new MultiplierSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot72Builder(), _eventAggregator, new AdditionalSystemComponent(new Lazy<Evtero.Entities.AbstractSystem>(()
                    => new ReelsEngine.Systems.UpdateIconSystem(baseReelsGame.ReelEngine.EntitiesEngine, baseReelsGame.ReelEngine.IconEnumerator, baseReelsGame.ReelEngine.InternalConfig) { UpdateOrder = 301 }
                    )));
            });
            // Uses its own reels game class and the graphics wrapper, with no extra component.
            _slots.Add(73, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new Slot73ReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot73Builder(), _eventAggregator);
            });
            // The only BaseReelsGame entry that passes 1 as the second argument.
            _slots.Add(74, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new BaseReelsGame(GetConfig(gameInfo.gameSubTypeId), 1);
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot74Builder(), _eventAggregator);
            });
            // WildQueensReelsGame receives the config and a second argument of 1.
            _slots.Add(75, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new WildQueensReelsGame(GetConfig(gameInfo.gameSubTypeId), 1);
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot75Builder(), _eventAggregator);
            });
            // The last NewReelsGame entry that adds the icon update system. Later NewReelsGame
            // entries add nothing extra.
            _slots.Add(76, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                // Unlike the similar entries, this one names its game variable slot. The lazy
                // system still has to read the ReelEngine of this same instance.
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot76Builder(), _eventAggregator, new AdditionalSystemComponent(new Lazy<Evtero.Entities.AbstractSystem>(()
                    => new ReelsEngine.Systems.UpdateIconSystem(slot.ReelEngine.EntitiesEngine, slot.ReelEngine.IconEnumerator, slot.ReelEngine.InternalConfig) { UpdateOrder = 301 }
                    )));
            });
            _slots.Add(77, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot77Builder(), _eventAggregator);
            });
            _slots.Add(78, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot78Builder(), _eventAggregator);
            });
            _slots.Add(79, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new MultiplierSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot79Builder(), _eventAggregator);
            });
            _slots.Add(80, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot80Builder(), _eventAggregator);
            });
            _slots.Add(81, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot81Builder(), _eventAggregator);
            });
            // Same shape as 66, but passes 1500 instead of 3000 to StackedReelsGame.
            _slots.Add(82, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new StackedReelsGame(GetConfig(gameInfo.gameSubTypeId), 1500);
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot82Builder(), _eventAggregator);
            });
            // Gets its config the same way as the other entries. Only the wrapper class differs.
            _slots.Add(83, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                // Uses a game-specific wrapper, MagicShowGraphicsSlotGame, where the other
                // NewReelsGame entries use the generic graphics wrapper.
                return new MagicShowGraphicsSlotGame(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot83Builder(), _eventAggregator);
            });
            // A free-fall reels game with the graphics wrapper and a sub-type builder, like 71, 93
            // and 99.
            _slots.Add(84, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new FreeFallReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot84Builder(), _eventAggregator);
            });
            _slots.Add(85, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot85Builder(), _eventAggregator);
            });
            // The only entry whose reels game also receives _eventAggregator. The wrapper is given
            // the same aggregator, so both hold one instance.
            _slots.Add(86, (gameInfo, requestFacade, commonContentManager) =>
            {
                // The progressive flag comes from a static member of Slot86Helper rather than from
                // this factory's state, so it is shared by every instance built here.
                var baseReelsGame = new Slot86ReelsGame(GetConfig(gameInfo.gameSubTypeId), 2, 1, Slot86Helper.IsProgressiveGameReceived, _eventAggregator);
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot86Builder(), _eventAggregator, new AdditionalSystemComponent(new Lazy<Evtero.Entities.AbstractSystem>(()
                    => new ReelsEngine.Systems.UpdateIconSystem(baseReelsGame.ReelEngine.EntitiesEngine, baseReelsGame.ReelEngine.IconEnumerator, baseReelsGame.ReelEngine.InternalConfig) { UpdateOrder = 301 }
                    )));

            });
            _slots.Add(87, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot87Builder(), _eventAggregator);
            });
            // Uses its own reels game class, Slot88ReelsGame, with the graphics wrapper.
            _slots.Add(88, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new Slot88ReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot88Builder(), _eventAggregator);
            });
            _slots.Add(89, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot89Builder(), _eventAggregator);
            });
            _slots.Add(90, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot90Builder(), _eventAggregator);
            });
            _slots.Add(91, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot91Builder(), _eventAggregator);
            });
            _slots.Add(92, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot92Builder(), _eventAggregator);
            });
            // Same construction as 71 and 84.
            _slots.Add(93, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new FreeFallReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot93Builder(), _eventAggregator);
            });
            _slots.Add(94, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot94Builder(), _eventAggregator);
            });
            // 96 follows 94. Sub-type 95 has no entry, so CreateSlotGame with 95 throws and
            // ContainsSlotGame returns false for it, as it also does for 56 and 64.
            _slots.Add(96, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new MultiplierSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot96Builder(), _eventAggregator);
            });
            _slots.Add(97, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot97Builder(), _eventAggregator);
            });
            // Slot98ReelsGame takes 3000 as its second argument, passed straight to that class.
            // The graphics wrapper adds no extra system.
            _slots.Add(98, (gameInfo, requestFacade, commonContentManager) =>
            {
                var baseReelsGame = new Slot98ReelsGame(GetConfig(gameInfo.gameSubTypeId), 3000);
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, baseReelsGame, _gameService, _gameSession, requestFacade, commonContentManager, new Slot98Builder(), _eventAggregator);
            });
            _slots.Add(99, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new FreeFallReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot99Builder(), _eventAggregator);
            });
            // From 97 through 105, every entry except 98 and 99 uses the NewReelsGame and graphics
            // wrapper shape with its own builder.
            _slots.Add(100, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot100Builder(), _eventAggregator);
            });
            _slots.Add(101, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot101Builder(), _eventAggregator);
            });
            _slots.Add(102, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot102Builder(), _eventAggregator);
            }); 
            _slots.Add(103, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot103Builder(), _eventAggregator);
            });
            _slots.Add(104, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot104Builder(), _eventAggregator);
            });
            _slots.Add(105, (gameInfo, requestFacade, commonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot105Builder(), _eventAggregator);
            });
            // MultiEngineSlotGame is used only here. Because it gets a multi-engine reels game, it
            // does not call GetConfig.
            _slots.Add(107, (gameInfo, requestFacade, commonContentManager) =>
            {
                // The only multi-engine entry. Its reels game receives a list of configs from
                // GetMultiConfigs instead of a single config.
                var slot = new MultiEngineReelsGame(GetMultiConfigs(gameInfo.gameSubTypeId));
                return new MultiEngineSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, requestFacade, commonContentManager, new Slot107Builder(), _eventAggregator);
            });
            // Entries 106, 108, 109 and 110 differ only in their builder classes.
            _slots.Add(106, (gameInfo, RequestFacade, CommonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, RequestFacade, CommonContentManager, new Slot106Builder(), _eventAggregator);
            });
            _slots.Add(108, (gameInfo, RequestFacade, CommonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, RequestFacade, CommonContentManager, new Slot108Builder(), _eventAggregator);
            });
            _slots.Add(109, (gameInfo, RequestFacade, CommonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, RequestFacade, CommonContentManager, new Slot109Builder(), _eventAggregator);
            });
            _slots.Add(110, (gameInfo, RequestFacade, CommonContentManager) =>
            {
                var slot = new NewReelsGame(GetConfig(gameInfo.gameSubTypeId));
                return new GraphicsSlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, RequestFacade, CommonContentManager, new Slot110Builder(), _eventAggregator);
            });
            // Slot111Helper.IsProgressiveGameReceived is read when this lambda runs, not when the
            // entry is registered. A change to it before CreateSlotGame is therefore seen by the
            // new game.
            _slots.Add(111, (gameInfo, RequestFacade, CommonContentManager) =>
            {
                // The progressive flag comes from a static member of Slot111Helper. This entry
                // also uses its own game wrapper, Slot111SlotGame, instead of the shared graphics
                // or multiplier wrapper.
                var slot = new Slot111ReelsGame(GetConfig(gameInfo.gameSubTypeId), 2, 0, Slot111Helper.IsProgressiveGameReceived);
                // Compared with 86, this reels game gets 0 instead of 1 as its third argument and
                // no event aggregator, and no additional system component is added.
                return new Slot111SlotGame<BaseReelsGame>(gameInfo, _game, slot, _gameService, _gameSession, RequestFacade, CommonContentManager, new Slot111Builder(), _eventAggregator);
            });
           
        }


        /// <summary>
        /// Reads Utils.CoordinateSystem.Height when the game is built, not when the factory is
        /// constructed. SetCoordinateSystem must therefore run before CreateSlotGame, or the config
        /// gets whatever height the static holds at that moment.
        /// </summary>
        private IGameConfig GetConfig(int subGameId)
        {
            // The config manager chooses the engine config from _game and the sub-type. GetConfig
            // adds only the current screen height.
            var reelsEngineConfig = ReelsEngineConfigManager.GetConfig(_game, subGameId);
            // A new GameConfig wraps the engine config on every call.
            return new GameConfig(reelsEngineConfig, Utils.CoordinateSystem.Height);
        }

        /// <summary>
        /// Makes one GameConfig per engine config, in the order the config manager returns them,
        /// and every one uses the same screen height. An empty source gives an empty list.
        /// </summary>
        private List<IGameConfig> GetMultiConfigs(int subGameId)
        {
            // The Cast is needed because a List<GameConfig> cannot be used where a
            // List<IGameConfig> is expected; generic lists are invariant.
            return MultiEngineConfigManager.GetMultiConfigs(_game, subGameId).Select(reelsEngineConfig => new GameConfig(reelsEngineConfig, Utils.CoordinateSystem.Height)).Cast<IGameConfig>().ToList();
        }

        /// <summary>
        /// Builds a fresh game each call by running the factory stored for the sub-type; nothing is
        /// cached, so two calls give two independent games. The dictionary indexer throws
        /// KeyNotFoundException for a sub-type that was never registered, so callers should check
        /// ContainsSlotGame or IsSlotSupported first. Only the type and sub-type ids are copied
        /// into the GameInfo; minAppVersion and any other GameSubType data are not passed on.
        /// </summary>
        public IAbstractSlotGame CreateSlotGame(GameSubType gameInfo, IRequestFacade requestFacade, IHierarchicContentManager contentManager)
        {
            // Example: a GameSubType with gameSubTypeId 57 selects _slots[57]. That builds a
            // FreeFallReelsGame from GetConfig(57) and returns it inside a GraphicsSlotGame with a
            // FreeFallComponentsBuilder. requestFacade and contentManager are passed through
            // unchanged.
            return _slots[gameInfo.gameSubTypeId](new GameInfo(gameInfo.gameTypeId, gameInfo.gameSubTypeId), requestFacade, contentManager);
        }

        /// <summary>
        /// Checks only whether a factory is registered here. Unlike IsSlotSupported, it does not
        /// consult the base factory or the app version.
        /// </summary>
        public override bool ContainsSlotGame(GameSubType gameInfo)
        {
            // Sub-type 4 gives true here even though GetSlotName has no title for it. Sub-types
            // 56, 64 and 95 give false.
            return _slots.ContainsKey(gameInfo.gameSubTypeId);
        }

        /// <summary>
        /// Checks are ordered, and the order matters. If the base factory accepts the game, the
        /// answer is true at once, even when the installed app is older than minAppVersion. The
        /// version gate and the local registration check apply only to games the base did not
        /// accept.
        /// </summary>
        public override bool IsSlotSupported(GameSubType gameInfo)
        {
            // When the base accepts the game, the method returns before _deviceInfo is read.
            // Example: if the base rejects sub-type 95 and the version check passes, the method
            // still returns false at the final ContainsKey.
            if (base.IsSlotSupported(gameInfo))
                return true;

            // A negative comparison is treated as the installed app version being older than the
            // game requires. Such a game is rejected here even when a factory for it is registered
            // below.
            if (VersionComparer.CompareVersions(_deviceInfo.ApplicationVersion, gameInfo.minAppVersion) < 0)
                return false;

            // A game only passes this last check if RegisterSlots added its sub-type. A title in
            // GetSlotName alone is not enough.
            return _slots.ContainsKey(gameInfo.gameSubTypeId);
        }

        #region Strings


        /// <summary>
        /// A non-empty name from the base factory always takes priority over the titles below.
        /// </summary>
        public override string GetSlotName(int gameSubTypeId)
        {
            // The base factory is asked first for every id, including those that have a case
            // below.
            var name = base.GetSlotName(gameSubTypeId);
            // IsNullOrEmpty sends both null and an empty string from the base on to the switch.
            if (!string.IsNullOrEmpty(name))
                return name;

            // Sub-types without a case here, such as 4, fall through and get the base value back,
            // which is null or empty.
            switch (gameSubTypeId)
            {
                // Each case returns a fixed title. The cases cover every key in the table except
                // 4, and there is no case for an id that is not in the table.
                case 38: return "Lion's Roar";
                case 45: return "Geisha & Samurai";
                case 49: return "Spin Dragons";
                case 50: return "Pirates in the Sky";
                case 51: return "High Class Hogs";
                case 52: return "Daring Damsels";
                case 53: return "Diamond Express";
                case 54: return "Zodiac Ladies";
                case 55: return "Mammoth Moolah";
                case 57: return "Riches of Aladdin";
                case 58: return "Lucky Phoenix";
                case 59: return "Outback Gold";
                case 60: return "Volcano Goddess";
                case 61: return "This is Sparta";
                case 62: return "Tiger Tropics";
                case 63: return "Vegas Zombies";
                case 65: return "Mighty Musketeers";
                case 66: return "Ocean Splendor";
                case 67: return "Lightning Queen";
                case 68: return "Here Comes Santa";
                case 69: return "King of Gold";
                case 70: return "Arctic Tiger";
                case 71: return "Josephine's Jewels";
                case 72: return "Aztec Warrior";
                case 73: return "Samba Shake";
                case 74: return "Diamond Princess";
                case 75: return "Wild Queens";
                case 76: return "Sleeping Roses";
                case 77: return "Dr. Jekyll's Jackpot";
                case 78: return "White Buffalo";
                case 79: return "Rhino Power";
                case 80: return "Wild Monkeys";
                case 81: return "Dragon Chase";
                case 82: return "American Glamour";
                case 83: return "The Great Pierre";
                case 84: return "Legend of the Flame";
                case 85: return "King of the Grill";
                case 86: return "Jungle Legend";
                case 87: return "Mount Grizzly";
                case 88: return "Moonlight Unicorn";
                case 89: return "Cheese Heist";
                case 90: return "Mermaid Splash";
                case 91: return "Skeleton Bay";
                case 92: return "Beer Bonanza";
                case 93: return "Goddess of the Pyramids";
                case 94: return "Cabaret Rouge";
                case 96: return "Sweet Doubles";
                case 97: return "Halloween Spells";
                case 98: return "Pan's Fortune";
                case 99: return "Fantasy Cats";
                case 100: return "Jack and the Wild Beans";
                case 101: return "Moby Dick";
                case 102: return "Santa's Surprises";
                case 103: return "Santa's Stars";
                case 104: return "Santa's Workshop";
                case 105: return "Wild Gusher";
                case 106: return "Sherwood Fortune";
                case 107: return "Triple Cheeseburger Deluxe";
                case 108: return "New Year's Blast";
                case 109: return "Zeus's Fortune";
                case 110: return "Elvis Special Edition";
                case 111: return "Leprechaun Riches";
            }
            // Reached only when no case matched. It returns the base result, which is null or
            // empty at this point.
            return name;
        }
        #endregion
	}
}

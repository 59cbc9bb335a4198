/*
 * Maps a machine sub-type id to the builder that creates its popup listeners, then drives that
 * builder. GetBuilder either returns a dedicated builder class for the machine or a shared
 * CommonSlotListenersBuilder whose start, end and paytable PopupSlotConfig objects are tuned per
 * id with centring flags and a fade value. The listeners later read these configs when they place
 * a popup, and they pass the fade to ShowModal. Construct must then be called with the returned
 * builder so that it adds its listeners. The event aggregator given to the provider is handed to
 * every builder it creates.
 */
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Stages.Panels;
using BrivaRix.Common.Stages.Slot.SlotListeners.Slot106;
using Evtero;
using Plugin.Common.Slot;
using ReelsEngine.BaseGame;
using Slots.Common;
using System;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    /// <summary>
    /// Callers first get a builder from GetBuilder and then pass it to Construct; nothing here ties
    /// the two calls together, so the same builder must be passed back.
    /// </summary>
    public class SlotListenerProvider
    {
        /// <summary>
        /// Passed as the last argument to every builder below; builders such as
        /// Slot106ListenerBuilder forward it to their listeners, which send PopupIsOpened and sound
        /// messages through it.
        /// </summary>
        protected readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The provider holds no other state, and each GetBuilder call makes a new builder, so one
        /// instance can serve any number of machines.
        /// </summary>
        public SlotListenerProvider(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// The order of the calls is the order in which the builder adds its listeners, and custom
        /// listeners come last.
        /// </summary>
        public void Construct(CommonSlotListenersBuilder builder)
        {
            // Configs must be final before these calls run. Slot106ListenerBuilder, for example,
            // hands its current StartOfFreeSpinConfig and EndOfFreeSpinConfig instances to new
            // listeners at this point, so replacing a config property afterwards would not reach
            // listeners already built.
            builder.BuildPopupListeners();
            // On a Slot106ListenerBuilder this override adds a Slot106StartOfFreeSpinListener,
            // which picks its opening scene from the free-spin mode id.
            builder.BuildStartFreeSpinListerner();
            builder.BuildStartReSpinListener();
            builder.BuildOutOfCoinsListener();
            // On a Slot106ListenerBuilder this override adds a Slot106EndOfFreeSpinListener, which
            // always loads the same scene.
            builder.EndOfFreeSpinListerner();
            builder.BuildEndReSpinListener();
            builder.EndOfScatterListerner();
            builder.EndProgreesBonusListerner();
            builder.FiveOfAKindndListerner();
            builder.PaytableListerner();
            builder.StartSlotListerner();
            // Runs last, so any machine-specific listeners follow all the shared ones.
            builder.BuildCustomListerners();
        }

		/// <summary>
		/// Picks the listener builder and popup configs for each machine sub-type. Any id not
		/// listed throws, so each new machine must be given a case here.
		/// </summary>
		public CommonSlotListenersBuilder GetBuilder(
            ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
			ScreenFactory screenFactory,
			CancellationToken cancellationToken,
			IViewContext screen,
			IComponentManager componentManager,
			GraphicsSlotGame<BaseReelsGame> currentSlot, int gameSubTypeId, string name, System.Action raiseToTop)
		{   
            // The default builder gets fresh configs so that cases can change fields in place
            // without touching other instances.
            CommonSlotListenersBuilder builder = new CommonSlotListenersBuilder(applicationEventsAggregator,
                                                                                topPanelController,
                                                                                screenFactory, 
                                                                                cancellationToken,
                                                                                screen, 
                                                                                componentManager,
                                                                                currentSlot,
                                                                                gameSubTypeId,
                                                                                name,
                                                                                raiseToTop,
                                                                                _eventAggregator)
            {
                EndOfFreeSpinConfig = new PopupSlotConfig(),
                StartOfFreeSpinConfig = new PopupSlotConfig(),
                PaytableConfig = new PopupSlotConfig()
            };

			// Each case either returns a dedicated builder or adjusts the shared builder made
			// above and returns it.
			switch (gameSubTypeId) 
			{
                case 4:
                    // The dedicated builders returned by the cases below without an initializer
                    // rely only on their own constructor defaults; the configs made above are
                    // dropped.
                    return new Slot4ListenerBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                // Ids 38 and 55 fall into one case body and get identical settings.
                case 38:
                case 55:
                    // Only the start window is replaced; the end-of-free-spin and paytable windows
                    // keep the default config.
                    builder.StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = true };
                    return builder;
                // The object initializer runs after the Slot52ListenersBuilder constructor, so
                // these two configs replace whatever it set; PaytableConfig is left as that
                // constructor made it.
                case 52:
                    return new Slot52ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator)
                    {
                        EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = true },
                        StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = true },
                    };
                // Both the start and end windows are centred over the reels, while the paytable
                // keeps the fresh default from the initializer.
                case 53:
                    builder.StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = true };
                    builder.EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = true };
                    return builder;
                // Same pattern as case 52: the start and end configs are replaced after
                // construction, and the paytable is left to the builder.
                case 54:
                    return new Slot54ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator)
                    {
                        EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = true },
                        StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = true },
                    };
                // Only Fade is given, so the centring flags of this config take PopupSlotConfig's
                // own defaults, and the other configs come from the Slot57ListenersBuilder
                // constructor.
                case 57:
                    return new Slot57ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator)
                    {
                        StartOfFreeSpinConfig = new PopupSlotConfig { Fade = 0.15f }
                    };
                // Uses the game-state-machine builder directly, the same base that
                // Slot106ListenerBuilder extends, with only two configs overridden and no
                // per-machine listener overrides.
                case 58:
                {
                    return new GameStateMachineSlotListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator)
                    {
                        EndOfFreeSpinConfig = new PopupSlotConfig{Fade = 0.8f},
                        StartOfFreeSpinConfig = new PopupSlotConfig{NeedCenterOverSlot=true, Fade =0.6f}
                    };
                }
                case 59:
                    return new Slot59ListenerBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                case 60:
                    // Cases like this one change the fresh default instances in place, so unset
                    // fields keep their defaults.
                    builder.StartOfFreeSpinConfig.Fade = 0.7f;
                    // Both changes land on the same fresh start instance, so the start window gets
                    // fade 0.7 plus over-slot centring, while the end and paytable windows below
                    // change only their fade.
                    builder.StartOfFreeSpinConfig.NeedCenterOverSlot = true;

                    builder.EndOfFreeSpinConfig.Fade = 0.7f;

                    builder.PaytableConfig.Fade = 0.7f;
                    return builder;
                // Mixes both styles: the start window and paytable are edited in place, and the
                // end window is swapped for a new instance.
                case 63:
                    builder.StartOfFreeSpinConfig.Fade = 0.7f;
                    builder.StartOfFreeSpinConfig.NeedCenterOverSlot = true;
                    // The end window is fully replaced here, so it gets vertical centring only,
                    // not horizontal.
                    builder.EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterVertical = true, NeedCenterOverSlot = false, Fade = 0.9f};

                    builder.PaytableConfig.Fade = 0.7f;
                    return builder;
                // The start window is not touched, so ids 65 and 66 keep the fresh default start
                // config.
                case 65:
                case 66:
                    builder.EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterVertical = true, Fade = 0.7f};
                    builder.PaytableConfig = new PopupSlotConfig { NeedCenterVertical = true, Fade = 0.7f};
                    return builder;
                // Nine ids share one layout; adding an id here gives a machine the same three
                // windows without a new case.
                case 61:
                case 62:
                case 67:
                case 68:
                case 72:
                case 73:
                case 76:
                case 78:
                case 105:
                    // The start, end and paytable windows all get vertical centring; the paytable
                    // uses a slightly stronger fade.
                    builder.StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.7f};
                    builder.EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.7f};
                    builder.PaytableConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.8f};
                    return builder;
                case 69:
                case 70:
                    // Only the intro screen fade is changed; StartSlotConfig is expected to be
                    // created by the builder itself.
                    builder.StartSlotConfig.Fade = 0.8f;
                    return builder;
                // Only the fades change; the centring flags of both windows and the whole paytable
                // config stay at their defaults.
                case 71:
                    builder.EndOfFreeSpinConfig.Fade = 0.8f;
                    builder.StartOfFreeSpinConfig.Fade = 0.8f;
                    return builder;
                // These promo ids get PromoListenerBuilder with no config overrides here.
                case 80:
                case 96:
                case 110:
                    return new PromoListenerBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                // The same three configs as the group starting at id 61, but set on
                // Slot74ListenerBuilder through an initializer, which runs after its constructor
                // and so overrides it.
                case 74:
                {
                    return new Slot74ListenerBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator)
                    {
                        StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.7f},
                        EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.7f},
                        PaytableConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.8f}
                    };
                }
                // Like case 74, but the start and end fades are 0.85 while the paytable stays at
                // 0.8.
                case 75:
                {
                    return new Slot75ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator)
                    {
                        StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.85f},
                        EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.85f},
                        PaytableConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.8f}
                    };
                }
                // Unlike the group starting at id 61, these edit the fresh instances in place and
                // set only vertical centring and fade, so NeedCenterOverSlot keeps its
                // PopupSlotConfig default.
                case 77:
                case 89:
                {
                    builder.StartOfFreeSpinConfig.Fade = 0.7f;
                    builder.StartOfFreeSpinConfig.NeedCenterVertical = true;

                    builder.EndOfFreeSpinConfig.Fade = 0.7f;
                    builder.EndOfFreeSpinConfig.NeedCenterVertical = true;

                    builder.PaytableConfig.Fade = 0.7f;
                    builder.PaytableConfig.NeedCenterVertical = true;
                    return builder;
                }
                case 79:
                {
                    return new Slot79ListenerBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                case 81:
                {
                    return new Slot81ListenerBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                case 82:
                {
                    return new Slot82ListenerBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                case 83:
                {
                    return new Slot83ListenerBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                case 84:
                {
                    return new Slot84ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                // The start window gets a fade only, so unlike the end and paytable windows it is
                // not centred vertically.
                case 85:
                {
                    builder.PaytableConfig.NeedCenterVertical = true;
                    builder.PaytableConfig.Fade = 0.75f;

                    builder.StartOfFreeSpinConfig.Fade = 0.75f;

                    builder.EndOfFreeSpinConfig.Fade = 0.75f;
                    builder.EndOfFreeSpinConfig.NeedCenterVertical = true;
                    return builder;
                }
                case 86:
                {
                    return new Slot86ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                case 87:
                {
                    return new Slot87ListenerBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }                
                // All three windows use fade 0.8 with vertical centring and no over-slot shift.
                case 88:
                {
                    builder.StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.8f};
                    builder.EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterVertical = true, NeedCenterOverSlot = false, Fade = 0.8f};
                    builder.PaytableConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.8f};
                    return builder;
                }
                case 90:
                {
                    return new Slot90ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                // Ids 91, 99 and 109 use fade 0.9 on all three windows; case 111 sets the same
                // values in its own body.
                case 91:
                case 99:
                case 109:
                {
                    builder.StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.9f};
                    builder.EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterVertical = true, NeedCenterOverSlot = false, Fade = 0.9f};
                    builder.PaytableConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.9f};
                    return builder;
                }
                case 92:
                {
                    return new Slot92ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                case 93:
                {
                    return new Slot93ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                case 94:
                {
                    return new Slot94ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                case 97:
                {
                    return new Slot97ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                case 98:
                {
                    return new Slot98ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                // All three windows use fade 0.75 with vertical centring and no over-slot shift.
                case 100:
                {
                    builder.StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.75f};
                    builder.EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterVertical = true, NeedCenterOverSlot = false, Fade = 0.75f};
                    builder.PaytableConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.75f};
                    return builder;
                }
                case 101:
                {
                    return new Slot101ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                // Three ids share one dedicated builder with no config overrides here.
                case 102:
                case 103:
                case 104:
                {
                    return new SantaClonsSlotListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                // Its constructor sets vertical centring and fade 0.75 on the end, start and
                // paytable configs and turns off over-slot centring for the intro screen; its
                // overrides add the Slot106 start and end listeners.
                case 106:
                {
                    return new Slot106ListenerBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                case 107:
                {
                    return new Slot107ListenersBuilder(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, _eventAggregator);
                }
                // Only vertical centring and fade are given, so NeedCenterOverSlot on each window
                // keeps the PopupSlotConfig default.
                case 108:
                {
                    builder.PaytableConfig = new PopupSlotConfig { NeedCenterVertical = true, Fade = 0.7f};
                    builder.StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterVertical = true, Fade = 0.7f};
                    builder.EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterVertical = true, Fade = 0.7f};
                    return builder;
                }
                // Same values as the case for 91, 99 and 109, kept as a separate body.
                case 111:
                {
                    builder.StartOfFreeSpinConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.9f};
                    builder.EndOfFreeSpinConfig = new PopupSlotConfig { NeedCenterVertical = true, NeedCenterOverSlot = false, Fade = 0.9f};
                    builder.PaytableConfig = new PopupSlotConfig { NeedCenterOverSlot = false, NeedCenterVertical = true, Fade = 0.9f};
                    return builder;
                }
				// Ids not listed throw, so an unregistered machine fails here when its listeners
				// are built.
				default:
					// The default label sits before cases 45 to 51, which does not affect
					// matching, since C# selects a switch section by value and not by its
					// position.
					throw new System.NotSupportedException("Please register listener for this slot");
				// These machines use the plain default builder with unchanged configs.
				case 45:
				case 49:
				case 50:
				case 51:
					// Returns the shared builder with all three fresh default configs unchanged.
					return builder;
			}
		}
    }
}

/*
 * Adds a card gamble ("double") round to a video slot. After a spin with a plain win, OnEnterState
 * enables the double button. Pressing it, or an unfinished gamble reported at Init, requests the
 * gamble from the game service and builds an overlay with red, black, four suit and collect
 * buttons. The overlay shows the bank and its x2 color and x4 suit payouts. Each pick sends a spin
 * request, and the returned card is animated through scene state machines: a win re-enables the
 * buttons, while a loss ends the round. Collect plays a disappear animation, tears the overlay
 * down, credits the last balance and restores the main controls. Per-round scene, content and
 * sound resources are released in DestroyDouble.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;

using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.Input;
using Evtero.Events;
using Evtero.Actions;
using Evtero.States;
using Evtero.SceneV2.Widgets;
using Evtero.SceneV2.Resource;
using Evtero.Content;

using Slots.Common;
using ValvoRix.Infrastructure.Sound;
using Slots.Common.Utils;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Helpers;
using Slots.Common.DeviceInfo;

using Plugin.Common;

namespace Plugin.VideoSlot
{
    public class VideoSlotWithDoubleGame : VideoSlotPlugin
    {
        public VideoSlotWithDoubleGame(int subGameId, GameService gameService, UserSettings userSettings, GameSession gameSession,  bool isLoadingSceneV2 = true) : base(subGameId, gameService, userSettings, gameSession, isLoadingSceneV2)
        { }

        /// <summary>
        /// Wires the footer's double_button after the base setup; the button starts disabled until
        /// OnEnterState finds a qualifying win.
        /// </summary>
        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            m_btnDouble = m_footer.Scene.FindById<Button>((Evtero.FastString)"double_button");

            m_btnDouble.Clicked += StartDouble;

            Utils.EnableControl(m_btnDouble, false);
        }

        /// <summary>
        /// When the start response sets userDON, the gamble is resumed at once. m_isDoubleRecovery
        /// makes OnEnterState skip base state handling and skips subtracting the stake in
        /// OnDoubleStartResult.
        /// </summary>
        protected override void Init(StartGameResponse config)
        {
            base.Init(config);

            if(config.userDON)
            {
                m_isDoubleRecovery = true;
                StartDouble();
            }
        }

        /// <summary>
        /// Disables the main controls and clears drawn lines before asking for the gamble through
        /// _requestFacade.CallAndRepeatWhileFails; cancellation is swallowed.
        /// </summary>
        private async void StartDouble()
        {
            EnableControls(false);

            m_slot.ClearLines();

            try
            {
                var res = await _requestFacade.CallAndRepeatWhileFails(() => _gameService.StartDonGameAsync(GameId, m_subGameId), CancellationToken);

                OnDoubleStartResult(res);
            }
            catch (OperationCanceledException) { /* Do nothing when double cancelled */ }
        }

        /// <summary>
        /// Builds and shows the gamble overlay from the start response.
        /// </summary>
        private void OnDoubleStartResult(UserDonResponse result)
        {
            // Without gamble info there is nothing to show, so the main controls come back.
            if(result.userDONInfo == null)
            {
                m_isDoubleRecovery = false;
                EnableControls(true);
                return;
            }

            // A separate sound manager in the MiniGame state loads the double sounds from the
            // common package and starts the background track.
            m_doubleSoundManager = BaseSoundManager.Manager(m_game, ValvoRix.Infrastructure.State.StateType.MiniGame, new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/sounds/double"));
            m_doubleSoundManager.Play("bg_music", true, false);

            var doubleScene = BuildDoubleScene();

            // The fader is added first and the gamble scene second. OnDoubleCollectResult takes
            // the scene from Components.All[1], so it depends on this order.
            m_sceneDouble = new SceneObject(m_game, m_contentManager);
            m_sceneDouble.Model.Size = doubleScene.Model.Size;
            DimSceneV2(m_sceneDouble);
            m_sceneDouble.AddChild(doubleScene);
            m_sceneDouble.DrawOrder = 1000;

            m_scene.AddChild(m_sceneDouble);

            // The balance is the amount being gambled. On a fresh start its integer part is taken
            // off the shown points, e.g. 250.7 gives FirePointsChanged(-250); on recovery this is
            // skipped.
            var balance = result.userDONInfo.balance;

            m_lastDoubleBalance = balance;

            if(!m_isDoubleRecovery)
            {
                int intBalance = (int)balance;
                FirePointsChanged(-intBalance);
            }

            UpdateDoubleBalance(balance);
            // Fills the history row with the cards drawn so far, which matters when resuming a
            // gamble.
            ShowPreviousCards(result.userDONInfo.cards);
        }

        void DimSceneV2(SceneObject container)
        {
            FadeSceneObject fader = new FadeSceneObject(m_game, m_contentManager, 0.5f);
            container.AddChild(fader);
        }

        /// <summary>
        /// Loads the gamble scene through a composite content manager kept in
        /// m_contentManagerDouble, which DestroyDouble disposes. It then registers every button in
        /// m_doubleControls, caches the three payout labels and logs the build time.
        /// </summary>
        private SceneObject BuildDoubleScene()
        {
            Stopwatch watch = new Stopwatch();

            watch.Start();

            var game = m_game;

            m_contentManagerDouble = CompositeContentManager.Build(game, m_contentManager, this.GetPackageName());
            var sceneBuilder = new SceneBuilder(m_game, m_contentManagerDouble);

            var def = m_contentManagerDouble.Load<SceneResource>("slot/double/scene.object", null);
            var scene = sceneBuilder.BuildSceneObject<SceneObject>((Evtero.FastString)"root", def);

            Utils.BuildButton(scene, (Action)null, false);

            // Red button
            var red = scene.FindById<AbstractButton>("red");

            // Color picks send colors=true with 1 for red and 0 for black; suit picks send
            // colors=false with 0-3.
            red.TouchUp += (b, t1, t2) => OnDoubleSelection(1, true);
            m_doubleControls.Add(red);

            // Centers the scene horizontally in device coordinates and keeps Y, e.g. width 1280,
            // left 0 and scene 800 give X = 240.
            scene.Model.Position = new Vector2D((m_game.GraphicsDevice.CoordinateSystem.Width - scene.Model.Size.Width) * 0.5f + m_game.GraphicsDevice.CoordinateSystem.Left, scene.Model.Position.Y);

            // Black button
            var black = scene.FindById<AbstractButton>("black");

            black.TouchUp += (b, t1, t2) => OnDoubleSelection(0, true);
            m_doubleControls.Add(black);

            // Collect button
            var collect = scene.FindById<AbstractButton>("collect");

            // All gamble buttons are disabled first so no pick can start while the collect request
            // runs.
            collect.TouchUp += (b, t1, t2) =>
            {
                EnableDoubleControls(false);
                OnDoubleCollect();
            };
            m_doubleControls.Add(collect);

            for (int i = 0; i < 4; ++i)
            {
                var button = scene.FindById<AbstractButton>("button" + i);

                // Copies the loop index so each handler captures its own suit number instead of
                // the shared i.
                int selection = i;

                button.TouchUp += (b, t1, t2) => OnDoubleSelection(selection, false);
                m_doubleControls.Add(button);
            }

            // Labels
            m_textDoubleBank = scene.FindById<TextSceneObject>("bank");
            m_textDoubleColorWin = scene.FindById<TextSceneObject>("color_wins");
            m_textDoubleSuitWin = scene.FindById<TextSceneObject>("suit_wins");

            watch.Stop();

            Log.Debug("BuildDoubleScene = " + watch.Elapsed);

            return scene;
        }

        /// <summary>
        /// Animates one pick. The last card in the response is played on the big card; the history
        /// and bank update when that state's enter action begins. When the action is done, the
        /// result is shown.
        /// </summary>
        private void OnDoubleResult(UserDonResponse result)
        {
            var cards = result.userDONInfo.cards;
            var balance = result.userDONInfo.balance;

            // Any nonzero balance counts as a win; zero means the bank was lost.
            bool won = Math.Abs(balance) > 0.0;

            m_lastDoubleBalance = balance;

            var lastCard = BuildCard(cards[cards.Count - 1]);

            var bigCard = m_sceneDouble.FindById<SceneObject>("big_card");
            var win = m_sceneDouble.FindById<SceneObject>("win");

            // The state id joins rank and suit, e.g. card 22 gives card_11_spades.
            var cardState = bigCard.StateMachine.FindStateById<State>("card_" + lastCard.Id + '_' + lastCard.Suit);

            // Flip card event
            Utils.SubscribeFireOnceEvent(
                a => cardState.EnterAction.Beginning += a,
                a => cardState.EnterAction.Beginning -= a,
                () =>
                {
                    m_doubleSoundManager.Play("flipcard", false, false);
                    ShowPreviousCards(cards);
                    UpdateDoubleBalance(balance);
                });

            // Show win or lose event
            Utils.SubscribeFireOnceEvent(
                a => cardState.EnterAction.Done += a,
                a => cardState.EnterAction.Done -= a,
                () =>
                {
                    // On a win, the win banner plays, and when it ends the big card is cleared and
                    // the buttons are re-enabled for another pick.
                    if (won)
                    {
                        m_doubleSoundManager.Play("item_win", false, false);

                        var winState = win.StateMachine.FindStateById<State>("win");

                        Utils.SubscribeFireOnceEvent(
                            a => winState.EnterAction.Done += a,
                            a => winState.EnterAction.Done -= a,
                            () =>
                            {
                                bigCard.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("empty_state"));
                                EnableDoubleControls(true);
                            });

                        // Resetting to empty_state first lets the win state be entered again on
                        // consecutive wins.
                        win.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("empty_state"));
                        win.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("win"));
                    }
                    else
                    {
                        m_doubleSoundManager.Play("item_lose", false, false);
                        // A loss ends the round through the collect teardown; the balance is zero,
                        // so no money is added.
                        OnDoubleCollectResult(result);
                    }
                });

            // Posted last so both once-only handlers above are attached before the animation can
            // begin.
            bigCard.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>(cardState.Id));
        }

        /// <summary>
        /// Builds one mini card per drawn card into slots mini_card_0, mini_card_1 and so on; the
        /// scene needs a slot for every index, and null input does nothing.
        /// </summary>
        void ShowPreviousCards(List<int> cards)
        {
            if(cards == null) return;

            var sceneBuilder = new SceneBuilder(m_game, m_contentManagerDouble);
            var def = m_contentManagerDouble.Load<SceneResource>("slot/double/mini_card.object", null);
            
            for (int i = 0; i < cards.Count; i++ )
            {
                var card = BuildCard( cards[i] );
                var parent = m_sceneDouble.FindById<SceneObject>("mini_card_" + i);
                
                var prevCard = sceneBuilder.BuildSceneObject<SceneObject>((Evtero.FastString)"root", def);
                prevCard.Initialize();
                // Zeroed so each card sits exactly at its slot's origin.
                prevCard.Model.Origin = Vector2D.Zero;
                prevCard.Model.Position = Vector2D.Zero;

                parent.AddChild(prevCard);

                prevCard.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("card_" + card.Id + '_' + card.Suit));
            }
        }

        /// <summary>
        /// Sets m_isDoubleCollecting so later collects are ignored, then plays scene_disappear; all
        /// teardown waits for that animation's Done.
        /// </summary>
        private void OnDoubleCollectResult(UserDonResponse result)
        {
            m_isDoubleCollecting = true;
            var splashComp = (SceneObject)m_sceneDouble.Components.All[1];

            var disappear = splashComp.StateMachine.FindStateById<State>("scene_disappear");

            disappear.EnterAction.Done += () =>
            {
                // Removes and destroys the overlay, restores the main controls and leaves recovery
                // mode; the double button stays off because the win is collected.
                Scene.RemoveChild(m_sceneDouble, Evtero.ComponentRemoveMode.Normal);
                DestroyDouble();
                EnableControls(true);
                m_isDoubleRecovery = false;
                Utils.EnableControl(m_btnDouble, false);
                m_doubleEnabled = false;

                var balance = m_lastDoubleBalance;

                // The footer shows the truncated balance, e.g. 499.9 shows 499, and the same
                // integer is credited only when nonzero.
                m_footer.SetWin((int)balance);

                if(Math.Abs(balance) > 0.0)
                {
                    AddMoney((int)balance);
                }

                // If the spin before the gamble awarded free spins or gift free spins, play
                // continues into the free-spin state.
                if(IsFreeSpins(m_spinResult) || m_spinResult.giftFreeSpins > 0)
                {
                    SwitchToState(VideoSlotPluginState.FreeSpin);
                }
            };

            splashComp.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("scene_disappear"));
        }

        /// <summary>
        /// Gamble resources are released before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            DestroyDouble();

            base.Destroy ();
        }

        /// <summary>
        /// Each resource is null-checked and cleared, so it can run when no gamble opened or run
        /// twice, as collect followed by Destroy does.
        /// </summary>
        void DestroyDouble()
        {
            m_doubleControls.Clear();
            m_isDoubleCollecting = false;

            if(m_sceneDouble != null)
            {
                m_sceneDouble.Dispose();
                m_sceneDouble = null;
            }

            if(m_contentManagerDouble != null)
            {
                m_contentManagerDouble.Dispose();
                m_contentManagerDouble = null;
            }

            if(m_doubleSoundManager != null)
            {
                m_doubleSoundManager.Dispose();
                m_doubleSoundManager = null;
            }
        }

        /// <summary>
        /// The double button is shown only while m_doubleEnabled holds, so re-enabling controls
        /// never offers a gamble without a qualifying win.
        /// </summary>
        protected override void EnableControls(bool enable)
        {
            base.EnableControls(enable);
            Utils.EnableControl(m_btnDouble, enable && m_doubleEnabled);
        }

        /// <summary>
        /// Toggles touch and posts up or dis so each button's look matches; the cast requires each
        /// registered button to be a SceneObject.
        /// </summary>
        void EnableDoubleControls(bool enable)
        {
            foreach(var btn in m_doubleControls)
            {
                var m = (SceneObject)btn;
                m.IsTouchable = enable;
                m.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>(enable ? "up" : "dis"));
            }
        }

        /// <summary>
        /// On Start the gamble is offered only for a nonzero win without bonus or free spins, e.g.
        /// winAmount 40 with totalFreeSpins 0 enables it.
        /// </summary>
        protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            if(videoSlotPluginState == VideoSlotPluginState.Start)
            {
                var res = m_spinResult;

                if(Math.Abs(res.winAmount) > 0.0 && !res.bonus && !IsFreeSpins(res) && res.totalFreeSpins == 0)
                {
                    Utils.EnableControl(m_btnDouble, true);
                    m_doubleEnabled = true;
                }
                else
                {
                    m_doubleEnabled = false;
                }
            }

            // UI is in Double mode. Don't enter free spins state
            if(m_isDoubleRecovery)
            {
                m_footer.SetFreeSpinMode(false);
                return;
            }

            base.OnEnterState(videoSlotPluginState);
        }

        /// <summary>
        /// Color payout is double and suit payout four times the bank, e.g. bank 150 shows 300 and
        /// 600; each label is scaled by Utils.GetScale for its value.
        /// </summary>
        void UpdateDoubleBalance(double balance)
        {
            m_textDoubleBank.Text = balance.StringSeparatedByCommaFromNumber();
            m_textDoubleBank.Model.Scale = Utils.GetScale(balance);

            m_textDoubleColorWin.Text = (balance * 2.0).StringSeparatedByCommaFromNumber();
            m_textDoubleColorWin.Model.Scale = Utils.GetScale(balance * 2.0);

            m_textDoubleSuitWin.Text = (balance * 4.0).StringSeparatedByCommaFromNumber();
            m_textDoubleSuitWin.Model.Scale = Utils.GetScale(balance * 4.0);
        }

        /// <summary>
        /// The flag is set before the await, so a second call from the button or back navigation
        /// returns at once while the request runs.
        /// </summary>
        private async void OnDoubleCollect()
        {
            if(m_isDoubleCollecting) return;
            m_isDoubleCollecting = true;

            try
            {
                var res = await _gameService.DonCollectAsync(GameId, m_subGameId).WithCancellation(CancellationToken);

                OnDoubleCollectResult(res);
            }
            catch (OperationCanceledException) { /* Collect may run again when double cancelled */ m_isDoubleCollecting = false; }
            catch (Exception e)
            {
                // A failed collect leaves the gamble open, so collect may run again.
                m_isDoubleCollecting = false;
                EnableDoubleControls(true);
                Log.Debug("Error with double collect", e);
            }
        }

        /// <summary>
        /// Buttons stay disabled until the OnDoubleResult animation re-enables them or the round
        /// ends.
        /// </summary>
        private async void OnDoubleSelection(int selection, bool colors)
        {
            EnableDoubleControls(false);
            m_doubleSoundManager.Play("item", false, false);

            try
            {
                var res = await _gameService.DonSpinAsync(selection, colors, GameId, m_subGameId, ApiRequest.Cheat.Empty).WithCancellation(CancellationToken);

                OnDoubleResult(res);
            }
            catch (OperationCanceledException) { /* Do nothing when double cancelled */ }
        }

        /// <summary>
        /// Back while the overlay is attached collects the gamble and consumes the navigation;
        /// otherwise the base decides.
        /// </summary>
        public override bool OnNavigateBack()
        {
            if(m_sceneDouble != null && m_sceneDouble.Parent != null)
            {
                OnDoubleCollect();
                return true;
            }

            return base.OnNavigateBack();
        }

        Card BuildCard(int rawCardNum)
        {
            string suit = null;

            // Cards 0-51 form four suits of 13; rank values 0-12 become 2-14 (jack 11 to ace 14),
            // e.g. 22 gives suit 1 ("spades") and id 11.
            int id = rawCardNum % 13 + 2;

            // Values outside 0-51 leave suit null.
            switch(rawCardNum / 13)
            {
                case 0: suit = "trefs"; break;
                case 1: suit = "spades"; break;
                case 2: suit = "diamonds"; break;
                case 3: suit = "hearts"; break;
            }

            return new Card(id, suit);
        }

        /// <summary>
        /// Overlay container, set from a successful start until DestroyDouble.
        /// </summary>
        private SceneObject m_sceneDouble;
        /// <summary>
        /// Every gamble button, toggled together by EnableDoubleControls and cleared on teardown.
        /// </summary>
        private readonly List<AbstractButton> m_doubleControls = new List<AbstractButton>();

        private IContentManager m_contentManagerDouble;
        private ISoundManager m_doubleSoundManager;
        private TextSceneObject m_textDoubleBank;
        private TextSceneObject m_textDoubleColorWin;
        private TextSceneObject m_textDoubleSuitWin;
        /// <summary>
        /// Balance from the latest start or pick response; credited on collect.
        /// </summary>
        private double m_lastDoubleBalance;
        /// <summary>
        /// True while resuming a gamble found at Init; blocks base handling in OnEnterState.
        /// </summary>
        private bool m_isDoubleRecovery;
        /// <summary>
        /// Set when a collect starts; reset on failure or in DestroyDouble.
        /// </summary>
        private bool m_isDoubleCollecting;
        private Button m_btnDouble;

        /// <summary>
        /// Whether the last spin qualifies for a gamble; gates the double button in EnableControls.
        /// </summary>
        private bool m_doubleEnabled;
    }

    /// <summary>
    /// Rank 2-14 and suit name produced by BuildCard; read-only from outside.
    /// </summary>
    public class Card
    {
        public int Id { get; private set; }
        public string Suit { get; private set; }

        public Card(int id, string suit)
        {
            Id = id;
            Suit = suit;
        }
    }
}

/*
 * Adds a card gamble round to video slot 7, offered after a plain winning spin and reopened at
 * start-up when the start config sets userDON. The footer button, or Init during recovery, runs
 * StartDouble, whose server reply goes to OnDoubleStartResult; that builds the gamble scene, takes
 * the bank out of the shown points outside recovery, and wires seven buttons. Each pick goes
 * through OnDoubleSelection to OnDoubleResult, which animates the drawn card and then either
 * re-enables the picks on a nonzero bank or closes after a loss. Collect, back navigation and a
 * loss all end in OnDoubleCollectResult, which tears the scene down through DestroyDouble, credits
 * the bank when allowed and resumes free spins. Card animations are kept in m_activators until
 * their Done fires.
 */
namespace Plugin.VideoSlot {
    using ValvoRix.Infrastructure.Sound;
    using ValvoRix.Infrastructure.State;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.Scene.Resource;
    using Evtero.Scene.Widgets;
    using Newtonsoft.Json.Linq;
    using Plugin.Common;
    using Slots.Common;
    using Slots.Common.Helpers;
    using Slots.Common.Plugin;
    using Slots.Common.Plugin.Model;
    using System;
    using System.Collections.Generic;

    public class VideoSlot7 : VideoSlotPlugin
    {
        /// <summary>
        /// Prefix for every gamble asset: tweens, the scene, card sprites and sounds.
        /// </summary>
        private const string DOUBLE_PATH = "slot/double/";

        /// <summary>
        /// True only after a Spin state whose result qualifies for the gamble; EnableControls ANDs
        /// it into the footer button state.
        /// </summary>
        private bool m_doubleEnabled;
        /// <summary>
        /// Set when the gamble is reopened from Init; it stops the point deduction in
        /// OnDoubleStartResult and keeps slot controls off in OnEnterState.
        /// </summary>
        private bool m_isDoubleRecovery;
        private Evtero.SceneV2.Widgets.Button m_btnDouble;
        private IContentManager m_contentManagerDouble;
        private ISoundManager m_doubleSoundManager;
        /// <summary>
        /// OnDoubleCollectResult shows and credits this value.
        /// </summary>
        private double m_lastDoubleBalance; // last balance after Double
        private SceneObject m_sceneDouble;
        private SceneObject m_textDoubleWinMsg;

        // DOUBLE CACHE

        private Button m_btnDoubleCollect;
        private SceneObject m_cardBackSprite;
        private SceneObject m_mainCardPlaceholder;
        /// <summary>
        /// Capacity matches the buttons added in BuildDoubleScene: collect, red, black and four
        /// suits.
        /// </summary>
        private readonly List<Button> m_doubleControls = new List<Button>(7);

        /// <summary>
        /// The six small slots for earlier cards, filled from scene ids card2 to card7.
        /// </summary>
        private SceneObject[] m_prevCardsPlaceholders;

        private TextSceneObject m_textDoubleBank;
        private TextSceneObject m_textDoubleColorWin;
        private TextSceneObject m_textDoubleSuitWin;
        private SceneObject m_textDoubleWin;

        /// <summary>
        /// Small card height divided by main card height; BuildCard scales small cards by it.
        /// </summary>
        private float m_smallToBigCardRatio;

        /// <summary>
        /// Created on first use; holds each started animation until it completes.
        /// </summary>
        private List<ActionActivator> m_activators;
        private ActionBuilder m_actionBuilder;

        private Animation m_animCardAppear;
        private Animation m_animCardBackRotate;
        private Animation m_animCardFaceRotate;
        private Animation m_animDoubleWinAppear;
        private Animation m_animDisappear;

        public VideoSlot7(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession)
            : base(7, gameService, userSettings, gameSession, false) { }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            // The base builds m_footer and m_contentManager, so both are usable only after this
            // call.
            base.Create(game, commonContentManager);
            var button = m_footer.Scene.FindById<Evtero.SceneV2.Widgets.Button>("double_button");
            m_btnDouble = button;
            button.Clicked += StartDouble;
            // The button stays off until OnEnterState sees a qualifying spin.
            button.EnableControl(false);

            IContentManager cm = m_contentManager;

            // Each tween file yields an array, and only its first animation is kept.
            m_animCardAppear = cm.Load<Animation[]>(DOUBLE_PATH + "card_appear.tween")[0];
            m_animCardBackRotate = cm.Load<Animation[]>(DOUBLE_PATH + "card_back_rotate.tween")[0];
            m_animCardFaceRotate = cm.Load<Animation[]>(DOUBLE_PATH + "card_rotate.tween")[0];
            m_animDoubleWinAppear = cm.Load<Animation[]>(DOUBLE_PATH + "win_appear.tween")[0];
            m_animDisappear = cm.Load<Animation[]>(DOUBLE_PATH + "disappear.tween")[0];

            m_actionBuilder = new ActionBuilder();
        }

        protected override Footer CreateFooter(SlotsGame game, SceneObject slotScene, IContentManager cm)
        {
            var fr = new Footer(game, cm, true);
            // On iPad the contest object is drawn one step above the footer scene.
            if (Utils.IsIPad)
                ContestSceneObject.DrawOrder = fr.Scene.DrawOrder + 1;
            return fr;
        }

        protected override void Init(StartGameResponse config)
        {
            base.Init(config);
            if (config.userDON)
            {
                // The flag is set before StartDouble runs so OnDoubleStartResult treats the reply
                // as a recovery.
                m_isDoubleRecovery = true;
                m_game.MarshalAsync(StartDouble);
            }
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new SlotCustomLines(game, commonContentManager, "slot/lines_config35.json");
        }

        /// <summary>
        /// Empty body so the base adjustment does not run.
        /// </summary>
        protected override void FixSlotPositionForIpad(Slot slot)
        {
        }

        /// <summary>
        /// Disposes the scene, its content manager and its sound manager, nulling each so a
        /// repeated call does nothing.
        /// </summary>
        private void DestroyDouble()
        {
            if (m_sceneDouble != null)
            {
                m_sceneDouble.Dispose();
                m_sceneDouble = null;
            }

            if (m_contentManagerDouble != null)
            {
                m_contentManagerDouble.Dispose();
                m_contentManagerDouble = null;
            }

            if (m_doubleSoundManager != null)
            {
                m_doubleSoundManager.Dispose();
                m_doubleSoundManager = null;
            }
        }

        public override void Destroy()
        {
            DestroyDouble();
            base.Destroy();
        }

        protected override void EnableControls(bool enable)
        {
            base.EnableControls(enable);
            // The double button is on only when controls are being enabled and the last spin
            // qualified.
            m_btnDouble.EnableControl(enable && m_doubleEnabled);
        }

        protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            if (videoSlotPluginState == VideoSlotPluginState.Spin)
            {
                SpinResult data = m_spinResult;
                // True for any nonzero win, negative included.
                bool isNonNegativeWin = Math.Abs(data.winAmount) > 0;
                bool isNotBonusGame = !data.bonus && !IsFreeSpins(data);
                bool isNotGoingFreeSpins = data.totalFreeSpins == 0;

                // All three must hold; for example a win of 50 with no bonus and totalFreeSpins of
                // 0 enables the button, while the same win with a bonus clears the flag.
                if (isNonNegativeWin && isNotBonusGame && isNotGoingFreeSpins)
                {
                    m_btnDouble.EnableControl(true);
                    m_doubleEnabled = true;
                }
                else m_doubleEnabled = false;
            }

            if (m_isDoubleRecovery)
            {
                // While recovering into free spins the base state handling is skipped and the
                // footer leaves free-spin mode, so the gamble can finish before free spins resume.
                if (IsFreeSpins(m_spinResult) || m_spinResult.giftFreeSpins > 0)
                {
                    if (m_footer == null) return;
                    m_footer.SetFreeSpinMode(false);
                    return;
                }
            }

            base.OnEnterState(videoSlotPluginState);

            if (m_isDoubleRecovery)
            {
                // Recovery keeps the slot locked after the base state logic, because the gamble
                // scene is about to cover it.
                EnableControls(false);
            }
        }

        private SceneObject BuildDoubleScene()
        {
            SlotsGame game = m_game;

            var sceneBuilder = new SceneBuilder();
            // Stored in the field before the scene is built so BuildCard can load sprites from it
            // and DestroyDouble can dispose it.
            IContentManager packageContentManager = CompositeContentManager.Build(game, m_contentManager, this.GetPackageName());
            m_contentManagerDouble = packageContentManager;
            SceneObject sceneDouble = sceneBuilder.BuildScene(game, packageContentManager, packageContentManager.Load<SceneResource>(DOUBLE_PATH + "scene.object"));

            m_textDoubleWinMsg = sceneDouble.FindById<SceneObject>("win.textsprite");
            m_textDoubleWinMsg.SetVisibility(false);

            m_btnDoubleCollect = sceneDouble.FindById<Button>("collect.button");
            // Picks are disabled first so no selection reaches the server while the collect is
            // running.
            m_btnDoubleCollect.Up += (b, t1, t2) =>
            {
                EnableDoubleControls(false);
                OnDoubleCollect();
            };
            m_doubleControls.Add(m_btnDoubleCollect);

            Button red = sceneDouble.FindById<Button>("red.button");
            // Red sends selection 1 and black sends 0, both as a colour bet; suits send 0 to 3 as
            // non-colour bets.
            red.Up += (b, t1, t2) => OnDoubleSelection(1, true);
            m_doubleControls.Add(red);

            Button black = sceneDouble.FindById<Button>("black.button");
            black.Up += (b, t1, t2) => OnDoubleSelection(0, true);
            m_doubleControls.Add(black);

            for (int i = 1; i <= 4; i++)
            {
                Button suit = sceneDouble.FindById<Button>(string.Format("suit{0}.button", i));
                // Copied into a per-iteration local because the loop variable is shared, so
                // without it every suit would send 4.
                int selection = i - 1;
                suit.Up += (b, t1, t2) => OnDoubleSelection(selection, false);
                m_doubleControls.Add(suit);
            }

            m_cardBackSprite = sceneDouble.FindById<SceneObject>("shirt.sprite");
            m_mainCardPlaceholder = sceneDouble.FindById<SceneObject>(string.Format("card{0}.placeholder", 1));
            m_prevCardsPlaceholders = new SceneObject[6];
            for (int i = 0; i < 6; i++)
            {
                m_prevCardsPlaceholders[i] = sceneDouble.FindById<SceneObject>(string.Format("card{0}.placeholder", i + 2));
            }
            // Example: a 60-unit small slot over a 120-unit main slot gives 0.5.
            m_smallToBigCardRatio = m_prevCardsPlaceholders[0].Model.Size.Height / (float)m_mainCardPlaceholder.Model.Size.Height;

            m_textDoubleBank = sceneDouble.FindById<TextSceneObject>("bank.text");
            m_textDoubleColorWin = sceneDouble.FindById<TextSceneObject>("color.text");
            m_textDoubleSuitWin = sceneDouble.FindById<TextSceneObject>("suit.text");
            // Looks up the same id as m_textDoubleWinMsg; OnDoubleResult animates this reference.
            m_textDoubleWin = sceneDouble.FindById<SceneObject>("win.textsprite");
            m_textDoubleWin.SetVisibility(false);

            return sceneDouble;
        }

        private void ShowPreviousCards(List<int> cards)
        {
            // A null list leaves the current small cards untouched.
            if (cards == null) return;

            // Only the first six cards are shown; cards[0] goes into card2, cards[1] into card3
            // and so on.
            int count = Math.Min(cards.Count, m_prevCardsPlaceholders.Length);
            var anims = new List<AbstractIntervalAction>(count);

            for (int i = 0; i < count; i++)
            {
                SceneObject placeholder = m_prevCardsPlaceholders[i];

                // Old cards are removed first so each refresh leaves one card per slot.
                placeholder.RemoveAllChildren();
                SpriteSceneObject card = BuildCard(cards[i], true);
                card.SetVisibility(false);
                placeholder.AddChild(card);
                AbstractIntervalAction anim = card.BuildAction(m_animCardAppear, m_actionBuilder, m_game);
                // The card is hidden until its appear animation begins, so it does not show at
                // rest before animating.
                anim.Beginning += () => card.SetVisibility(true);
                anims.Add(anim);
            }

            // All appear animations run in parallel as one activator.
            AddActivator(new ActionActivator(m_game, new ParallelAction(anims)), true);
        }

        /// <param name="rawCardNum">[0; 51]</param>
        private SpriteSceneObject BuildCard(int rawCardNum, bool small)
        {
            // empty number and suit
            string strNum = null;
            string strSuit = null;

            // Precondition: rawCardNum in 0 to 51, since a quotient of 4 or more leaves strSuit
            // null and string.Format then throws. Example: 22 gives rank index 9, so "j", and suit
            // index 1, so slot/double/_i_pj.spr.
            var num = rawCardNum % 13;
            if (num < 9)
            {
                // from 2 to 10
                strNum = (num + 2) + "";
            }
            else
            {
                switch (num)
                {
                    case 9:
                        strNum = "j";
                        break;
                    case 10:
                        strNum = "q";
                        break;
                    case 11:
                        strNum = "k";
                        break;
                    case 12:
                        strNum = "a";
                        break;
                }
            }

            switch (rawCardNum / 13)
            {
                case 0:
                    strSuit = "_i_t{0}.spr";
                    break;
                case 1:
                    strSuit = "_i_p{0}.spr";
                    break;
                case 2:
                    strSuit = "_i_b{0}.spr";
                    break;
                case 3:
                    strSuit = "_i_ch{0}.spr";
                    break;
            }

            var sprite = new SpriteSceneObject(m_game, m_contentManagerDouble, DOUBLE_PATH + string.Format(strSuit, strNum));

            // Small cards are shrunk uniformly to fit the earlier-card slots.
            if (small) sprite.Model.Scale = new Vector2D(m_smallToBigCardRatio, m_smallToBigCardRatio);

            return sprite;
        }

        private async void StartDouble()
        {
            // Slot controls and paylines are cleared before the server call, so nothing can start
            // while the request is open.
            EnableControls(false);
            m_slot.ClearLines();
            try
            {
                // The start request is retried until it succeeds or CancellationToken fires;
                // cancellation is swallowed and nothing further runs.
                var response = await _requestFacade.CallAndRepeatWhileFails(() => _gameService.StartDonGameAsync(GameId, m_subGameId), CancellationToken);
                OnDoubleStartResult(response);
            }
            catch (OperationCanceledException) { }
        }

        private async void OnDoubleSelection(int selection, bool colors)
        {
            // Picks stay off until OnDoubleResult re-enables them after a win.
            EnableDoubleControls(false);
            m_doubleSoundManager.Play("item");
            try
            {
                var response = await _gameService.DonSpinAsync(selection, colors, GameId, m_subGameId).WithCancellation(CancellationToken);
                OnDoubleResult(response);
            }
            catch (OperationCanceledException)
            {
                // On cancellation the picks stay disabled and the window stays open.
                return;
            }
            catch (Slots.Common.Exceptions.SessionLostException e)
            {
                VideoSlotPlugin.Log.Debug("Error with collect coins in VSP7 {0}", e.InnerException);
                // A lost session closes the window without crediting the bank.
                OnDoubleCollectResult(false);
            }
        }

        /// <summary>
        /// The finally block always closes the gamble window. Coins are added only when the server
        /// call completed. On cancellation, session loss or any other failure the window closes
        /// without crediting the bank locally.
        /// </summary>
        private async void OnDoubleCollect()
        {
            // Stays true only on the success path; each catch clears it before the finally runs.
            bool isNeedAddCoins = true;
            try
            {
                await _gameService.DonCollectAsync(GameId, m_subGameId).WithCancellation(CancellationToken);
                // The return still runs the finally, which credits the bank.
                return;
            }
            catch (OperationCanceledException)
            {
                isNeedAddCoins = false;
                return;
            }
            catch (Slots.Common.Exceptions.SessionLostException e)
            {
                isNeedAddCoins = false;
                VideoSlotPlugin.Log.Debug("Error with collect coins in VSP7 {0}", e.InnerException);
                return;
            }
            catch (Exception e)
            {
                isNeedAddCoins = false;
                VideoSlotPlugin.Log.Debug("Error with collect coins in VSP7 {0}", e);
                return;
            }
            finally
            {
                OnDoubleCollectResult(isNeedAddCoins);
            }
        }

        public override bool OnNavigateBack()
        {
            // With the gamble window attached, back acts as collect and the navigation is
            // consumed.
            if (m_sceneDouble != null && m_sceneDouble.Parent != null)
            {
                EnableDoubleControls(false);
                OnDoubleCollect();
                return true;
            }

            return base.OnNavigateBack();
        }

        private void OnDoubleStartResult(UserDonResponse result)
        {
            // A reply arriving after disposal is ignored.
            if (IsDisposed) return;

            // A null info means there is nothing to gamble or resume. The recovery flag is dropped
            // and no scene is built, so the slot controls come back.
            if (result.userDONInfo == null)
            {
                m_isDoubleRecovery = false;
                EnableControls(true);
                return;
            }

            // The sound manager is created per gamble round and disposed by DestroyDouble.
            m_doubleSoundManager = BaseSoundManager.Manager(m_game, StateType.MiniGame, new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", DOUBLE_PATH + "sounds"));
            m_doubleSoundManager.Play("bg_music", true);

            SceneObject scene = BuildDoubleScene();
            m_sceneDouble = scene;
            var container = scene.Components.All[0] as SceneObject;
            // Only the horizontal origin of the first component is reset; the vertical one is
            // kept.
            container.Model.Origin = new Vector2D(0, container.Model.Origin.Y);
            Utils.CenterScene(scene, m_game);
            Utils.FixSlotCoordinateSystemPosition(scene);
            // Turns the container into a button with no handler, presumably so touches on the
            // gamble backdrop do not reach the slot below.
            scene.FindById((FastString)"container").BuildButton(null);
            Scene.AddChild(scene);
            DimScene(scene);

            // balance - records
            double balance = result.userDONInfo.balance;
            m_lastDoubleBalance = balance;
            if (!m_isDoubleRecovery)
            {
                // Truncated to int: a balance of 250.9 takes 250 off the points.
                int money = (int)balance;
                FirePointsChanged(-money);
            }
            UpdateDoubleBalance(balance);
            ShowPreviousCards(result.userDONInfo.cards);
        }

        private void OnDoubleResult(UserDonResponse result)
        {
            if (IsDisposed) return;

            // balance - records
            double balance = result.userDONInfo.balance;
            // Any nonzero bank after the pick counts as a win; zero is a loss.
            bool doubleWins = Math.Abs(balance) > 0;
            m_lastDoubleBalance = balance;

            // The card back's geometry is saved so the rotate tween's changes are undone once it
            // is hidden, ready to reappear when the drawn card leaves.
            Utils.GeometricState prevStateCardBack = m_cardBackSprite.BackupState();
            AbstractIntervalAction actionCardBack = m_cardBackSprite.BuildAction(m_animCardBackRotate, m_actionBuilder, m_game);
            actionCardBack.Done += () =>
            {
                m_cardBackSprite.SetVisibility(false);
                m_cardBackSprite.RestoreState(prevStateCardBack);
            };

            // The newest drawn card is the last entry in cards and is shown full size.
            SpriteSceneObject cardSprite = BuildCard(result.userDONInfo.cards[result.userDONInfo.cards.Count - 1], false);
            cardSprite.SetVisibility(false);
            m_mainCardPlaceholder.AddChild(cardSprite);
            AbstractIntervalAction actionCardMain = cardSprite.BuildAction(m_animCardFaceRotate, m_actionBuilder, m_game);
            actionCardMain.Beginning += () => cardSprite.SetVisibility(true);

            // The back turns first and the face follows; the bank and small cards update only
            // after both finish.
            AbstractIntervalAction actionCardRotate = new SequenceAction(actionCardBack, actionCardMain);
            actionCardRotate.Done += () =>
            {
                UpdateDoubleBalance(balance);
                ShowPreviousCards(result.userDONInfo.cards);
            };
            actionCardRotate.Beginning += () => m_doubleSoundManager.Play("flipcard");

            AbstractIntervalAction actions;
            var delay = new EmptyAction();
            AbstractIntervalAction actionCardDisappear = cardSprite.BuildAction(m_animDisappear, m_actionBuilder, m_game);
            actionCardDisappear.Beginning += () => m_cardBackSprite.SetVisibility(true);
            actionCardDisappear.Done += () => m_mainCardPlaceholder.RemoveChild(cardSprite);

            if (doubleWins)
            {
                // A win keeps the drawn card up for 1000 after the win text, then re-enables the
                // picks.
                delay.Duration = 1000;

                AbstractIntervalAction actionWinAppear = m_textDoubleWin.BuildAction(m_animDoubleWinAppear, m_actionBuilder, m_game);
                actionWinAppear.Beginning += () => m_textDoubleWin.SetVisibility(true);
                actionWinAppear.Done += () => m_textDoubleWin.SetVisibility(false);

                actions = new SequenceAction(
                    actionCardRotate,
                    actionWinAppear,
                    delay,
                    actionCardDisappear);
                actions.Beginning += () => m_doubleSoundManager.Play("general_win");
                actions.Done += () => EnableDoubleControls(true);
            }
            else
            {
                // A loss holds the card for 2000, removes it, then closes the window after a
                // further 2000 delay; with a zero bank nothing is credited.
                delay.Duration = 2000;
                actions = new SequenceAction(
                    actionCardRotate,
                    delay,
                    actionCardDisappear
                    );
                actions.Done += () => Utils.BuildDelayedAction(() => OnDoubleCollectResult(), 2000, m_game.Platform.GameThreadEnvironment.SynchronizationContext, null);
            }

            // Starts at once and is dropped from m_activators when the sequence completes.
            AddActivator(new ActionActivator(m_game, actions), true);
        }

        /// <summary>Close double window and give money to user</summary>
        /// <param name="isCanPointsChange"> is need to add real points</param>
        private void OnDoubleCollectResult(bool isCanPointsChange = true)
        {
            // The null scene check makes a second close, such as a collect after the delayed loss
            // close, do nothing.
            if (IsDisposed || m_sceneDouble == null) return;

            RemoveDimSprite();
            Scene.RemoveChild(m_sceneDouble);
            DestroyDouble(); // remove double scene and its additional components

            // BuildDoubleScene appends to this list, so without clearing it buttons from a
            // disposed scene would pile up.
            m_doubleControls.Clear();
            m_prevCardsPlaceholders = null;
            m_btnDoubleCollect = null;

            m_textDoubleBank = null;
            m_textDoubleColorWin = null;
            m_textDoubleSuitWin = null;
            m_textDoubleWinMsg = null;

            EnableControls(true);
            // EnableControls(true) has just re-enabled the double button from the still-set flag,
            // so it is turned off and the flag cleared afterwards.
            m_btnDouble.EnableControl(false);
            m_doubleEnabled = false;
            m_isDoubleRecovery = false;

            double win = m_lastDoubleBalance;
            // Truncates the bank: 12.7 is shown as 12.
            m_footer.SetWin((int)win);
            if (isCanPointsChange && Math.Abs(win) > 0)
            {
                // Credits only when allowed and the bank is nonzero, so a loss or a failed collect
                // adds nothing.
                AddMoney((int)win);
            }

            // A gamble opened during free spins or gift free spins hands back to the FreeSpin
            // state.
            if (IsFreeSpins(m_spinResult) || m_spinResult.giftFreeSpins > 0)
            {
                // double on free spins - free spins continuation
                SwitchToState(VideoSlotPluginState.FreeSpin);
            }
        }

        /// <summary>Enable/disable all controls in scene double.</summary>
        private void EnableDoubleControls(bool enable)
        {
            foreach (Button control in m_doubleControls)
            {
                // Both flags are set so buttons look disabled and also ignore touches.
                control.Enable = enable;
                control.IsTouchable = enable;
            }
        }

        private void UpdateDoubleBalance(double balance)
        {
            m_textDoubleBank.Text = StringFormater.StringSeparatedByCommaFromNumber(balance);
            if (Utils.IsIPad)
            {
                m_textDoubleBank.FixTextScale();
            }
            else
            {
                // Off iPad the bank text shrinks in steps by size: under 100000 at scale 1, under
                // 10000000 at 0.8, above that 0.7.
                m_textDoubleBank.Model.Scale = GetScaleBig(balance);
            }

            // A colour win pays twice the bank and a suit win four times; a bank of 150 shows 300
            // and 600.
            m_textDoubleColorWin.Text = StringFormater.StringSeparatedByCommaFromNumber(balance * 2);
            if (Utils.IsIPad)
            {
                m_textDoubleColorWin.FixTextScale();
            }
            else
            {
                m_textDoubleColorWin.Model.Scale = GetScaleColor(balance * 2);
            }

            m_textDoubleSuitWin.Text = StringFormater.StringSeparatedByCommaFromNumber(balance * 4);
            if (Utils.IsIPad)
            {
                m_textDoubleSuitWin.FixTextScale();
            }
            else
            {
                m_textDoubleSuitWin.Model.Scale = GetScaleSuit(balance * 4);
            }
        }

        private Vector2D GetScaleSuit(double number)
        {
            // Thresholds are a power of ten higher than for colour: 600 stays at scale 1 while
            // 1500 drops to 0.6.
            if (number < 1e3) return m_textScalesColor[0];
            if (number < 1e4) return m_textScalesColor[1];
            if (number < 1e5) return m_textScalesColor[2];
            if (number < 1e6) return m_textScalesColor[3];
            else return m_textScalesColor[4];
        }

        private Vector2D GetScaleColor(double number)
        {
            // Example with the tables as set: 300 is under 1000, so the second entry, scale 0.6.
            if (number < 1e2) return m_textScalesSuit[0];
            if (number < 1e3) return m_textScalesSuit[1];
            if (number < 1e4) return m_textScalesSuit[2];
            if (number < 1e5) return m_textScalesSuit[3];
            else return m_textScalesSuit[4];
        }

        private Vector2D GetScaleBig(double number)
        {
            if (number < 1e5) return m_textScalesBig[0];
            else if (number < 1e7) return m_textScalesBig[1];
            else return m_textScalesBig[2];
        }

        #region Archeologists
        #region Activators

        /// <summary>
        /// Null activators or ones without an action are ignored; autostart starts only after the
        /// Done handler is attached, so completion is always seen.
        /// </summary>
        protected void AddActivator(ActionActivator actvtr, bool autostart = false)
        {
            if (m_activators == null)
                m_activators = new List<ActionActivator>();

            if (actvtr != null && actvtr.Action != null)
            {
                Action d = null;
                // The handler removes itself from Done, then drops the activator, so m_activators
                // holds only running animations.
                d = () =>
                {
                    actvtr.Action.Done -= d;
                    RemoveActivator(actvtr);
                };
                actvtr.Action.Done += d;
                m_activators.Add(actvtr);

                if (autostart)
                    actvtr.Start();
            }
        }

        private void RemoveActivator(ActionActivator actvtr)
        {
            if (m_activators != null && actvtr != null)
                m_activators.Remove(actvtr);
        }

        #endregion

        private readonly Vector2D[] m_textScalesSuit = new[]
        {
            new Vector2D(1f, 1f),
            new Vector2D(0.6f, 0.6f),
            new Vector2D(0.5f, 0.5f),
            new Vector2D(0.4f, 0.4f),
            new Vector2D(0.3f, 0.3f),
        };

        private readonly Vector2D[] m_textScalesColor = new[]
        {
            new Vector2D(1f, 1f),
            new Vector2D(0.6f, 0.6f),
            new Vector2D(0.5f, 0.5f),
            new Vector2D(0.4f, 0.4f),
            new Vector2D(0.3f, 0.3f),
        };

        private readonly Vector2D[] m_textScalesBig = new[]
        {
            new Vector2D(1f, 1f),
            new Vector2D(0.8f, 0.8f),
            new Vector2D(0.7f, 0.7f),
        };

        #endregion
    }

}

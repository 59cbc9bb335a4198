/*
 * Runs a five-round poker-table bonus game. In each round the user takes one of the active seats,
 * the other seats are filled with players drawn from m_fakePlayersIds, and the per-seat amounts in
 * the server response decide the finishing order. A round passes through OnItemSelected,
 * PressedButton, ShowPlayers and ShowOtherPlayers, then OnSelectionResponse and ShowResults.
 * ShowResults ranks the seats and picks one of seven scripted deals, which ShowdownCommunityCards
 * and PlayerComponents.StartShowdown animate. ShowPlacesAndWins then shows places and either
 * finishes or fades in the next-round button that calls GotoNextRound. m_currRound,
 * m_lastSelection, m_lastResponse and the per-seat PlayerComponents carry state between these
 * steps, and GetButtonIndexForSelection and GetSelectionForButton translate between a position
 * among the round's active seats and one of the six fixed buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common;
using Evtero;
using Evtero.Actions;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.MiniGame
{
    public class MiniGame7 : MiniGamePlugin
    {
        private readonly GameSession _gameSession;
        private readonly IUserAvatarLoader _userAvatarLoader;
        /// <summary>
        /// Text sprites "2roundline" to "5roundline", indexed by round minus 2: round 2 uses slot 0
        /// and round 5 uses slot 3. Round 1 has no message.
        /// </summary>
        private readonly SceneObject[] m_infoPanelMessages = new SceneObject[4];
        private const int ROUNDS_COUNT = 5;
        private const int PLAYERS_COUNT = 6;
        /// <summary>
        /// Table placeholders cart1 to cart5 and their glow sprites, indexed 0..4 by community card
        /// position, the same indices that Hand.communityCardsInvolved holds.
        /// </summary>
        private readonly SceneObject[] m_tableCardsPlaceholders = new SceneObject[5];
        private readonly SceneObject[] m_highlightedTableCards = new SceneObject[5];
        /// <summary>
        /// One entry per seat button, indexed by button index 0..5, not by selection index.
        /// </summary>
        private readonly PlayerComponents[] m_playersComponents = new PlayerComponents[PLAYERS_COUNT];
        /// <summary>
        /// Indexed by player id 0..4, in step with m_playerNames. There is one icon object per id,
        /// and it is reattached to whichever seat that id takes in a round.
        /// </summary>
        private readonly SpriteSceneObject[] m_playerIcons = new SpriteSceneObject[5];
        private readonly string[] m_playerNames = new string[5];
        /// <summary>
        /// Plates for finishing places 0..4. A seat that finishes last gets m_placePlateLost
        /// instead.
        /// </summary>
        private readonly SpriteSceneObject[] m_placesPlates = new SpriteSceneObject[5];
        /// <summary>
        /// Card faces as [suit][rank index], filled by BuildSpriteSuit. Each card value has a
        /// single sprite instance shared by every seat and the table.
        /// </summary>
        private readonly SpriteSceneObject[][] m_cardSprites = new SpriteSceneObject[4][];
        private Button m_btnNextRound;
        private SceneObject m_mainSceneContainer;
        private SceneObject m_textstaticNextRound;
        private TextSceneObject m_textRound;
        private SceneObject m_infoPanelContainer;
        private SceneObject m_scobjChooseHand;
        private SceneObject m_textstaticChooseHand;
        private readonly ActionBuilder m_actionBuilder = new ActionBuilder();
        private SpriteSceneObject m_userpicSprite;
        private SpriteSceneObject m_placePlateLost;
        private SpriteSceneObject m_spriteHighlightedLostBtn;
        private VideoSceneObject m_startVideo;
        private Animation m_animCardAppear;
        private Animation m_animCardBackRotate;
        private Animation m_animCardFaceRotate;
        private Animation m_animCardSlide;
        private Animation m_animCardHighlight;
        private Animation m_animAppear;
        private Animation m_animDisappear;
        private Animation m_animInfoPanelApperar;
        private Animation m_animInfoTextRunning;
        private ActionActivator m_btnsHighlightActvtr;
        private ActionActivator m_InfoTextRunningActvtr;
        private ActionActivator m_5thRoundActvtr;
        private BonusLevelResponse m_lastResponse;
        /// <summary>
        /// Selection index of the user's seat among the round's active seats, not a button index.
        /// It stays -1 until the first pick, and ShowOtherPlayers and the result loops skip this
        /// index.
        /// </summary>
        private int m_lastSelection = -1;
        /// <summary>
        /// Active button indices per round, at index round minus 1, filled in Create. Their lengths
        /// of 6, 5, 4, 3 and 2 give each round's seat count, which sets the number of places and
        /// which place counts as last.
        /// </summary>
        private readonly int[][] m_btnsOfRound = new int[ROUNDS_COUNT][];
        /// <summary>
        /// Pool of ids for the seats not held by the user. ShowPlacesAndWins removes the
        /// last-placed id each round, so the pool size keeps matching the number of other seats: 5
        /// in round 1, 4 in round 2, down to 1 in round 5.
        /// </summary>
        private readonly List<int> m_fakePlayersIds = new List<int>(new[] { 0, 1, 2, 3, 4 });
        /// <summary>
        /// Seven scripted deals. Each holds six hands ordered from place 0 (strongest) to place 5,
        /// plus five community cards.
        /// </summary>
        private HandsCombination[] m_handsCombinations;

        /// <summary>
        /// Keeps the session, which PressedButton reads for the user's first name, and the avatar
        /// loader used by LoadSocialAvatar.
        /// </summary>
        public MiniGame7(GameService gameService, GameSession gameSession, StartParams startParams, IUserAvatarLoader userAvatarLoader) : base(1, 7, gameService, startParams)
        {
            _gameSession = gameSession;
            _userAvatarLoader = userAvatarLoader;
        }

        /// <summary>
        /// Every round asset, including videos, tweens, sprites and particle files, is loaded from
        /// this one folder.
        /// </summary>
        protected override string GetRoundPath()
        {
            return m_bonusPath + "/round/";
        }

        /// <summary>
        /// All rounds share one finish folder and only the win/ or lose/ subfolder differs, so
        /// forRound is not used.
        /// </summary>
        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return GetRoundPath() + (isWinning ? "win/" : "lose/");
        }

        /// <summary>
        /// Always six, the full button count, even in later rounds where RefreshControls hides some
        /// of the buttons.
        /// </summary>
        protected override int GetSelectionsAvailable(int forRound)
        {
            return PLAYERS_COUNT;
        }

        /// <summary>
        /// m_selectionControls is built from this pattern, and BuildMainScene reads
        /// m_selectionControls[0..5] as the six seat buttons.
        /// </summary>
        protected override string GetSelectionsPattern(int forRound)
        {
            return "player{0}.button";
        }

        protected override TextSceneObject GetTotalWinText(SceneObject scene)
        {
            return scene.FindById<TextSceneObject>("total.text");
        }

        /// <summary>
        /// bonusLevel 0 is treated as a fresh start in round 1. Any other value resumes at that
        /// round, so bonusLevel 3 resumes round 3. The saved amount becomes the running total.
        /// </summary>
        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
            if (bonusStartGameMessage.bonusLevel == 0)
            {
                this.m_currRound = 1;
            }
            else
            {
                this.m_currRound = bonusStartGameMessage.bonusLevel;
            }
            this.m_totalWin = bonusStartGameMessage.amount;
        }

        public override void Create(SlotsGame game, Evtero.Content.IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            // These lists must agree with GetButtonIndexForSelection and GetSelectionForButton.
            // For example, in round 4 selection 2 maps to button 2*2+1 = 5, the last entry of {1,
            // 3, 5}.
            m_btnsOfRound[0] = new[] { 0, 1, 2, 3, 4, 5 };
            m_btnsOfRound[1] = new[] { 0, 1, 2, 3, 5 };
            m_btnsOfRound[2] = new[] { 0, 2, 3, 5 };
            m_btnsOfRound[3] = new[] { 1, 3, 5 };
            m_btnsOfRound[4] = new[] { 1, 4 };

            // When resuming past round 1, the seats for that round are laid out and the first
            // m_currRound-1 ids are dropped from the pool. Resuming round 3 leaves ids {2, 3, 4}
            // for the three seats other than the user's among four.
            if (this.m_currRound > 1)
            {
                this.RefreshControls();
                this.m_fakePlayersIds.RemoveRange(0, this.m_currRound - 1);
            }
            else
            {
                // The intro video is only queued on a fresh start, and Start() plays it. Its
                // handlers switch from the video clip to that round's background track whether
                // playback is stopped or runs to the end.
                if (this.m_bonusStartGameMessage == null || (this.m_bonusStartGameMessage != null && this.m_bonusStartGameMessage.bonusLevel == 0))
                {
                    VideoSceneObject startVideo = MiniGamePlugin.CreateFullScreenVideo(this.GetRoundPath() + "movie1.bik", this.m_game, this.m_roundContentManager);
                    this.AddStartVideoHandlers(startVideo);
                    startVideo.VideoPlayer.Started +=
                        delegate
                        {
                            this.m_soundManager.Play("video_clip" + 1, true, false);
                        };
                    startVideo.VideoPlayer.Stopped +=
                        delegate
                        {
                            this.m_soundManager.Stop("video_clip" + 1);
                            this.m_soundManager.Play("bg_music" + this.m_currRound, true, false);
                        };
                    startVideo.VideoPlayer.Done +=
                        delegate
                        {
                            this.m_soundManager.Stop("video_clip" + 1);
                            this.m_soundManager.Play("bg_music" + this.m_currRound, true, false);
                        };
                    this.AddFullScreenVideo(startVideo, this.m_rootScene);
                    this.m_startVideo = startVideo;
                }
            }

            // Hand arguments are the two hole cards, then the community card indices in the hand,
            // then the hole card indices in the hand, then the hand name. new int[1] is {0} and
            // highlights only the first hole card. An empty array highlights no hole card.
            m_handsCombinations = new HandsCombination[7];

            var hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("d", "K"), new Card("c", "K"), new[] { 0, 3, 4 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[1] = new Hand(new Card("h", "A"), new Card("h", "Q"), new[] { 0, 1, 3 }, new[] { 0, 1 }, HAND_NAME.FLUSH);
            hands[2] = new Hand(new Card("h", "J"), new Card("d", 7), new[] { 1, 2, 3 }, new[] { 0, 1 }, HAND_NAME.STRAIGHT);
            hands[3] = new Hand(new Card("c", 10), new Card("h", 9), new[] { 0, 1, 2 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[4] = new Hand(new Card("c", 4), new Card("d", 4), new[] { 0, 3, 4 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[5] = new Hand(new Card("d", "A"), new Card("d", 2), new[] { 3, 4 }, new int[] { }, HAND_NAME.ONE_PAIR);
            // Worked example for place 0: hole cards K of diamonds and K of clubs plus community
            // indices 0, 3 and 4 (K, 8, 8) give K K K 8 8, which GetHandDescription shows as "K's
            // over 8's".
            m_handsCombinations[0] = new HandsCombination(hands, new[] { new Card("h", "K"), new Card("h", 10), new Card("c", 9), new Card("h", 8), new Card("c", 8) });

            hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("s", 10), new Card("s", 9), new[] { 0, 2, 3 }, new[] { 0, 1 }, HAND_NAME.STRAIGHT_FLUSH);
            hands[1] = new Hand(new Card("c", "K"), new Card("d", "K"), new[] { 0, 1, 4 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[2] = new Hand(new Card("s", "A"), new Card("s", "K"), new[] { 0, 2, 3 }, new[] { 0, 1 }, HAND_NAME.FLUSH);
            hands[3] = new Hand(new Card("c", "J"), new Card("c", 10), new[] { 0, 1 }, new[] { 0, 1 }, HAND_NAME.TRIPS);
            hands[4] = new Hand(new Card("c", 4), new Card("d", 4), new[] { 0, 1, 4 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[5] = new Hand(new Card("d", "A"), new Card("d", "Q"), new[] { 0, 1 }, new int[] { }, HAND_NAME.ONE_PAIR);
            m_handsCombinations[1] = new HandsCombination(hands, new[] { new Card("s", "J"), new Card("d", "J"), new Card("s", 8), new Card("s", 7), new Card("h", "K") });

            hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("h", 2), new Card("h", 5), new[] { 0, 3, 4 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[1] = new Hand(new Card("c", 2), new Card("h", "Q"), new[] { 0, 1, 2, 3 }, new int[1], HAND_NAME.TRIPS);
            hands[2] = new Hand(new Card("s", "K"), new Card("s", "A"), new[] { 1, 3 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[3] = new Hand(new Card("d", "K"), new Card("d", "Q"), new[] { 0, 2, 3 }, new int[1], HAND_NAME.TWO_PAIR);
            hands[4] = new Hand(new Card("h", "A"), new Card("h", 3), new[] { 1 }, new int[1], HAND_NAME.ONE_PAIR);
            hands[5] = new Hand(new Card("s", 8), new Card("d", 7), new[] { 0, 3 }, new int[] { }, HAND_NAME.ONE_PAIR);
            m_handsCombinations[2] = new HandsCombination(hands, new[] { new Card("d", 2), new Card("c", "A"), new Card("c", "K"), new Card("s", 2), new Card("s", 5) });

            hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("s", 7), new Card("d", 7), new[] { 1, 4 }, new[] { 0, 1 }, HAND_NAME.QUADS);
            hands[1] = new Hand(new Card("d", "A"), new Card("s", "A"), new[] { 1, 2, 4 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[2] = new Hand(new Card("c", 10), new Card("c", 9), new[] { 0, 2, 4 }, new[] { 0, 1 }, HAND_NAME.FLUSH);
            hands[3] = new Hand(new Card("s", 9), new Card("s", 8), new[] { 0, 1, 3 }, new[] { 0, 1 }, HAND_NAME.STRAIGHT);
            hands[4] = new Hand(new Card("c", 5), new Card("d", 4), new[] { 1, 3, 4 }, new int[1], HAND_NAME.TWO_PAIR);
            hands[5] = new Hand(new Card("h", "K"), new Card("h", "J"), new[] { 1, 4 }, new int[] { }, HAND_NAME.ONE_PAIR);
            m_handsCombinations[3] = new HandsCombination(hands, new[] { new Card("c", 6), new Card("h", 7), new Card("c", "A"), new Card("d", 5), new Card("c", 7) });

            hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("s", 10), new Card("s", 4), new[] { 0, 1, 4 }, new[] { 0, 1 }, HAND_NAME.FLUSH);
            hands[1] = new Hand(new Card("d", 2), new Card("c", 2), new[] { 4 }, new[] { 0, 1 }, HAND_NAME.TRIPS);
            hands[2] = new Hand(new Card("d", 8), new Card("d", 7), new[] { 0, 1 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[3] = new Hand(new Card("c", 7), new Card("c", 5), new[] { 1, 2 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[4] = new Hand(new Card("h", 7), new Card("h", 2), new[] { 1, 4 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[5] = new Hand(new Card("s", "A"), new Card("h", "K"), new[] { 3 }, new[] { 1 }, HAND_NAME.ONE_PAIR);
            m_handsCombinations[4] = new HandsCombination(hands, new[] { new Card("s", 8), new Card("s", 7), new Card("d", 5), new Card("c", "K"), new Card("s", 2) });

            hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("d", 8), new Card("d", 7), new[] { 0, 1, 4 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[1] = new Hand(new Card("h", 6), new Card("c", 7), new[] { 1, 2, 3 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[2] = new Hand(new Card("s", 9), new Card("s", 10), new[] { 1, 2, 3 }, new[] { 0, 1 }, HAND_NAME.STRAIGHT);
            hands[3] = new Hand(new Card("d", 4), new Card("d", 5), new[] { 1, 2, 3 }, new[] { 0, 1 }, HAND_NAME.STRAIGHT);
            hands[4] = new Hand(new Card("s", "A"), new Card("s", "K"), new[] { 0, 2, 3, 4 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[5] = new Hand(new Card("c", 2), new Card("h", 4), new[] { 0, 2, 3, 4 }, new int[] { }, HAND_NAME.TWO_PAIR);
            m_handsCombinations[5] = new HandsCombination(hands, new[] { new Card("s", 8), new Card("s", 7), new Card("d", 6), new Card("c", 6), new Card("h", 8) });

            hands = new Hand[PLAYERS_COUNT];
            hands[0] = new Hand(new Card("s", "A"), new Card("h", "K"), new[] { 0, 2, 3 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[1] = new Hand(new Card("c", 10), new Card("s", 10), new[] { 1, 2, 3 }, new[] { 0, 1 }, HAND_NAME.FULL_HOUSE);
            hands[2] = new Hand(new Card("d", 5), new Card("d", 6), new[] { 0, 1, 4 }, new[] { 0, 1 }, HAND_NAME.FLUSH);
            hands[3] = new Hand(new Card("s", "K"), new Card("s", 9), new[] { 1, 4 }, new[] { 0, 1 }, HAND_NAME.TWO_PAIR);
            hands[4] = new Hand(new Card("s", 6), new Card("s", 4), new[] { 2, 3 }, new int[] { }, HAND_NAME.ONE_PAIR);
            hands[5] = new Hand(new Card("h", 2), new Card("h", 4), new[] { 2, 3 }, new int[] { }, HAND_NAME.ONE_PAIR);
            m_handsCombinations[6] = new HandsCombination(hands, new[] { new Card("d", "K"), new Card("d", 10), new Card("c", "A"), new Card("h", "A"), new Card("d", 9) });

            // When resuming a round the server had already answered (levelAmount non-zero), this
            // replays the user's seat, the other players and the results. The saved userSelection
            // is mapped to a button for PressedButton but passed as a selection index to
            // OnSelectionResponse.
            if (this.m_bonusStartGameMessage != null && this.m_bonusStartGameMessage.levelAmount != 0d)
            {
                this.PressedButton(this.GetButtonIndexForSelection(this.m_bonusStartGameMessage.userSelection));
                this.ShowPlayers();
                this.OnSelectionResponse(this.m_bonusStartGameMessage, this.m_bonusStartGameMessage.userSelection);
            }
        }

        /// <summary>
        /// Disposes the frame sheet that LoadUserpic or LoadSocialAvatar put on the shared avatar
        /// sprite, then runs the base teardown.
        /// </summary>
        public override void Destroy()
        {
            if (this.m_userpicSprite.Sprite.SpriteFrameSheet != null)
            {
                this.m_userpicSprite.Sprite.SpriteFrameSheet.Dispose();
                this.m_userpicSprite.Sprite.SpriteFrameSheet = null;
            }
            base.Destroy();
        }

        /// <summary>
        /// The start screen is built only on a fresh start, meaning no start message or bonusLevel
        /// 0. A resumed game gets null.
        /// </summary>
        protected override SceneObject BuildStartScene(Evtero.Content.IContentManager globalContentMngr)
        {
            if (this.m_bonusStartGameMessage == null || (this.m_bonusStartGameMessage != null && this.m_bonusStartGameMessage.bonusLevel == 0))
            {
                return base.BuildStartScene(globalContentMngr);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Comes down to m_currRound &lt;= 1 for a restored game and true otherwise. A restore in
        /// round 1 shows the start screen, and a restore in round 3 skips it.
        /// </summary>
        protected override bool ShowStartUpScreen()
        {
            return !this.m_startParams.IsRestored || (this.m_startParams.IsRestored && !(this.m_currRound > 1));
        }

        /// <summary>
        /// After the start button, the active seat buttons start pulsing. The pulse ends as soon as
        /// any seat button is pressed.
        /// </summary>
        protected override void OnStartBtnPressed()
        {
            base.OnStartBtnPressed();
            this.HighlightButtons();
        }

        /// <summary>
        /// Plays the queued intro video once and clears the reference, so a second Start call does
        /// not replay it.
        /// </summary>
        public override void Start()
        {
            if (this.m_startVideo != null)
            {
                this.m_startVideo.VideoPlayer.Start(0);
                this.m_startVideo = null;
            }

            // Rounds 1 and 2 share track bg_music1, because GotoNextRound does not switch music on
            // entering round 2. Resuming round 2 therefore plays track 1, and other resumed rounds
            // play their own number. A fresh game waits for the video handlers to start the music.
            if (this.m_startParams.IsRestored && this.m_currRound != 1)
            {
                this.m_soundManager.Play("bg_music" + (this.m_currRound == 2 ? 1 : this.m_currRound), true, false);
            }
            else
            {
                // A round-1 resume with a non-zero bonusLevel queues no intro video, so track 1
                // starts here directly.
                if (this.m_currRound == 1 && this.m_bonusStartGameMessage != null && this.m_bonusStartGameMessage.bonusLevel != 0)
                {
                    this.m_soundManager.Play("bg_music" + 1, true, false);
                }
            }
        }

        /// <summary>
        /// Maps a position among the round's active seats to a button index, mirroring
        /// m_btnsOfRound. Round 3 maps 0,1,2,3 to 0,2,3,5, and round 5 maps 0 to 1 and 1 to 4. Any
        /// unmapped case returns -1.
        /// </summary>
        private int GetButtonIndexForSelection(int selection)
        {
            switch (m_currRound)
            {
                case 1:
                    return selection;
                case 2:
                    return selection >= 4 ? 5 : selection;
                case 3:
                    switch (selection)
                    {
                        case 0:
                            return 0;
                        case 1:
                            return 2;
                        case 2:
                            return 3;
                        case 3:
                            return 5;
                    }
                    break;
                case 4:
                    return selection * 2 + 1;
                case 5:
                    return selection * 3 + 1;
            }

            return -1;
        }

        /// <summary>
        /// Inverse of GetButtonIndexForSelection, using integer division for rounds 4 and 5. Round
        /// 4 button 5 gives 5/2 = 2, and round 5 button 4 gives 4/4 = 1. Buttons 1 and 4, which are
        /// inactive in round 3, give -1.
        /// </summary>
        private int GetSelectionForButton(int btnIndex)
        {
            switch (m_currRound)
            {
                case 1:
                    return btnIndex;
                case 2:
                    return btnIndex >= 4 ? 4 : btnIndex;
                case 3:
                    switch (btnIndex)
                    {
                        case 0:
                            return 0;
                        case 2:
                            return 1;
                        case 3:
                            return 2;
                        case 5:
                            return 3;
                    }
                    break;
                case 4:
                    return btnIndex / 2;
                case 5:
                    return btnIndex / 4;
            }

            return -1;
        }

        /// <summary>
        /// Looks up every named scene object, hides all result widgets, loads the tweens and builds
        /// one PlayerComponents per seat. It also preloads icons, plates and all 52 card faces. The
        /// round methods later use these fields directly.
        /// </summary>
        protected override SceneObject BuildMainScene()
        {
            var mainScene = base.BuildMainScene();
            var game = this.m_game;
            var contentMngr = this.m_roundContentManager;
            var path = this.GetRoundPath();

            this.m_textRound = mainScene.FindById<TextSceneObject>("round.text");

            // Releasing the next button runs GotoNextRound. It stays hidden until
            // ShowPlacesAndWins fades it in.
            this.m_btnNextRound = mainScene.FindById<Button>("next.button");
            this.m_btnNextRound.Up += delegate
            {
                this.GotoNextRound();
            };
            MiniGamePlugin.SetVisibility(this.m_btnNextRound, false);

            this.m_textstaticNextRound = mainScene.FindById<SceneObject>("next.textsprite");

            MiniGamePlugin.SetVisibility(this.m_textstaticNextRound, false);

            this.m_infoPanelContainer = mainScene.FindById<SceneObject>("running.placeholder");
            MiniGamePlugin.SetVisibility(this.m_infoPanelContainer, false);

            // Loads one message per round from 2 to 5 into m_infoPanelMessages at index i-2.
            for (int i = 2; i <= 5; i++)
            {
                var srcObj = mainScene.FindById<SceneObject>(string.Format("{0}roundline.textsprite", i));
                MiniGamePlugin.SetVisibility(srcObj, false);
                this.m_infoPanelMessages[i - 2] = srcObj;
            }

            this.ChoosePlace(mainScene);

            MiniGamePlugin.SetVisibility(mainScene.FindById<SceneObject>("money.sprite"), false);

            // Each tween file yields an array, and only its first animation is used.
            this.m_animCardAppear = contentMngr.Load<Animation[]>(path + "card_appear.tween", null)[0];
            this.m_animCardBackRotate = contentMngr.Load<Animation[]>(path + "card_back_rotate.tween", null)[0];
            this.m_animCardFaceRotate = contentMngr.Load<Animation[]>(path + "card_rotate.tween", null)[0];
            this.m_animCardSlide = contentMngr.Load<Animation[]>(path + "card_slide.tween", null)[0];
            this.m_animCardHighlight = contentMngr.Load<Animation[]>(path + "card_highlight.tween", null)[0];
            this.m_animAppear = contentMngr.Load<Animation[]>(path + "appear.tween", null)[0];
            this.m_animDisappear = contentMngr.Load<Animation[]>(path + "disappear.tween", null)[0];
            this.m_animInfoPanelApperar = contentMngr.Load<Animation[]>(path + "infopanel_appear.tween", null)[0];
            this.m_animInfoTextRunning = contentMngr.Load<Animation[]>(path + "infotext_running.tween", null)[0];

            var animHighlightSelectnButton = contentMngr.Load<Animation[]>(path + "highlight_selections.tween", null)[0];

            var mainSceneContainer = mainScene.FindById<SceneObject>("container");
            this.m_mainSceneContainer = mainSceneContainer;
            var playersComponents = this.m_playersComponents;
            // Seat i uses button m_selectionControls[i] and scene ids numbered i+1.
            for (int playerIndex = 0; playerIndex < playersComponents.Length; playerIndex++)
            {
                var playerCompnts = new PlayerComponents();
                playersComponents[playerIndex] = playerCompnts;
                int btnNum = playerIndex + 1;
                playerCompnts.button = (Button)this.m_selectionControls[btnNum - 1];

                // Hole card ids for seat number b are 2b+4 and 2b+5, so seat 1 uses glow6/cart6
                // and glow7/cart7, and seat 6 uses ids 16 and 17. The table's cards take ids 1 to
                // 5.
                int nextCardPlaceholderId = btnNum * 2 + 4;
                for (int i = 0; i < playerCompnts.highlightedCards.Length; i++)
                {
                    var srcObj = mainScene.FindById<SceneObject>(string.Format("glow{0}.sprite", nextCardPlaceholderId + i));
                    playerCompnts.highlightedCards[i] = srcObj;
                    MiniGamePlugin.SetVisibility(srcObj, false);

                    srcObj = mainScene.FindById<SceneObject>(string.Format("cart{0}.placeholder", nextCardPlaceholderId + i));
                    playerCompnts.cardsPlaceholders[i] = srcObj;

                    // Each hole card placeholder keeps a permanent card-back sprite. Hide and
                    // StartShowdown leave these attached, and only face sprites are removed.
                    var cardBack = CreateSprite(game, contentMngr, path + "_i_shirt.spr");
                    playerCompnts.cardBacks[i] = cardBack;
                    srcObj.AddChild(cardBack);
                    RefreshSprite(cardBack);
                }

                playerCompnts.textWin = mainScene.FindById<TextSceneObject>(string.Format("win{0}.text", btnNum));
                MiniGamePlugin.SetVisibility(playerCompnts.textWin, false);

                playerCompnts.textstaticWin = mainScene.FindById<SceneObject>(string.Format("win{0}.textsprite", btnNum));
                MiniGamePlugin.SetVisibility(playerCompnts.textstaticWin, false);

                playerCompnts.textstaticYouWin = mainScene.FindById<SceneObject>(string.Format("youwin{0}.textsprite", btnNum));
                // The "you win" text exists only for some seats, so every use checks it for null.
                if (playerCompnts.textstaticYouWin != null)
                {
                    MiniGamePlugin.SetVisibility(playerCompnts.textstaticYouWin, false);
                }

                playerCompnts.textstaticLose = mainScene.FindById<SceneObject>(string.Format("lose{0}.textsprite", btnNum));
                MiniGamePlugin.SetVisibility(playerCompnts.textstaticLose, false);

                playerCompnts.textstaticNoWin = mainScene.FindById<SceneObject>(string.Format("nowin{0}.textsprite", btnNum));
                MiniGamePlugin.SetVisibility(playerCompnts.textstaticNoWin, false);

                playerCompnts.place = mainScene.FindById<SceneObject>(string.Format("place{0}.placeholder", btnNum));

                playerCompnts.userpic = mainScene.FindById<SceneObject>(string.Format("user{0}.placeholder", btnNum));

                var textUserName = mainScene.FindById<TextSceneObject>(string.Format("name{0}.text", btnNum));
                textUserName.TextLineRenderer.Clip = true;

                // Fits the name into the button space to the right of the avatar. With a button
                // 200 wide and an avatar 60 wide at x 10, the width is 200*0.9-60 = 120, x is
                // 60*1.05+10 = 73, and the height equals the avatar's height.
                int textWidth = (int)((this.m_selectionControls[btnNum - 1].Model.Size.Width * 0.9) - playerCompnts.userpic.Model.Size.Width);
                int textHeight = playerCompnts.userpic.Model.Size.Height;
                float xPos = (float)((playerCompnts.userpic.Model.Size.Width * 1.05) + playerCompnts.userpic.Model.Position.X);
                float yPos = playerCompnts.userpic.Model.Position.Y;

                // text
                textUserName.Model.Size = new Size(textWidth, textHeight);
                textUserName.Model.Position = new Vector2D(xPos, yPos);
                textUserName.TextLineRenderer.HorizontalAlignment = HAlignment.Center;

                playerCompnts.username = textUserName;

                playerCompnts.textstaticSitHere = mainScene.FindById<SceneObject>(string.Format("sithere{0}.textsprite", btnNum));
                playerCompnts.textHandName = mainScene.FindById<TextSceneObject>(string.Format("comb{0}.text", btnNum));
                playerCompnts.textHandDescr = mainScene.FindById<TextSceneObject>(string.Format("suit{0}.text", btnNum));

                playerCompnts.spriteHighlightedBtn = CreateSprite(game, contentMngr, path + "_i_win.spr");
                RefreshSprite(playerCompnts.spriteHighlightedBtn);
                playerCompnts.button.AddChild(playerCompnts.spriteHighlightedBtn);
                MiniGamePlugin.SetVisibility(playerCompnts.spriteHighlightedBtn, false);

                // The pulse animates the component at index 3 of the button layout. Beginning
                // shows it. Done restores the captured colour and hides it again unless the button
                // is held down.
                var statePressed = (SceneObject)playerCompnts.button.Layout.GetComponent(3);
                uint colorOld = statePressed.Model.Color.ARGB;
                var highlightAction = this.m_actionBuilder.BuildAction(statePressed, animHighlightSelectnButton);
                playerCompnts.highlightAction = highlightAction;
                highlightAction.Beginning += delegate
                {
                    MiniGamePlugin.SetVisibility(statePressed, true);
                };
                highlightAction.Done += delegate
                {
                    statePressed.Model.Color = new Color(colorOld);

                    if (statePressed.Visible && !playerCompnts.button.Down)
                    {
                        statePressed.Visible = false;
                    }
                };

                // Pressing any seat button ends the whole pulse for every seat and clears the
                // activator, so PressedButton and later HighlightButtons calls see no running
                // pulse.
                playerCompnts.button.StateChanged += delegate(AbstractButton button, bool down)
                {
                    if (down && this.m_btnsHighlightActvtr != null)
                    {
                        this.m_btnsHighlightActvtr.End();
                        this.m_btnsHighlightActvtr = null;
                    }
                };
            }

            var highlightedCards = this.m_highlightedTableCards;
            var cardPlaceholders = this.m_tableCardsPlaceholders;
            // Table ids 1..5 map to index 0..4. The loop runs backwards, but each slot is filled
            // independently of the others.
            for (int placeholderId = highlightedCards.Length - 1; placeholderId >= 0; placeholderId--)
            {
                var srcObj = mainScene.FindById<SceneObject>(string.Format("glow{0}.sprite", placeholderId + 1));
                highlightedCards[placeholderId] = srcObj;
                MiniGamePlugin.SetVisibility(srcObj, false);

                cardPlaceholders[placeholderId] = mainScene.FindById<SceneObject>(string.Format("cart{0}.placeholder", placeholderId + 1));
            }

            var playerIcons = this.m_playerIcons;
            for (int iconId = 0; iconId < playerIcons.Length; iconId++)
            {
                playerIcons[iconId] = MiniGame7.CreateSprite(game, contentMngr, path + string.Format("_i_user{0}.spr", iconId + 1));
            }

            // A single avatar object for the user. PressedButton reattaches it to the user's
            // chosen seat, and LoadUserpic swaps its frame sheet.
            this.m_userpicSprite = new SpriteSceneObject(game, contentMngr);
            this.LoadUserpic();

            var playerNames = this.m_playerNames;
            playerNames[0] = "IBluffU2";
            playerNames[1] = "NeverFold";
            playerNames[2] = "IwantsAA";
            playerNames[3] = "BigDreams";
            playerNames[4] = "Raise_Me";

            var placesPlates = this.m_placesPlates;
            for (int i = 0; i < placesPlates.Length; i++)
            {
                placesPlates[i] = MiniGame7.CreateSprite(game, contentMngr, path + string.Format("_i_place{0}.spr", i + 1));
            }

            this.m_placePlateLost = MiniGame7.CreateSprite(game, contentMngr, path + "_i_last.spr");
            this.m_spriteHighlightedLostBtn = MiniGame7.CreateSprite(game, contentMngr, path + "_i_lose.spr");

            // Rows follow Card.suit order 0..3, so m_cardSprites[card.suit][card.card] in
            // GetCardSprites finds the matching face.
            this.m_cardSprites[0] = MiniGame7.BuildSpriteSuit(path + "_i_t{0}.spr", game, contentMngr);
            this.m_cardSprites[1] = MiniGame7.BuildSpriteSuit(path + "_i_p{0}.spr", game, contentMngr);
            this.m_cardSprites[2] = MiniGame7.BuildSpriteSuit(path + "_i_b{0}.spr", game, contentMngr);
            this.m_cardSprites[3] = MiniGame7.BuildSpriteSuit(path + "_i_ch{0}.spr", game, contentMngr);

            return mainScene;
        }

        /// <summary>
        /// Caches the "choose" hint sprite and text hidden. RefreshControls shows them for each
        /// round and ShowPlayers fades them out.
        /// </summary>
        private void ChoosePlace(SceneObject mainScene)
        {
            this.m_scobjChooseHand = mainScene.FindById<SceneObject>("choose.sprite");
            this.m_scobjChooseHand.SetVisibility(false);

            this.m_textstaticChooseHand = mainScene.FindById<SceneObject>("choose.textsprite");
            this.m_textstaticChooseHand.SetVisibility(false);
        }

        /// <summary>
        /// Sizes the sprite to its current frame and puts the origin at its centre, with the
        /// position equal to the origin. An 80x120 frame gets origin and position (40, 60), so the
        /// sprite's top-left lands on the parent's origin. Draw order is 1.
        /// </summary>
        private static SpriteSceneObject CreateSprite(SlotsGame game, Evtero.Content.IContentManager contentManager, string name)
        {
            var sprite = new SpriteSceneObject(game, contentManager, name);
            sprite.Initialize();
            Size dimens = sprite.Sprite.SpriteFrameSheet[sprite.Sprite.Frame].Dimension;
            sprite.Model.Origin = new Vector2D(dimens.Width / 2f, dimens.Height / 2f);
            sprite.Model.Position = new Vector2D(sprite.Model.Origin);
            sprite.Model.Size = new Size(dimens.Width, dimens.Height);
            sprite.DrawOrder = 1;
            return sprite;
        }

        /// <summary>
        /// Loads the sprite's graphics after it is attached. It does nothing once the plugin is
        /// disposed, which lets delayed and animation callbacks call it late.
        /// </summary>
        private void RefreshSprite(SpriteSceneObject spr)
        {
            if (IsDisposed)
            {
                return;
            }
            spr.LoadGfxContent();
        }

        /// <summary>
        /// Disposes the current frame sheet, installs the no-avatar placeholder at once, then
        /// starts an avatar fetch at the placeholder's size. It runs when the main scene is built
        /// and again each time the user sits, so each seating fetches again.
        /// </summary>
        private void LoadUserpic()
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (this.m_userpicSprite.Sprite.SpriteFrameSheet != null)
            {
                this.m_userpicSprite.Sprite.SpriteFrameSheet.Dispose();
                this.m_userpicSprite.Sprite.SpriteFrameSheet = null;
            }

            if (this.m_userpicSprite.Sprite.SpriteFrameSheet == null)
            {
                var spr = CreateSprite(this.m_game, this.m_roundContentManager, this.GetRoundPath() + "_i_noavatar.spr");
                this.m_userpicSprite.Sprite.SpriteFrameSheet = spr.Sprite.SpriteFrameSheet;
                this.m_userpicSprite.Initialize();

                this.LoadSocialAvatar(spr.Model.Size);
            }
        }

        /// <summary>
        /// The caller does not wait on this. When the loader returns a sprite, its frame sheet
        /// replaces the placeholder whenever the call completes, and a null result keeps the
        /// placeholder. Exceptions are swallowed and only break into an attached debugger.
        /// </summary>
        private async void LoadSocialAvatar(Size size)
        {
            try
            {
                var spr = await _userAvatarLoader.LoadAsync(size);
                if (spr != null)
                {
                    this.m_userpicSprite.Sprite.SpriteFrameSheet = spr.Sprite.SpriteFrameSheet;
                    this.m_userpicSprite.Initialize();
                }
            }
            catch (Exception)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Returns 13 faces in Card.card order. Indices 0..8 use the numbers 2..10 in the pattern,
        /// so index 8 uses 10. Indices 9..12 use j, q, k and a.
        /// </summary>
        private static SpriteSceneObject[] BuildSpriteSuit(string pattern, SlotsGame game, Evtero.Content.IContentManager contentManager)
        {
            var spriteCards = new SpriteSceneObject[13];
            for (int i = 0; i < 9; i++)
            {
                spriteCards[i] = CreateSprite(game, contentManager, String.Format(pattern, i + 2));
            }
            spriteCards[9] = CreateSprite(game, contentManager, String.Format(pattern, "j"));
            spriteCards[10] = CreateSprite(game, contentManager, String.Format(pattern, "q"));
            spriteCards[11] = CreateSprite(game, contentManager, String.Format(pattern, "k"));
            spriteCards[12] = CreateSprite(game, contentManager, String.Format(pattern, "a"));
            return spriteCards;
        }

        /// <summary>
        /// btnIndex is a button index. It is converted to a selection before the base call, so in
        /// round 4 button 3 becomes selection 1. m_lastResponse is cleared here and stays null
        /// until OnSelectionResponse stores the reply.
        /// </summary>
        protected override void OnItemSelected(int btnIndex)
        {
            MiniGamePlugin.Log.Debug("OnItemSelected: btnIndex=" + btnIndex);
            this.m_lastSelection = GetSelectionForButton(btnIndex);
            this.PressedButton(btnIndex);
            this.m_lastResponse = null;
            base.OnItemSelected(this.m_lastSelection);
            this.ShowPlayers();
        }

        /// <summary>
        /// Fades out the choose hint and its text. The colour captured once from the hint is
        /// restored onto both, so RefreshControls can show them fully opaque next round.
        /// </summary>
        private void ShowPlayers()
        {
            var colorOld = this.m_scobjChooseHand.Model.Color;

            var hideHintAction = Plugin.Utils.BuildAction(this.m_scobjChooseHand, this.m_animDisappear, this.m_actionBuilder, this.m_game);
            hideHintAction.Done +=
                delegate
                {
                    MiniGamePlugin.SetVisibility(this.m_scobjChooseHand, false);
                    this.m_scobjChooseHand.Model.Color = colorOld;
                };

            var hideTextAction = Plugin.Utils.BuildAction(this.m_textstaticChooseHand, this.m_animDisappear, this.m_actionBuilder, this.m_game);
            hideTextAction.Done +=
                delegate
                {
                    MiniGamePlugin.SetVisibility(this.m_textstaticChooseHand, false);
                    this.m_textstaticChooseHand.Model.Color = colorOld;
                };

            AbstractIntervalAction action;
            if (this.m_currRound > 1)
            {
                // Round 2 uses message slot 0, round 5 uses slot 3.
                var infoMessage = this.m_infoPanelMessages[this.m_currRound - 2];
                var infoTextRunning = Plugin.Utils.BuildAction(infoMessage, this.m_animInfoTextRunning, this.m_actionBuilder, this.m_game, typeof(IMask));
                infoTextRunning.Beginning +=
                    delegate
                    {
                        MiniGamePlugin.SetVisibility(infoMessage, true);
                    };
                infoTextRunning.Done +=
                    delegate
                    {
                        MiniGamePlugin.SetVisibility(infoMessage, false);
                    };

                var infopanelShowAction = Plugin.Utils.BuildAction(this.m_infoPanelContainer, this.m_animInfoPanelApperar, this.m_actionBuilder, this.m_game);

                infopanelShowAction.Beginning +=
                    delegate
                    {
                        MiniGamePlugin.SetVisibility(this.m_infoPanelContainer, true);
                    };

                infopanelShowAction.Done +=
                    delegate
                    {
                        // After the panel appears, its message scrolls in a repeating loop until
                        // ShowPlacesAndWins stops this stored activator.
                        var activator = new ActionActivator(this.m_game, new RepeatAction(infoTextRunning));
                        this.m_InfoTextRunningActvtr = activator;
                        AddActivator(activator, true);
                    };

                // The info panel starts 200 ms in, while the hint fades run in parallel from the
                // start.
                var emptyAction = new EmptyAction
                {
                    Duration = 200
                };
                action = new ParallelAction(new SequenceAction(emptyAction, infopanelShowAction), hideTextAction, hideHintAction);
            }
            else
            {
                action = new ParallelAction(hideTextAction, hideHintAction);
            }

            this.AddActivator(new ActionActivator(this.m_game, action), true);

            // Clears the "sit here" labels on every active seat, the user's included.
            foreach (int btnNum in this.m_btnsOfRound[this.m_currRound - 1])
            {
                MiniGamePlugin.SetVisibility(this.m_playersComponents[btnNum].textstaticSitHere, false);
            }

            // Other players appear 400 ms after the user sits.
            this.BuildDelayedAction(new MiniGamePlugin.DelayedAction(this.ShowOtherPlayers), 400);
        }

        /// <summary>
        /// Takes a button index. It disables that button, ends any pulse, writes the user's first
        /// name shortened by GetShortName with limit 8, and attaches the avatar. Black text sets
        /// the user apart from the white names given to the other seats.
        /// </summary>
        private void PressedButton(int btnIndex)
        {
            PlayerComponents playerCompnts = this.m_playersComponents[btnIndex];
            ((Button)m_selectionControls[btnIndex]).Enable = false;

            if (this.m_btnsHighlightActvtr != null)
            {
                this.m_btnsHighlightActvtr.End();
                this.m_btnsHighlightActvtr = null;
            }

            playerCompnts.username.Text = StringFormater.GetShortName(_gameSession.UserInfo.userFirstName, 8, ".");
            playerCompnts.username.Model.Color = Evtero.Color.Black;
            MiniGamePlugin.SetVisibility(playerCompnts.username, true);

            this.m_userpicSprite.Sprite.DimensionSource = DimensionSource.Animation;
            this.m_userpicSprite.Model.Size = playerCompnts.userpic.Model.Size;
            playerCompnts.userpic.AddChild(this.m_userpicSprite);
            this.LoadUserpic();

            // int.MaxValue marks the user's seat. When this seat finishes last,
            // m_fakePlayersIds.Remove finds nothing to remove.
            playerCompnts.playerId = int.MaxValue;
        }

        /// <summary>
        /// Fills every active seat except the user's with a player id drawn from a copy of the
        /// pool, without replacement, so no id appears twice in a round. The pool itself is not
        /// changed here. Icons and names fade in together.
        /// </summary>
        private void ShowOtherPlayers()
        {
            if (this.IsDisposed)
            {
                return;
            }

            int btnsCount = this.m_btnsOfRound[this.m_currRound - 1].Length;
            var playersComponents = this.m_playersComponents;
            var fakePlayerIds = new List<int>(this.m_fakePlayersIds);
            var actions = new List<AbstractIntervalAction>(btnsCount);
            var actionBuilder = this.m_actionBuilder;
            var game = this.m_game;
            var animAppear = this.m_animAppear;
            for (int i = 0; i < btnsCount; i++)
            {
                if (m_lastSelection != i)
                {
                    var playerCompnts = playersComponents[this.GetButtonIndexForSelection(i)];
                    // With pool {0, 2, 4}, Next(0, 3) returning 1 picks id 2 and leaves {0, 4} for
                    // the remaining seats.
                    int fakePlayersIdsIndex = StaticRandom.Instance.Next(0, fakePlayerIds.Count);
                    int playerId = fakePlayerIds[fakePlayersIdsIndex];
                    fakePlayerIds.RemoveAt(fakePlayersIdsIndex);

                    var playerIcon = this.m_playerIcons[playerId];

                    playerCompnts.username.Text = this.m_playerNames[playerId];
                    playerCompnts.username.Model.Color = Evtero.Color.White;
                    playerCompnts.playerId = playerId;

                    MiniGamePlugin.SetVisibility(playerIcon, false);

                    playerCompnts.userpic.AddChild(playerIcon);
                    RefreshSprite(playerIcon);

                    var colorOld = playerIcon.Model.Color;
                    var action = Utils.BuildAction(playerIcon, animAppear, actionBuilder, game);
                    action.Beginning += delegate
                    {
                        MiniGamePlugin.SetVisibility(playerIcon, true);
                        MiniGamePlugin.SetVisibility(playerCompnts.username, true);
                    };
                    action.Done += delegate
                    {
                        playerIcon.Model.Color = colorOld;
                    };

                    actions.Add(action);
                }
            }

            var parallelAction = new ParallelAction(actions);
            this.AddActivator(new ActionActivator(this.m_game, parallelAction), true);
        }

        /// <summary>
        /// The round number is raised first, because RefreshControls, HighlightButtons and the
        /// track names all read m_currRound.
        /// </summary>
        private void GotoNextRound()
        {
            this.m_currRound++;
            this.m_cheatOnNextSelection = false;
            int nextRound = this.m_currRound;

            MiniGamePlugin.Log.Debug("GotoNextRound: curr round = " + nextRound);

            RefreshControls();

            // Entering round 5 plays the second video. The music switch and button pulse wait for
            // its Stopped or Done handler. nextRound is captured, so the handlers use the round as
            // of this call.
            if (nextRound == 5)
            {
                var game = this.m_game;
                var video = MiniGamePlugin.CreateFullScreenVideo(this.GetRoundPath() + "movie2.bik", game, this.m_roundContentManager);
                this.AddStartVideoHandlers(video);

                video.VideoPlayer.Started +=
                    delegate
                    {
                        this.m_soundManager.Stop("bg_music" + (nextRound - 1));
                        this.m_soundManager.Play("video_clip" + 2, false, false);
                    };
                video.VideoPlayer.Stopped +=
                    delegate
                    {
                        this.m_soundManager.Stop("video_clip" + 2);
                        this.m_soundManager.Play("bg_music" + nextRound, true, false);
                        this.HighlightButtons();
                    };
                video.VideoPlayer.Done +=
                    delegate
                    {
                        this.m_soundManager.Stop("video_clip" + 2);
                        this.m_soundManager.Play("bg_music" + nextRound, true, false);
                        this.HighlightButtons();
                    };
                this.AddFullScreenVideo(video, this.m_rootScene);
                video.VideoPlayer.Start(0);
            }
            else
            {
                this.HighlightButtons();

                // Music changes on the way up. Round 2 keeps track 1. Round 3 stops track 3-2 = 1
                // and starts 3. Round 4 stops 3 and starts 4.
                if (nextRound != 2)
                {
                    int delta = 1;
                    if (nextRound == 3)
                    {
                        delta = 2;
                    }
                    this.m_soundManager.Stop("bg_music" + (nextRound - delta));
                    this.m_soundManager.Play("bg_music" + nextRound, true, false);
                }
            }

            // Updates the round number text and re-enables the controls that ShowResults disabled.
            this.UpdateTotalWinText();
            this.EnableControls(true);
        }

        /// <summary>
        /// Resets all six seats for the current round. Active seats become empty with card backs
        /// and a "sit here" label. Inactive seats and their buttons are hidden.
        /// </summary>
        private void RefreshControls()
        {
            var activeControls = this.m_btnsOfRound[this.m_currRound - 1];
            var playersComponents = this.m_playersComponents;

            for (int i = 0; i < playersComponents.Length; i++)
            {
                if (Array.IndexOf(activeControls, i) < 0)
                {
                    playersComponents[i].Hide();
                    MiniGamePlugin.SetVisibility(m_selectionControls[i], false);
                }
                else
                {
                    playersComponents[i].SetInitialVisibility();
                    MiniGamePlugin.SetVisibility(m_selectionControls[i], true);
                }
            }
            foreach (int i in activeControls)
            {
                if (!playersComponents[i].initialVisibile)
                {
                    playersComponents[i].SetInitialVisibility();
                    MiniGamePlugin.SetVisibility(m_selectionControls[i], true);
                }
            }

            MiniGamePlugin.SetVisibility(this.m_btnNextRound, false);
            MiniGamePlugin.SetVisibility(this.m_textstaticNextRound, false);

            MiniGamePlugin.SetVisibility(this.m_scobjChooseHand, true);
            MiniGamePlugin.SetVisibility(this.m_textstaticChooseHand, true);

            // Removes the previous round's community card faces from the table and hides their
            // glows.
            foreach (var cardPlaceholder in this.m_tableCardsPlaceholders)
            {
                cardPlaceholder.RemoveAllChildren();
            }
            foreach (var hlCards in this.m_highlightedTableCards)
            {
                MiniGamePlugin.SetVisibility(hlCards, false);
            }

            // The money sprite only appears from round 5 on.
            if (m_currRound == 5)
            {
                MiniGamePlugin.SetVisibility(this.m_mainScene.FindById<SceneObject>("money.sprite"), true);
            }
        }

        /// <summary>
        /// Pulses the active seats' buttons in parallel. It returns early once disposed, since
        /// video handlers can call it late.
        /// </summary>
        private void HighlightButtons()
        {
            if (this.IsDisposed)
            {
                return;
            }

            var btnsOfRound = this.m_btnsOfRound[this.m_currRound - 1];
            var playersComponents = this.m_playersComponents;
            var actions = new List<AbstractIntervalAction>(btnsOfRound.Length);
            foreach (int btnIndex in btnsOfRound)
            {
                actions.Add(playersComponents[btnIndex].highlightAction);
            }
            this.m_btnsHighlightActvtr = new ActionActivator(this.m_game, new ParallelAction(actions));
            this.AddActivator(this.m_btnsHighlightActvtr, true);
        }

        /// <summary>
        /// Looks up the shared face sprite for each card, keeping the input order.
        /// </summary>
        private SpriteSceneObject[] GetCardSprites(Card[] cards)
        {
            var sprites = new SpriteSceneObject[cards.Length];
            for (int i = 0; i < cards.Length; i++)
            {
                var card = cards[i];
                sprites[i] = m_cardSprites[card.suit][card.card];
            }
            return sprites;
        }

        /// <summary>
        /// Disables input, then reloads m_lastSelection from the response, so the restore path in
        /// Create also gets the user's selection.
        /// </summary>
        private void ShowResults()
        {
            this.EnableControls(false);
            var response = this.m_lastResponse;
            this.m_lastSelection = m_lastResponse.userSelection;
            var userPlayerComponents = this.m_playersComponents[GetButtonIndexForSelection(m_lastSelection)];
            // The zero-based round doubles as the row of m_btnsOfRound, and iconsCount is the
            // round's number of seats.
            int commonCardsOffset = this.m_currRound - 1;
            int iconsCount = this.m_btnsOfRound[commonCardsOffset].Length;

            if (m_currRound == 5)
            {
              //correct response for round5 for paylines distribution problem!!!
              int[] newIcs = new int[2];
                // Round 5 has two seats. The user's amount goes in at its selection, and the other
                // slot (da) takes the first non-zero amount at any other index, or stays 0. With
                // user selection 1 and icons [0, 40, 0, 25], the list becomes [25, 40].
                newIcs[m_lastSelection] = response.icons[response.userSelection];

                int da = m_lastSelection == 0 ? 1 : 0;
                for (var i = 0; i < response.icons.Count; i++)
                {
                    if (i != response.userSelection)
                    {
                        var ics = response.icons[i];
                        if (ics != 0)
                        {
                            newIcs[da] = ics;
                            break;
                        }
                    }
                }

                response.icons = new List<int>();
                response.icons.Add(newIcs[0]);
                response.icons.Add(newIcs[1]);
            }

            // Pads with zeros so every active seat has an amount. Any extra entries past
            // iconsCount are ignored by the copy below.
            for (int i = response.icons.Count; i < iconsCount; i++)
            {
                response.icons.Add(0);
            }

            // Ranks seats by amount, highest first. Each pass takes the largest remaining value,
            // gives it the next place and marks it int.MinValue. Amounts [30, 0, 50] give
            // iconPlaces [1, 2, 0]. On ties the lower selection index gets the better place.
            var iconPlaces = new int[iconsCount];
            var usersPlaces = new int[iconsCount];
            Array.Copy(response.icons.ToArray(), usersPlaces, iconsCount);
            for (int i = 0; i < iconsCount; i++)
            {
                int place = 0;
                int maxIcons = usersPlaces[place];
                for (int j = 1; j < iconsCount; j++)
                {
                    if (maxIcons < usersPlaces[j])
                    {
                        place = j;
                        maxIcons = usersPlaces[j];
                    }
                }
                iconPlaces[place] = i;
                usersPlaces[place] = int.MinValue;
            }

            var actionBuilder = this.m_actionBuilder;
            var game = this.m_game;

            // Picks one of the seven deals at random, and each seat gets the hand for its place,
            // so place 0 always shows the strongest hand. The user's hole cards flip first, then
            // the table follows.
            int handsCombIndex = StaticRandom.Instance.Next(0, m_handsCombinations.Length);
            var handsCombination = m_handsCombinations[handsCombIndex];
            var userHand = handsCombination.handsByPlace[iconPlaces[m_lastSelection]];
            userPlayerComponents.StartShowdown(this.GetCardSprites(userHand.cards), this.m_animCardBackRotate, this.m_animCardFaceRotate, actionBuilder, game, this,
                () => ShowdownCommunityCards(iconsCount, iconPlaces, handsCombination, userPlayerComponents, userHand, actionBuilder, game));
        }

        /// <summary>
        /// Builds one sequence for the table: card 1 appears and flips, cards 2 and 3 slide in, and
        /// cards 4 and 5 each wait and flip. The user's involved cards then glow. Afterwards it
        /// labels the user's hand, reveals the other seats, and calls ShowPlacesAndWins 1000 ms
        /// later.
        /// </summary>
        private void ShowdownCommunityCards(int iconsCount, int[] iconPlaces, HandsCombination handsCombination, PlayerComponents userPlayerComponents, Hand userHand, ActionBuilder actionBuilder, SlotsGame game)
        {
            if (IsDisposed)
            {
                return;
            }

            var contentManager = m_roundContentManager;
            var playersComponents = this.m_playersComponents;
            var response = this.m_lastResponse;

            var animCardAppear = this.m_animCardAppear;
            var animCardBackRotate = this.m_animCardBackRotate;
            var animCardFaceRotate = this.m_animCardFaceRotate;
            var animCardSlide = this.m_animCardSlide;
            var animCardHighlight = this.m_animCardHighlight;
            var cardPlaceholders = this.m_tableCardsPlaceholders;

            var actions = new List<AbstractIntervalAction>(11);
            var communityCardSprites = GetCardSprites(handsCombination.communityCards);

            // card 1
            var cardBackSprite = MiniGame7.CreateSprite(game, contentManager, this.GetRoundPath() + "_i_shirt.spr");
            // One card-back sprite serves cards 1, 4 and 5. This works because, within the
            // sequence, each use detaches it and restores its saved state before the next use
            // begins.
            BuildShowdownAnimtn(cardBackSprite, communityCardSprites[0], cardPlaceholders[0], animCardAppear, null, animCardBackRotate, animCardFaceRotate, actionBuilder, game, actions);

            // card 2 and 3
            for (int i = 1; i < 3; i++) BuildSlideAnimtn(communityCardSprites[i], cardPlaceholders[i], animCardSlide, actionBuilder, game, actions);

            // Cards 4 and 5 each get an 800 ms pause before their back appears.
            for (int i = 3; i < 5; i++)
            {
                var delayAction = new EmptyAction { Duration = 800 };
                BuildShowdownAnimtn(cardBackSprite, communityCardSprites[i], cardPlaceholders[i], animCardAppear, delayAction, animCardBackRotate, animCardFaceRotate, actionBuilder, game, actions);
            }

            // Glows the user's hole and community cards listed in the hand all at once, restoring
            // each glow's colour when its animation ends.
            var hlCardsActions = new List<AbstractIntervalAction>(5);
            foreach (int cardId in userHand.playerCardsInvolved)
            {
                var card = userPlayerComponents.highlightedCards[cardId];
                var colorOld = card.Model.Color;
                var highlightAction = Utils.BuildAction(card, animCardHighlight, actionBuilder, game);
                highlightAction.Beginning += delegate
                {
                    MiniGamePlugin.SetVisibility(card, true);
                };
                highlightAction.Done += delegate
                {
                    card.Model.Color = colorOld;
                };
                hlCardsActions.Add(highlightAction);
            }
            foreach (int cardId in userHand.communityCardsInvolved)
            {
                var card = this.m_highlightedTableCards[cardId];
                var colorOld = card.Model.Color;
                var highlightAction = Utils.BuildAction(card, animCardHighlight, actionBuilder, game);
                highlightAction.Beginning += delegate
                {
                    MiniGamePlugin.SetVisibility(card, true);
                };
                highlightAction.Done += delegate
                {
                    card.Model.Color = colorOld;
                };
                hlCardsActions.Add(highlightAction);
            }
            actions.Add(new ParallelAction(hlCardsActions));

            var seqAction = new SequenceAction(actions);
            var activator = new ActionActivator(game, seqAction);
            // The handler unsubscribes itself, so the follow-up runs only once.
            Action delgt = null;
            delgt = delegate
            {
                seqAction.Done -= delgt;
                userPlayerComponents.textHandName.Text = this.GetHandName(userHand.name);
                MiniGamePlugin.SetVisibility(userPlayerComponents.textHandName, true);

                userPlayerComponents.textHandDescr.Text = GetHandDescription(userHand, handsCombination);
                MiniGamePlugin.SetVisibility(userPlayerComponents.textHandDescr, true);

                // The other seats reveal concurrently, each labelling its own hand when its cards
                // finish flipping.
                for (int i = 0; i < iconsCount; i++)
                {
                    if (m_lastSelection != i)
                    {
                        var playerCompnts = playersComponents[this.GetButtonIndexForSelection(i)];
                        var hand = handsCombination.handsByPlace[iconPlaces[i]];

                        playerCompnts.StartShowdown(GetCardSprites(hand.cards), this.m_animCardBackRotate, this.m_animCardFaceRotate, actionBuilder, game, this, () =>
                        {
                            playerCompnts.textHandName.Text = GetHandName(hand.name);
                            MiniGamePlugin.SetVisibility(playerCompnts.textHandName, true);

                            playerCompnts.textHandDescr.Text = GetHandDescription(hand, handsCombination);
                            MiniGamePlugin.SetVisibility(playerCompnts.textHandDescr, true);
                        });
                    }
                }

                //показываем результат с задержкой
                BuildDelayedAction(new MiniGamePlugin.DelayedAction(
                    () => ShowPlacesAndWins(response, iconPlaces)
                    ), 1000);
            };
            seqAction.Done += delgt;
            this.AddActivator(activator, true);
        }

        /// <summary>
        /// Appends to actions, in order: the back appears (it is attached on Beginning), an
        /// optional delay, and the back flips (on Done it is detached, its actions cleared and its
        /// state restored). Then the face flips in. The face is attached hidden right away and
        /// shown when its flip begins. Each action is also stored in the sprite's Actions under the
        /// animation's name.
        /// </summary>
        private void BuildShowdownAnimtn(SpriteSceneObject cardBackSprite, SpriteSceneObject cardSprite, SceneObject cardPlaceholder, Animation animAppear,
            EmptyAction delayAction, Animation animBackRotate, Animation animFaceRotate, ActionBuilder actionBuilder, SlotsGame game, List<AbstractIntervalAction> actions)
        {
            var prevStateCardBack = Utils.BackupState(cardBackSprite);
            var action = Utils.BuildAction(cardBackSprite, animAppear, actionBuilder, game);
            cardBackSprite.Actions[animAppear.Name] = action;
            action.Beginning += delegate
            {
                cardPlaceholder.AddChild(cardBackSprite);
                this.RefreshSprite(cardBackSprite);
            };
            actions.Add(action);

            if (delayAction != null)
            {
                actions.Add(delayAction);
            }

            action = Utils.BuildAction(cardBackSprite, animBackRotate, actionBuilder, game);
            cardBackSprite.Actions[animBackRotate.Name] = action;
            action.Done += delegate
            {
                cardPlaceholder.RemoveChild(cardBackSprite);
                cardBackSprite.Actions.Clear();
                Utils.RestoreState(cardBackSprite, prevStateCardBack);
            };
            actions.Add(action);

            MiniGamePlugin.SetVisibility(cardSprite, false);
            cardPlaceholder.AddChild(cardSprite);
            this.RefreshSprite(cardSprite);
            action = Utils.BuildAction(cardSprite, animFaceRotate, actionBuilder, game);
            cardSprite.Actions[animFaceRotate.Name] = action;
            action.Beginning += delegate
            {
                MiniGamePlugin.SetVisibility(cardSprite, true);
            };
            action.Done += delegate
            {
                cardSprite.Actions.Clear();
            };
            actions.Add(action);
        }

        /// <summary>
        /// Attaches the face hidden right away and shows it as the slide begins. Its stored actions
        /// are cleared when the slide ends.
        /// </summary>
        private void BuildSlideAnimtn(SpriteSceneObject cardSprite, SceneObject cardPlaceholder, Animation animSlide, ActionBuilder actionBuilder, SlotsGame game, List<AbstractIntervalAction> actions)
        {
            MiniGamePlugin.SetVisibility(cardSprite, false);
            cardPlaceholder.AddChild(cardSprite);
            this.RefreshSprite(cardSprite);
            var action = Utils.BuildAction(cardSprite, animSlide, actionBuilder, game);
            cardSprite.Actions[animSlide.Name] = action;
            action.Beginning += delegate
            {
                MiniGamePlugin.SetVisibility(cardSprite, true);
            };
            action.Done += delegate
            {
                cardSprite.Actions.Clear();
            };
            actions.Add(action);
        }

        /// <summary>
        /// From round 2 on, it first fades the info panel, stops the scrolling message and removes
        /// that message from the scene. It then marks each seat as placed or last, shows amounts
        /// and plates, updates totals, and either finishes or offers the next round.
        /// </summary>
        private void ShowPlacesAndWins(BonusLevelResponse response, int[] iconPlaces)
        {
            if (this.IsDisposed)
            {
                return;
            }

            int btnsCount;

            if (this.m_currRound > 1)
            {
                var refColor = this.m_infoPanelContainer.Model.Color.ARGB;
                var hideMessageAction = Plugin.Utils.BuildAction(this.m_infoPanelContainer,
                    this.m_animDisappear, this.m_actionBuilder,
                    this.m_game);
                hideMessageAction.Done +=
                    delegate
                    {
                        MiniGamePlugin.SetVisibility(this.m_infoPanelContainer, false);
                        this.m_infoPanelContainer.Model.Color = new Evtero.Color(refColor);
                        this.RemoveFromMainScene(this.m_infoPanelMessages[this.m_currRound - 2], false);

                        if (this.m_InfoTextRunningActvtr != null)
                        {
                            this.m_InfoTextRunningActvtr.Stop();
                            this.m_InfoTextRunningActvtr = null;
                        }
                    };
                this.AddActivator(new ActionActivator(this.m_game, hideMessageAction), true);
            }

            btnsCount = this.m_btnsOfRound[this.m_currRound - 1].Length;
            var playersComponents = this.m_playersComponents;
            // The user wins when levelAmount is non-zero and the user's place is not the last one.
            // With four seats, place 2 wins and place 3 loses.
            bool isUserWinner = Math.Abs(response.levelAmount) > 0 && iconPlaces[m_lastSelection] < btnsCount - 1;

            for (int i = 0; i < btnsCount; i++)
            {
                var playerCompnts = playersComponents[GetButtonIndexForSelection(i)];
                SpriteSceneObject placePlate;
                int placeForIcons = iconPlaces[i];

                // Only the place btnsCount-1 counts as lost. With 6 seats that is place 5, and
                // with 2 seats it is place 1.
                bool isLostBtn = placeForIcons >= btnsCount - 1;
                bool isLostBtnInFall = this.m_currRound >= 1 & isLostBtn;

                MiniGamePlugin.SetVisibility(playerCompnts.username, false);
                // text lose / win / nowin
                if (isLostBtnInFall)
                {
                    // The user's own last-place seat shows "no win", and another player's shows
                    // "lose".
                    MiniGamePlugin.SetVisibility((i == response.userSelection ? playerCompnts.textstaticNoWin : playerCompnts.textstaticLose), true);

                    placePlate = this.m_placePlateLost;

                    // A single shared lost-highlight sprite, since one seat is last each round.
                    // The reference is kept so Hide can detach it next round.
                    playerCompnts.button.AddChild(this.m_spriteHighlightedLostBtn);
                    RefreshSprite(this.m_spriteHighlightedLostBtn);
                    playerCompnts.spriteHighlightedLostBtn = this.m_spriteHighlightedLostBtn;

                    // Drops the last-placed player's id so it does not return next round. For the
                    // user's seat the id is int.MaxValue and nothing is removed.
                    this.m_fakePlayersIds.Remove(playerCompnts.playerId);
                }
                else
                {
                    if (isLostBtn)
                    {
                        placePlate = this.m_placePlateLost;

                        playerCompnts.button.AddChild(this.m_spriteHighlightedLostBtn);
                        RefreshSprite(this.m_spriteHighlightedLostBtn);
                        playerCompnts.spriteHighlightedLostBtn = this.m_spriteHighlightedLostBtn;

                        this.m_fakePlayersIds.Remove(playerCompnts.playerId);
                    }
                    else
                    {
                        // Place 0 uses the plate loaded from _i_place1, place 1 uses _i_place2,
                        // and so on.
                        placePlate = this.m_placesPlates[placeForIcons];
                        MiniGamePlugin.SetVisibility(playerCompnts.spriteHighlightedBtn, true);

                        // fireworks
                        if (m_currRound == 5 & isUserWinner)
                        {
                            // With only two seats in round 5, a winning user holds the only placed
                            // seat, so this block runs once. It starts three looping particle
                            // systems centred in the fireworks1 to fireworks3 placeholders, and
                            // BuildFinishScene stops them.
                            const int fireworksCount = 3;
                            var actions = new List<AbstractIntervalAction>(fireworksCount);
                            var path = this.GetRoundPath();
                            for (int k = 0; k < fireworksCount; k++)
                            {
                                var plhold = this.m_mainSceneContainer.FindById<SceneObject>(string.Format("fireworks{0}.placeholder", k + 1));
                                var pos = new Vector2D(plhold.Model.Size.Width / 2f, plhold.Model.Size.Height / 2f);
                                var partSysObj = new ParticleSceneObject(this.m_game, this.m_roundContentManager, path + string.Format("fireorks{0}.pex", k + 1));
                                plhold.AddChild(partSysObj);
                                partSysObj.ParticleSystem.EmitterPosition = pos;
                                actions.Add(new RepeatAction(new ParticlesAction(partSysObj.ParticleSystem)));
                            }

                            this.m_5thRoundActvtr = new ActionActivator(this.m_game, new ParallelAction(actions));
                            m_5thRoundActvtr.Start();
                        }
                    }

                    // text win
                    if (playerCompnts.textstaticYouWin != null)
                    {
                        // The user's own seat shows "you win" when that text exists, and other
                        // seats show the plain win text. The amount below comes from the seat's
                        // entry in response.icons.
                        MiniGamePlugin.SetVisibility((i == response.userSelection ? playerCompnts.textstaticYouWin : playerCompnts.textstaticWin), true);
                    }
                    else
                    {
                        MiniGamePlugin.SetVisibility(playerCompnts.textstaticWin, true);
                    }
                    MiniGamePlugin.SetVisibility(playerCompnts.textWin, true);

                    // total win
                    playerCompnts.textWin.Text = StringFormater.StringSeparatedByCommaFromNumber(response.icons[i]);
                }

                // place
                playerCompnts.place.AddChild(placePlate);
                // The plate goes on the seat's place holder, and Hide removes it next round.
                RefreshSprite(placePlate);
            }

            ((Button)m_selectionControls[this.GetButtonIndexForSelection(this.m_lastSelection)]).Enable = true;

            this.m_soundManager.Play(isUserWinner ? "item_win" : "item_lose", false, false);

            // The running total is replaced with the response amount, not added to it.
            this.m_totalWin = response.amount;
            this.UpdateTotalWinText();

            // A bonusState of CLOSED in any letter case ends the game after 4000 ms with the
            // response's totals. Otherwise the next-round button and its text fade in after 2000
            // ms, and their colours are restored once the fade ends.
            if (response.bonusState != null && response.bonusState.ToUpperInvariant().Equals("CLOSED"))
            {
                const double finishDelay = 4000;
                this.Finish(new FinishResult(response.totalWin, response.totalbet, isUserWinner, true), finishDelay);
            }
            else
            {
                var refColor = m_btnNextRound.Model.Color;
                var showNextBtnAct = new ParallelAction(
                    Plugin.Utils.BuildAction(m_btnNextRound, this.m_animAppear, this.m_actionBuilder, this.m_game),
                    Plugin.Utils.BuildAction(m_textstaticNextRound, this.m_animAppear, this.m_actionBuilder, this.m_game)
                    );
                var emptyAction = new EmptyAction { Duration = 2000 };
                var seqAction = new SequenceAction(emptyAction, showNextBtnAct);
                showNextBtnAct.Beginning +=
                    delegate
                    {
                        MiniGamePlugin.SetVisibility(m_btnNextRound, true);
                        MiniGamePlugin.SetVisibility(m_textstaticNextRound, true);
                    };
                seqAction.Done +=
                    delegate
                    {
                        m_btnNextRound.Model.Color = refColor;
                        m_textstaticNextRound.Model.Color = refColor;
                    };
                AddActivator(new ActionActivator(m_game, seqAction), true);
            }
        }

        /// <summary>
        /// Stops the background track named after the current round before the finish screen is
        /// built.
        /// </summary>
        protected override void ShowFinishScreen(FinishResult result)
        {
            if (this.m_soundManager != null)
            {
                this.m_soundManager.Stop("bg_music" + this.m_currRound);
            }
            base.ShowFinishScreen(result);
        }

        /// <summary>
        /// Stores the reply for ShowResults. The user's selection is read from the response, and
        /// localSelection is not used.
        /// </summary>
        protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection)
        {
            this.m_lastResponse = response;
            this.ShowResults();
        }

        /// <summary>
        /// Also writes the current round number into the round text.
        /// </summary>
        protected override void UpdateTotalWinText()
        {
            base.UpdateTotalWinText();

            m_textRound.Text = String.Concat(m_currRound);
        }

        /// <summary>
        /// Gathers the hole cards at playerCardsInvolved and the community cards at
        /// communityCardsInvolved, then sorts them by rank, highest first, ignoring suit. K, K, 8
        /// from the table and K, 8 in hand give K K K 8 8.
        /// </summary>
        private List<Card> GetCardsInvolved(Hand hand, HandsCombination handsCombination)
        {
            var cardsInvolved = new List<Card>(hand.communityCardsInvolved.Length + hand.playerCardsInvolved.Length);
            foreach (int i in hand.playerCardsInvolved) cardsInvolved.Add(hand.cards[i]);
            foreach (int i in hand.communityCardsInvolved) cardsInvolved.Add(handsCombination.communityCards[i]);

            cardsInvolved.Sort(delegate(Card c1, Card c2)
            {
                return c1.card < c2.card ? 1 : c1.card > c2.card ? -1 : 0;
            });
            return cardsInvolved;
        }

        /// <summary>
        /// Display name for each hand kind. An unknown value gives an empty string.
        /// </summary>
        private string GetHandName(HAND_NAME name)
        {
            switch (name)
            {
                case HAND_NAME.ROYAL_FLUSH:
                    return "Royal Flush";
                case HAND_NAME.STRAIGHT_FLUSH:
                    return "Straight flush";
                case HAND_NAME.QUADS:
                    return "Four of a kind";
                case HAND_NAME.FULL_HOUSE:
                    return "Full house";
                case HAND_NAME.FLUSH:
                    return "Flush";
                case HAND_NAME.STRAIGHT:
                    return "Straight";
                case HAND_NAME.TRIPS:
                    return "Three of a kind";
                case HAND_NAME.TWO_PAIR:
                    return "Two pair";
                case HAND_NAME.ONE_PAIR:
                    return "One pair";
                case HAND_NAME.HIGH_CARD:
                    return "High card";
            }
            return "";
        }

        /// <summary>
        /// Inverse of Card.GetSuitIndex: 0 to 3 give Clubs, Spades, Diamonds and Hearts.
        /// </summary>
        private string GetSuitName(Card card)
        {
            switch (card.suit)
            {
                case 0:
                    return "Clubs";
                case 1:
                    return "Spades";
                case 2:
                    return "Diamonds";
                case 3:
                    return "Hearts";
            }
            return "";
        }

        /// <summary>
        /// Indices below 9 print as the number index+2, so 8 prints "10". Indices 9 to 12 print J,
        /// Q, K and A.
        /// </summary>
        private string GetCardName(Card card)
        {
            if (card.card < 9) return "" + (card.card + 2);

            switch (card.card)
            {
                case 9:
                    return "J";
                case 10:
                    return "Q";
                case 11:
                    return "K";
                case 12:
                    return "A";
            }
            return "";
        }

        /// <summary>
        /// Reads fixed positions of the descending card list. Flush and straight flush give the
        /// suit of the highest card. Full house uses positions 0 and 3, two pair uses 0 and 2, and
        /// quads, trips, one pair and high card use position 0. Straight appends " High". Hearts A,
        /// Q with table K, 10, 8 of hearts give "Hearts".
        /// </summary>
        private string GetHandDescription(Hand hand, HandsCombination communityCards)
        {
            switch (hand.name)
            {
                case HAND_NAME.STRAIGHT_FLUSH:
                case HAND_NAME.FLUSH:
                    return GetSuitName(GetCardsInvolved(hand, communityCards)[0]);
                case HAND_NAME.FULL_HOUSE:
                    {
                        var cards = GetCardsInvolved(hand, communityCards);
                        return GetCardName(cards[0]) + "'s over " + GetCardName(cards[3]) + "'s";
                    }
                case HAND_NAME.QUADS:
                case HAND_NAME.TRIPS:
                case HAND_NAME.ONE_PAIR:
                    return GetCardName(GetCardsInvolved(hand, communityCards)[0]) + "'s";
                case HAND_NAME.STRAIGHT:
                    return GetCardName(GetCardsInvolved(hand, communityCards)[0]) + " High";
                case HAND_NAME.TWO_PAIR:
                    {
                        var cards = GetCardsInvolved(hand, communityCards);
                        return GetCardName(cards[0]) + "'s and " + GetCardName(cards[2]) + "'s";
                    }
                case HAND_NAME.HIGH_CARD:
                    return GetCardName(GetCardsInvolved(hand, communityCards)[0]);
            }
            return "";
        }

        /// <summary>
        /// A losing screen shows the round reached. A winning screen stops the round-5 fireworks if
        /// they were started.
        /// </summary>
        protected override SceneObject BuildFinishScene(bool isWinning)
        {
          var finishScene = base.BuildFinishScene(isWinning);
            if (!isWinning)
            {
                var round = finishScene.FindById<TextSceneObject>("round.text");
              round.Text = String.Concat(m_currRound);
            }
            else if (m_5thRoundActvtr != null)
            {
              this.m_5thRoundActvtr.Stop();
              this.m_5thRoundActvtr = null;
            }
            return finishScene;
        }

        /// <summary>
        /// One scripted deal: handsByPlace[0] is shown for the seat in place 0, and communityCards
        /// fill the table slots 0 to 4.
        /// </summary>
        private struct HandsCombination
        {
            internal readonly Hand[] handsByPlace;
            internal readonly Card[] communityCards;

            internal HandsCombination(Hand[] handsByPlace, Card[] communityCards)
            {
                this.handsByPlace = handsByPlace;
                this.communityCards = communityCards;
            }
        }

        /// <summary>
        /// Two hole cards plus index lists into the hole cards and the community cards. Note that
        /// the constructor takes the community indices before the hole-card indices.
        /// </summary>
        private struct Hand
        {
            internal readonly Card[] cards;
            internal readonly int[] playerCardsInvolved;
            internal readonly int[] communityCardsInvolved;
            internal readonly HAND_NAME name;

            internal Hand(Card first, Card second, int[] communityCardsInvolved, int[] playerCardsInvolved, HAND_NAME name)
            {
                this.cards = new Card[2];
                this.cards[0] = first;
                this.cards[1] = second;
                this.communityCardsInvolved = communityCardsInvolved;
                this.playerCardsInvolved = playerCardsInvolved;
                this.name = name;
            }
        }

        /// <summary>
        /// suit is 0..3 (c, s, d, h), and card is a rank index 0..12 for ranks 2 to A, matching
        /// BuildSpriteSuit and GetCardName.
        /// </summary>
        private struct Card
        {
            internal readonly int suit;
            internal readonly int card;

            /// <summary>
            /// Numeric ranks 2 to 10 are stored as rank minus 2, so 9 becomes 7. Ranks above 10
            /// throw here, and ranks below 2 throw in the private range check.
            /// </summary>
            internal Card(string suit, int card)
                : this(GetSuitIndex(suit), card - 2)
            {
                if (card > 10)
                {
                    throw new ArgumentException();
                }
            }

            internal Card(string suit, string card)
                : this(GetSuitIndex(suit), GetCardIndex(card))
            {
            }

            private Card(int suit, int card)
            {
                if (suit < 0 || suit > 3 || card < 0 || card > 12)
                {
                    throw new ArgumentException();
                }
                this.suit = suit;
                this.card = card;
            }

            /// <summary>
            /// Only lowercase c, s, d and h are accepted. Anything else throws.
            /// </summary>
            private static int GetSuitIndex(string suit)
            {
                switch (suit)
                {
                    case "c":
                        return 0;
                    case "s":
                        return 1;
                    case "d":
                        return 2;
                    case "h":
                        return 3;
                }
                throw new ArgumentException();
            }

            /// <summary>
            /// Only uppercase J, Q, K and A are accepted, giving 9 to 12. Anything else throws.
            /// </summary>
            private static int GetCardIndex(string card)
            {
                switch (card)
                {
                    case "J":
                        return 9;
                    case "Q":
                        return 10;
                    case "K":
                        return 11;
                    case "A":
                        return 12;
                }
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Ordered from strongest to weakest. GetHandName and GetHandDescription switch on these
        /// values.
        /// </summary>
        private enum HAND_NAME
        {
            ROYAL_FLUSH,
            STRAIGHT_FLUSH,
            QUADS,
            FULL_HOUSE,
            FLUSH,
            STRAIGHT,
            TRIPS,
            TWO_PAIR,
            ONE_PAIR,
            HIGH_CARD
        }

        /// <summary>
        /// Callback run by StartShowdown after a seat's last card has flipped.
        /// </summary>
        private delegate void ShowdownFinished();

        /// <summary>
        /// The widgets and state of one seat, built in BuildMainScene and reset by Hide or
        /// SetInitialVisibility each round.
        /// </summary>
        private class PlayerComponents
        {
            /// <summary>
            /// Index into m_playerIcons and m_playerNames for a drawn player, or int.MaxValue for
            /// the user's seat.
            /// </summary>
            internal int playerId;
            internal readonly SceneObject[] highlightedCards = new SceneObject[2];
            internal readonly SceneObject[] cardsPlaceholders = new SceneObject[2];
            internal readonly SceneObject[] cardBacks = new SceneObject[2];
            /// <summary>
            /// True after SetInitialVisibility and false after Hide.
            /// </summary>
            internal bool initialVisibile;
            internal SceneObject textstaticSitHere;
            internal SceneObject textstaticLose;
            internal SceneObject textstaticWin;
            internal SceneObject textstaticYouWin;
            internal SceneObject textstaticNoWin;
            internal TextSceneObject textWin;
            internal SceneObject place;
            internal SceneObject userpic;
            internal TextSceneObject username;
            internal TextSceneObject textHandDescr;
            internal TextSceneObject textHandName;
            internal Button button;
            internal SpriteSceneObject spriteHighlightedBtn;
            internal SpriteSceneObject spriteHighlightedLostBtn;
            internal AbstractIntervalAction highlightAction;

            private ActionActivator m_activator;

            /// <summary>
            /// Shows the seat as empty and available: card backs and "sit here" visible, everything
            /// else cleared.
            /// </summary>
            internal void SetInitialVisibility()
            {
                this.Hide(false);
            }

            internal void Hide()
            {
                this.Hide(true);
            }

            /// <summary>
            /// Removes plates, avatars or icons, and revealed faces. It shows or hides the backs
            /// and "sit here" label according to totally, hides all result texts and glows, and
            /// detaches the shared lost highlight.
            /// </summary>
            private void Hide(bool totally)
            {
                this.initialVisibile = !totally;

                this.place.RemoveAllChildren();
                this.userpic.RemoveAllChildren();
                // The child list is copied before removal so the loop is not iterating the
                // collection it changes. Card backs stay attached.
                foreach (var cardPlacehld in this.cardsPlaceholders)
                {
                    foreach (var obj in cardPlacehld.Components.All.Cast<SceneObject>().ToList())
                    {
                        if (!this.cardBacks.Contains(obj))
                        {
                            cardPlacehld.RemoveChild(obj);
                        }
                    }
                }

                MiniGamePlugin.SetVisibility(this.textstaticSitHere, !totally);
                MiniGamePlugin.SetVisibility(this.cardBacks[0], !totally);
                MiniGamePlugin.SetVisibility(this.cardBacks[1], !totally);

                MiniGamePlugin.SetVisibility(this.username, false);
                MiniGamePlugin.SetVisibility(this.highlightedCards[0], false);
                MiniGamePlugin.SetVisibility(this.highlightedCards[1], false);
                MiniGamePlugin.SetVisibility(this.textstaticLose, false);
                MiniGamePlugin.SetVisibility(this.textstaticWin, false);
                if (this.textstaticYouWin != null)
                {
                    MiniGamePlugin.SetVisibility(this.textstaticYouWin, false);
                }
                MiniGamePlugin.SetVisibility(this.textWin, false);
                MiniGamePlugin.SetVisibility(this.textHandDescr, false);
                MiniGamePlugin.SetVisibility(this.textHandName, false);
                MiniGamePlugin.SetVisibility(this.spriteHighlightedBtn, false);
                if (this.spriteHighlightedLostBtn != null)
                {
                    this.button.RemoveChild(this.spriteHighlightedLostBtn);
                    this.spriteHighlightedLostBtn = null;
                }
            }

            /// <summary>
            /// Builds a sequence that flips each back away and each face in, in the order back 0,
            /// face 0, back 1, face 1. Faces are attached hidden right away. The activator is
            /// started directly, and showdownFinished runs once when the sequence ends.
            /// </summary>
            internal void StartShowdown(SpriteSceneObject[] cardSprites, Animation animDesc1, Animation animDesc2, ActionBuilder actionBuilder, SlotsGame game,
                MiniGame7 miniGame, ShowdownFinished showdownFinished = null)
            {
                var actions = new List<AbstractIntervalAction>(4);
                for (int i = 0; i < cardSprites.Length; i++)
                {
                    var cardBackSprite = this.cardBacks[i];
                    var prevStateCardBack = Plugin.Utils.BackupState(cardBackSprite);
                    var action = Plugin.Utils.BuildAction(cardBackSprite, animDesc1, actionBuilder, game);
                    action.Done +=
                        delegate
                        {
                            MiniGamePlugin.SetVisibility(cardBackSprite, false);
                            Plugin.Utils.RestoreState(cardBackSprite, prevStateCardBack);
                        };
                    actions.Add(action);

                    var cardSprite = cardSprites[i];
                    MiniGamePlugin.SetVisibility(cardSprite, false);
                    this.cardsPlaceholders[i].AddChild(cardSprite);
                    miniGame.RefreshSprite(cardSprite);
                    action = Plugin.Utils.BuildAction(cardSprite, animDesc2, actionBuilder, game);
                    action.Beginning +=
                        delegate
                        {
                            MiniGamePlugin.SetVisibility(cardSprite, true);
                        };
                    actions.Add(action);
                }

                var seqAction = new SequenceAction(actions);
                this.m_activator = new ActionActivator(game, seqAction);

                // When a callback is given, the handler calls it and then unsubscribes itself.
                // Either way, m_activator is cleared.
                Action delgt = null;
                delgt = delegate
                {
                    this.m_activator = null;
                    if (showdownFinished != null)
                    {
                        showdownFinished();
                        seqAction.Done -= delgt;
                    }
                };
                seqAction.Done += delgt;

                m_activator.Start();
            }
        }
    }
}

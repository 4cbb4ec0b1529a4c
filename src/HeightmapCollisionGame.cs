/*
 * Runs the whole game for a ball rolling over height-mapped levels: Update passes through a chain
 * of early returns (guide shown, sign-out, splash, timed pause, screen fade, storage-device wait,
 * start prompt, level exit) before it sends input to menus, the shop or the player, and Draw
 * renders a splash or else terrain, objects and player through a bloom component with a sprite HUD
 * on top. Level changes take two steps: RequestLevelLoad records a name and starts a fade-out, and
 * ActuallyLoadLevel runs when that fade ends, disposing the old Level and picking music from the
 * level number. SaveGame writes progress one value per line through Global.SaveDevice, and
 * LoadGame reads it back in the same order. Camera zoom is the single parameter m_CamT, which
 * interpolates the chase camera between fixed near and far offsets. The shop, menus and tip line
 * share m_MenuState and TipString with the draw code, which consumes and clears the per-frame
 * values.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Globalization;
using EldaZa;
using EasyStorage;

namespace HeightmapCollision
{

    /// <summary>
    /// Sample showing how to use the HeightMapInfo content pipeline extension
    /// to implement collision and "walking" over a terrain height map.
    /// </summary>
    public class HeightmapCollisionGame : Game
    {
        /// <summary>
        /// Filled in from outside each frame it should show; DrawStarInfo draws that many star
        /// slots and then resets both counters to zero, so a value not set again before the next
        /// draw disappears.
        /// </summary>
        public int m_StarInfoNumFound = 0;
        public int m_StarInfoNumPossible = 0;
        private Texture2D m_StarInfoFrame;
        private Texture2D m_StarInfoFound;
        private Texture2D m_StarInfoNotFound;
        /// <summary>
        /// Drawn behind the tip line only when no menu is open (see DrawTipString).
        /// </summary>
        private Texture2D m_ToolTipFrame;
        private Texture2D m_ButtonImage_A;
        private Texture2D m_ButtonImage_B;
        private Texture2D m_ButtonImage_RStick;
        /// <summary>
        /// Text for the bottom tip line. DrawTipString splits it on TS_SEP, draws a button image
        /// for each token equal to BTN_A, BTN_B or BTN_RSTICK and plain text for the rest, then
        /// empties it, so callers must set it again every frame.
        /// </summary>
        public string TipString { get; set; }
        /// <summary>
        /// Doubles as the token delimiter in tip strings and as the field separator in the
        /// save-file lines for cleared levels, purchases and stars, so neither tip text tokens nor
        /// level names may contain it.
        /// </summary>
        const string TS_SEP = "|";
        const string BTN_A = "[A]";
        const string BTN_B = "[B]";
        const string BTN_RSTICK = "[RSTICK]";
        /// <summary>
        /// Wrapping the button name in separators makes it split out as its own token. For example
        /// "Press " + TOKEN_A_BUTTON + " to jump" splits into "Press ", "[A]", " to jump", and the
        /// middle token is drawn as the A button image.
        /// </summary>
        public const string TOKEN_A_BUTTON = TS_SEP + BTN_A + TS_SEP;
        public const string TOKEN_B_BUTTON = TS_SEP + BTN_B + TS_SEP;
        public const string TOKEN_RSTICK = TS_SEP + BTN_RSTICK + TS_SEP;

        /// <summary>
        /// Sizes StarsCleared, the number of star flags written to the save file, and the
        /// denominator of the HUD star counter.
        /// </summary>
        private const int TOTAL_STARS = 50;
        public const int COIN_MAX = 9999;
        const string tok = "|";
        
        /// <summary>
        /// Static and shared: DrawModel reads its View and Projection for every mesh, and
        /// ZoomCamera and UpdateCameraChaseTarget steer it.
        /// </summary>
        public static ChaseCamera Camera = new ChaseCamera();

        /// <summary>
        /// Near and far ends of the zoom range; ZoomCamera interpolates between the pairs by
        /// m_CamT. At m_CamT 0.5 the position offset is (0, 900, 225) and the look-at offset is (0,
        /// 200, 60).
        /// </summary>
        private static Vector3 m_MinCamOffset = new Vector3(0,300, 225);
        private static Vector3 m_MaxCamOffset = new Vector3(0,1500, 225);
        private static Vector3 m_MinCamLookAtOffset = new Vector3(0,75, 30);
        private static Vector3 m_MaxCamLookAtOffset = new Vector3(0, 325, 90);

        /// <summary>
        /// Fixed camera framing used instead of the zoom interpolation while IsCredits is set.
        /// </summary>
        private static Vector3 m_CreditsCamOffset = new Vector3(0,148,472);
        private static Vector3 m_CreditsCamLookAtOffset = new Vector3(0, 17, -118);

        /// <summary>
        /// Current zoom in [0, MaxZoom], 0 being closest. m_CamTTarget is the zoom the camera eases
        /// to at the end of the title-to-play transition; LoadGame fills it from the value SaveGame
        /// wrote from m_CamT.
        /// </summary>
        private static float m_CamT = 0.5f;
        private static float m_CamTTarget = 0.5f;
        /// <summary>
        /// Zoom forced while the start prompt or title menu is up, and the starting point of the
        /// transition into play.
        /// </summary>
        const float m_TitleCamZoom = 0.5f;
        /// <summary>
        /// BeginGame copies this into m_CurCamTransTime to start the camera move from the title
        /// view down to the player.
        /// </summary>
        const float m_CamTransTime = 1;
        /// <summary>
        /// Turns the purchased ZoomLevel into the largest allowed m_CamT; levels outside 1 to 5 get
        /// the level-1 cap. At ZoomLevel 3 the cap is 0.7, so the camera height offset can reach
        /// 300 + 0.7 × 1200 = 1140.
        /// </summary>
        public float MaxZoom
        {
            get
            {
                switch (ZoomLevel)
                {
                    case 1:
                        return 0.5f;
                    case 2:
                        return 0.6f;
                    case 3:
                        return 0.7f;
                    case 4:
                        return 0.8f;
                    case 5:
                        return 1.0f;
                    default:
                        return 0.5f;
                }
            }
        }
        /// <summary>
        /// Adds amount to m_CamT, clamps it to [0, MaxZoom] and sets both camera offsets from the
        /// result. Calling it with 0 just reapplies m_CamT after other code changed it directly.
        /// Example: m_CamT 0.45 plus 0.1 at ZoomLevel 1 clamps to 0.5.
        /// </summary>
        public void ZoomCamera(float amount)
        {            
            m_CamT = MathHelper.Clamp(m_CamT + amount   , 0, MaxZoom);
            Camera.DesiredPositionOffset = Vector3.Lerp(m_MinCamOffset, m_MaxCamOffset, m_CamT);
            Camera.LookAtOffset = Vector3.Lerp(m_MinCamLookAtOffset, m_MaxCamLookAtOffset, m_CamT);
        }


        /// <summary>
        /// Music fade state read by UpdateMusic: m_CurMusicFadeTime counts down from
        /// m_MusicFadeLength while the volume moves from m_FadeVolFrom to m_FadeVolTo.
        /// m_CurDuckTime counts down a duck, after which the volume fades back to m_MusicVolume.
        /// </summary>
        const float m_TotalMusicFadeTime = 0.25f;
        const float m_TotalDuckFadeTime = 0.1f;
        private float m_CurMusicFadeTime = 0;
        float m_MusicFadeLength = m_TotalMusicFadeTime;
        float m_FadeVolFrom = 0;
        float m_FadeVolTo = 0.8f;
        private float m_CurDuckTime = 0;        
        private Model m_TrialBlock;
        private Texture2D m_TrialBlockTexture;
        /// <summary>
        /// The trial block is drawn and checked only on the Title level in trial mode. LoadContent
        /// builds m_TrialBlockArea in the X/Z plane around this position: X 50 to 102, Z 217 to
        /// 267.
        /// </summary>
        private Vector3 m_TrialBlockPos = new Vector3(76, 5, 252);
        Rectangle m_TrialBlockArea;
        /// <summary>
        /// Purchased zoom level, 1 to 5; saved, drives MaxZoom, and sets the Zoom Out price in
        /// RefreshLeveledItems.
        /// </summary>
        public int ZoomLevel = 1;
        /// <summary>
        /// Recomputed by UpdateCredits every frame as a point 150 units along −X from the credits
        /// level's second object; the credits camera and star wall follow it.
        /// </summary>
        private Vector3 m_CreditsChaseTarget;
        /// <summary>
        /// Exists only while the Credits level is loaded; ActuallyLoadLevel destroys it before
        /// loading anything else.
        /// </summary>
        private FireworkManager m_FireworksManager;
        private Texture2D SplashTexture;
        private Vector3 m_TitleCamPos = new Vector3(214.978f, 507.8956f, 263.08145f);
        /// <summary>
        /// Counts down from TOTAL_SPLASH_TIME. While it is above zero, Update returns early and
        /// Draw shows only the splash image.
        /// </summary>
        private float m_SplashTime = 5;
        private const float TOTAL_SPLASH_TIME = 5;
        /// <summary>
        /// Length of the splash fade at each end. At m_SplashTime 4.5 the image is at (5 − 4.5) / 1
        /// = half brightness fading in; at 0.25 it is at a quarter brightness fading out.
        /// </summary>
        private const float SPLASH_FADE_TIME = 1;
        /// <summary>
        /// True while "Press Start" is shown. Update then polls all four gamepads for Start or A,
        /// and HandleSignOut and the StartScreen load set it back.
        /// </summary>
        public bool AwaitingStartPress = true;
        /// <summary>
        /// Pulse state for the "Press Start" text: the colour is interpolated from the previous
        /// target to the current one, and the targets swap every 0.75 s.
        /// </summary>
        Color m_CurPressStartColor = Color.Yellow;
        Color m_CurPressStartColorTarget = Color.LightBlue;
        Color m_PrevPressStartColorTarget = Color.LightYellow;
        float m_CurPressStartTime = 0;
        /// <summary>
        /// Opacity of the black full-screen overlay. HandleInput ignores the player while it is
        /// above zero.
        /// </summary>
        private float m_CurFadeAlpha = 1;
        /// <summary>
        /// Each label is also the start of its Settings entry text; UpdateOptionsText appends the
        /// tick bar after it, and the trailing spaces line the two bars up.
        /// </summary>
        const string SOUND_VOL_OPTION = "Sound Volume   ";
        const string MUSIC_VOL_OPTION = "Music Volume    ";
        /// <summary>
        /// Width of each volume bar in characters; a volume of 0.5 gives 10 'I' and 10 '.'.
        /// </summary>
        const int NUM_VOL_TICKS = 20;
        /// <summary>
        /// Direction of the screen fade: when true the overlay goes from opaque to clear; when
        /// false it goes clear to opaque and, on finishing, triggers the pending level load.
        /// </summary>
        bool m_FadeIn = true;
        Vector3 m_EndingSequenceStartPosition = Vector3.Zero;
        const float m_TotalFadeTime = 1;

        /// <summary>
        /// The shop prompt appears when the ball is within m_ShopRadius of m_ShopPos +
        /// m_ShopOffset, which is the point (−78, 5, −145).
        /// </summary>
        Vector3 m_ShopPos = new Vector3(-78, 5, -195);
        Vector3 m_ShopOffset = new Vector3(0, 0, 50);
        float m_ShopRadius = 20;
        #region properties

        /// <summary>
        /// Built on each Credits load; UpdateCredits and Draw use it only while IsCredits is set.
        /// </summary>
        CreditsStarWall csw;
        /// <summary>
        /// While set, Update only ticks CurrentLevel and skips input, menus and camera;
        /// RequestLevelLoad clears it.
        /// </summary>
        public bool AwaitingLevelExit = false;
        /// <summary>
        /// Set by ActuallyLoadLevel from the level name. It switches the camera, drawing, credits
        /// update and input handling to their credits paths.
        /// </summary>
        public bool IsCredits = false;

        /// <summary>
        /// Indexed by star ID. GetStarInfo maps level names to ranges of these indices, and the
        /// array is saved as one flag per star.
        /// </summary>
        public bool[] StarsCleared = new bool[TOTAL_STARS];
        /// <summary>
        /// LoadContent fills Title, Settings, Pause and ExitConfirm. Store has no entry here: the
        /// shop is drawn by DrawMenus and driven by UpdateStore, so code that indexes this
        /// dictionary must not pass Store.
        /// </summary>
        Dictionary<MenuState, Menu> m_Menus = new Dictionary<MenuState, Menu>();

        GraphicsDeviceManager graphics;
        private SpriteBatch m_SpriteBatch;

        /// <summary>
        /// Static so the nested UnlockableNotification can read buttons. It is updated once per
        /// Update, only after the early-return checks.
        /// </summary>
        public static Controller m_Controller;

        /// <summary>
        /// Empty means no load is pending. RequestLevelLoad ignores new requests while it is
        /// non-empty, and ActuallyLoadLevel empties it when it finishes.
        /// </summary>
        string m_RequestedLevel = "";
        /// <summary>
        /// Taken from the current terrain's Tag on each level load and passed to the player for
        /// movement over the terrain.
        /// </summary>
        HeightMapInfo heightMapInfo;
        /// <summary>
        /// Names of cleared levels without duplicates; saved as one TS_SEP-joined line.
        /// </summary>
        List<string> m_ClearedLevels = new List<string>();

        PlayerBall player;
        public PlayerBall Player
        {
            get { return player; }
        }

        public bool IsNotifying
        {
            get { return IsNotifyingUnlockables; }
        }


        Model shopFace;
        Texture2D shopFaceTexture;
        Model shopCounter;
        Texture2D shopCounterTexture;


        Texture2D m_FadeTexture;
        Texture2D m_CoinTexture;
        Texture2D m_StarTexture;
        Texture2D m_BootsTexture;
        public SpriteFont m_HudFont;

        /// <summary>
        /// Where the ball stood on the Title level when it was last left, restored on return so the
        /// player reappears near the level they entered.
        /// </summary>
        Vector3 m_LastTitlePos = new Vector3(0, 5, 0);

        float m_SFXVolume = 0.8f;
        float m_MusicVolume = 0.8f;
        /// <summary>
        /// Screen fade countdown; Update derives m_CurFadeAlpha from it and, when it reaches zero
        /// after a fade-out, runs the pending level load.
        /// </summary>
        float m_CurFadeTime = 0;
        /// <summary>
        /// While above zero, Update does nothing after the music and splash steps. After a Credits
        /// load it equals the fade length, and the credits song starts when it runs out.
        /// </summary>
        float m_TimedPause = 0;

        public Level CurrentLevel { get; set; }

        /// <summary>
        /// Ending-sequence state: the princess found by BeginEndingSequence, whether the ball has
        /// reached her, the remaining stare time and the zoom to restore in the credits.
        /// </summary>
        Princess m_Princess;
        bool m_IsEndingSequence = false;
        bool m_ReachedPrincess = false;
        float m_CurStareAtPrincessTime = 0;
        const float MoveToPrincessSpeed = 30;
        float m_CurCamTransTime = 0;
        const float totalStareAtPrincessTime = 3;
        float m_EndingSequenceZoomStart = 0;

        /// <summary>
        /// Finds the first level object tagged "princess", records the coin count and saves when
        /// one is found, then switches Update into the ending sequence that UpdateEndingSequence
        /// drives.
        /// </summary>
        public void BeginEndingSequence()
        {
            foreach (MazeObject pr in CurrentLevel.m_Objects)
            {
                if (pr.Tag == "princess")
                { 
                    m_Princess = (Princess)pr;
                    // Set before SaveGame, because outside the Title level SaveGame writes
                    // m_LastCoinCount rather than the live coin count.
                    m_LastCoinCount = Player.Coins;
                    SaveGame();
                    break;
                }
            }

            m_EndingSequenceStartPosition = player.Position;
            m_IsEndingSequence = true;
            // The Credits load copies this back into m_CamT so the credits start at the zoom the
            // ending began with.
            m_EndingSequenceZoomStart = m_CamT;

            // Plays the completion sound once; the ending walk itself runs over later frames.
            Content.Load<SoundEffect>("Audio/gameComplete").Play();
        }
        #endregion
        /// <summary>
        /// Highlighted shop slot. The shop is a five-column grid, so Up and Down move by 5 and wrap
        /// around.
        /// </summary>
        int m_CurItem = 0;
        /// <summary>
        /// Index into ShopItems of the suit being worn. It is saved, and LoadGame applies
        /// ShopItems[m_CurrentSuit] to the player, so the value must stay within the array.
        /// </summary>
        public int m_CurrentSuit;
        /// <summary>
        /// Suit indices into ShopItems that other classes compare with m_CurrentSuit.
        /// </summary>
        public static class Suits
        {
            /// <summary>
            /// The "Shop Keep Suit", which wins the shop's discount.
            /// </summary>
            public const int Gold = 3;
        }
        /// <summary>
        /// Order matters: the purchase flags are saved by position, InitializeSaveData marks fixed
        /// indices as owned, and m_CurrentSuit and Suits.Gold are indices into this array.
        /// </summary>
        public ShopItem[] ShopItems;
        /// <summary>
        /// While above zero, Update skips HandleInput so the ball cannot be steered; it only counts
        /// down.
        /// </summary>
        float m_CurMovePauseTimer = 0;
        public void PauseMovement(float duration)
        {
            m_CurMovePauseTimer = duration;
        }
        /// <summary>
        /// Marks the star and saves at once. ID must lie in 0 to 49 or the array access throws.
        /// </summary>
        public void ClearStar(int ID)
        {
            StarsCleared[ID] = true;
            SaveGame();
        }

        /// <summary>
        /// Counted fresh on every read by scanning all TOTAL_STARS flags.
        /// </summary>
        int NumStarsCleared
        {
            get
            {
                int numStarsCleared = 0;
                for (int i = 0; i < TOTAL_STARS; i++)
                {
                    if (StarsCleared[i]) numStarsCleared++;
                }
                return numStarsCleared;
            }
        }
        #region MenuStuff
        /// <summary>
        /// Shop keeper line drawn in the store; set on entering the shop and after each purchase
        /// attempt.
        /// </summary>
        string m_ShopSpeech = "";
        /// <summary>
        /// Only Title, Pause, Settings and ExitConfirm have Menu objects; Store is handled by the
        /// shop code, and None means normal play.
        /// </summary>
        public enum MenuState { None, Title, Pause, Settings, ExitConfirm, PurchaseOption, PurchaseConfirm, Store, StoreConfirm };

        /// <summary>
        /// Shared repeat throttle for the shop grid and volume sliders. A move sets m_CurDPadDelay
        /// to this value, and Update counts it down before any menu input is read.
        /// </summary>
        public static float m_TotalDPadDelay = 0.2f;
        public static float m_CurDPadDelay = 0;

        public MenuState m_MenuState = MenuState.None;
        #endregion

        /// <summary>
        /// Indexes m_ShopItemFrames; DrawMenus produces only Regular and Active.
        /// </summary>
        enum ShopItemState { Regular, Active, Purchased, PurchasedActive};
        Texture2D[] m_ShopItemFrames;
        Texture2D m_CheckTexture;
        Texture2D m_CoinTextureSmall;
        Texture2D m_QuestionMark;

        #region soundEffects
        public SpriteFont m_ShopFont;
        public SpriteFont m_ShopFontBig;
        SoundEffect m_SuitSound;
        SoundEffect m_PurchaseSound;
        public SoundEffect m_MenuSelectionChanged;
        SoundEffect m_TickSound;
        #endregion

        #region music

        Song m_MainSong;
        Song m_CreditsSong;
        Song m_LevelSong_Dark;
        Song m_LevelSong_Bubbly;
        Song m_LevelSong_Happy;
        Song m_LevelSong_Final;

        #endregion
        #region MazeObjectMembers
        MazeCredits m_Credits;
        #endregion
        #region SaveFile

        private IAsyncResult result;
        private object stateobj;
        bool GameSaveRequested = false;
        /// <summary>
        /// Holds the PlayerSaveDevice from the last PromptMe; InitializeSaveData drops it, and
        /// loading and saving go through Global.SaveDevice instead.
        /// </summary>
        private IAsyncSaveDevice m_SaveDevice;
        #region Save/Load and default values setup
        /// <summary>
        /// Puts every saved value back to new-game defaults, marks the starting items as owned, and
        /// builds a fresh PlayerBall fitted with ShopItems. The volume fields are reset here but
        /// are not pushed to MediaPlayer or SoundEffect.
        /// </summary>
        void InitializeSaveData()
        {
            for (int i = 0; i < ShopItems.Length;i++)
            {
                ShopItems[i].m_Purchased = false;
            }
            for (int i = 0; i < TOTAL_STARS; i++)
                StarsCleared[i] = false;

            ZoomLevel = 1;
            Player.SpeedBoostLevel = 1;
            Player.MagnetLevel = 1;
            m_CamTTarget = 0.5f;

            // Coins are reset through m_LastCoinCount because ActuallyLoadLevel copies that value
            // into the player on the next load.
            m_ClearedLevels.Clear();
            m_LastCoinCount = 0;
            m_LastTitlePos = Vector3.Zero;
            m_SFXVolume = 0.8f;
            m_MusicVolume = 0.8f;

            m_SaveDevice = null;
            // By LoadContent's order these are White Suit and the Red, Yellow and Blue keys. The
            // Yellow and Blue keys stay unusable in the shop until their styles are unlocked.
            ShopItems[4].m_Purchased = true;
            ShopItems[12].m_Purchased = true;
            ShopItems[13].m_Purchased = true;
            ShopItems[14].m_Purchased = true;
            // Index 4 is the White Suit, matching the face texture of the new player below.
            m_CurrentSuit = 4;

            // The player is rebuilt after the level fields were set above, and InitializeItems
            // then fits it with the reset purchase flags.
            player = new PlayerBall(this, Content.Load<Model>("sphere"), Content.Load<Texture2D>("Textures/Suits/whiteFace"));
            player.InitializeItems(ShopItems);


        }
        bool m_SignOutOccured = false;
        bool m_AwaitingStorageDevice = false;
        bool m_StyleUnlocked_Neo = false;
        bool m_StyleUnlocked_BlackLight = false;
        /// <summary>
        /// While set, Update walks m_UnlockableNotifications and Draw shows the first one;
        /// ReturnFromCredits sets it.
        /// </summary>
        bool IsNotifyingUnlockables = false;
        /// <summary>
        /// Needed to clean up the action to satisfy Live's save storage requirements
        /// </summary>
        void SignedInGamerSignedOut(object sender, SignedOutEventArgs e)
        {
            // Only a sign-out of the profile mapped to LogicalGamerIndex.One matters. The handler
            // only raises a flag, and Update deals with it on the next frame when the guide is not
            // showing.
            PlayerIndex pi = e.Gamer.PlayerIndex;
            if (pi == LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One))
            {
                m_SignOutOccured = true;                
            }

        }
        /// <summary>
        /// Tells the player, then drops the session. At the title menu it returns straight to the
        /// start prompt and forgets the save device without reloading anything. Elsewhere it closes
        /// any menu and requests the StartScreen pseudo-level, which resets all progress when it
        /// loads.
        /// </summary>
        void HandleSignOut()
        {
            List<string> messageButtons = new List<string>();
            messageButtons.Add("OK");
            string message = "The profile being used for this play session has been signed out. The game will now return to the title screen.";

            Guide.BeginShowMessageBox("Profile Signed Out", message, messageButtons, 0, MessageBoxIcon.Alert, null, null);
            m_SignOutOccured = false;

            if (m_MenuState == MenuState.Title)
            {
                AwaitingStartPress = true;
                m_SaveDataExists = false;
                Global.SaveDevice = null;
                CloseMenu();
                return;
            }
            else if (m_MenuState != MenuState.None)
            {
                CloseMenu();
            }
            
            QuitToTitle();
        }
        /// <summary>
        /// ReadLine returns null when the save file ends early. This shows an error, clears
        /// m_SaveDataExists so Continue is not offered, and returns false so LoadGame stops; lines
        /// already applied stay applied.
        /// </summary>
        bool CheckSavedValueIsValid(string val)
        {
            if (val == null)
            {
                List<string> messageButtons = new List<string>();
                messageButtons.Add("OK");
                string message = "The save data being loaded is corrupt. Please select New Game from the main menu.";

                Guide.BeginShowMessageBox("Save Data Error", message, messageButtons, 0, MessageBoxIcon.Error, null, null);
                m_SaveDataExists = false;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Start the Save Device Process
        /// </summary>
        private void PromptMe()
        {
            //This specifies what languages we support.
            EasyStorageSettings.SetSupportedLanguages(Language.English);
            
            //For Xbox 360: Go get us a save device for the current player.
            PlayerSaveDevice device = new PlayerSaveDevice(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));

            //Make sure you declare this as a game component!
            //No device is in use here, so the ones of earlier prompts go.
            for (int i = Components.Count - 1; i >= 0; i--)
                if (Components[i] is PlayerSaveDevice) Components.RemoveAt(i);
            // Any earlier PlayerSaveDevice was removed just above, so only one is registered. As a
            // component it is updated by the game loop, which moves it through its prompts.
            Components.Add(device);

            //Save it in the class level 
            m_SaveDevice = device;

            //This event will be fired when the player closes the "device"/storage area/profile selector window.
            device.DeviceSelectorCanceled += (s, e) =>
            {
                // Cancelling the selector or losing the device answers Force, so the player is not
                // let through without storage; Update keeps waiting on m_AwaitingStorageDevice
                // meanwhile.
                e.Response = SaveDeviceEventResponse.Force;
            };

            //Another failure-presenting event, when the player disconnects their controller or storage area or profile.
            device.DeviceDisconnected += (s, e) =>
            {
                // Same Force response as for a cancelled selector, here when the chosen device
                // goes away.
                e.Response = SaveDeviceEventResponse.Force;
            };

            //For Xbox 360: This will cause the XBox's storage device window to appear.
            device.PromptForDevice();


 
            //This event is fired when the player has made his selection.
            device.DeviceSelected += (s, e) =>
            {
                // The selected device becomes the global one. Update polls Global.SaveDevice while
                // m_AwaitingStorageDevice is set and loads the game once it appears.
                Global.SaveDevice = (SaveDevice)s;
               
            };
        }
        /// <summary>
        /// Actually handle loading up the game state from the save device
        /// </summary>
        public void LoadGame()
        {
     

            // Any exception while loading, such as a null Global.SaveDevice or a bad index, is
            // swallowed, and whatever was applied before it stays.
            try{
                // Without a save file nothing changes, so m_SaveDataExists keeps its previous
                // value and the title menu disables Continue.
                if (Global.SaveDevice.FileExists(Global.containerName, Global.fileName_options))
                {
                    Global.SaveDevice.Load(Global.containerName, Global.fileName_options, delegate(Stream stream)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // A new player is built first, so the values read below land on it
                            // rather than on the one from before.
                            player = new PlayerBall(this, Content.Load<Model>("sphere"), Content.Load<Texture2D>("Textures/Suits/whiteFace"));
                            m_SaveDataExists = true;
                            #region Check Saved Data & Set Values
                            // Lines are read in exactly the order SaveGame writes them: coins,
                            // cleared levels, purchases, stars, SFX volume, music volume, suit,
                            // zoom level, speed level, magnet level, zoom, bloom preset, and the
                            // two style flags.
                            string line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            Player.Coins = Global.ParseInt(line);
                            // Mirrors the loaded coins into m_LastCoinCount, which
                            // ActuallyLoadLevel copies back into the player on every load.
                            m_LastCoinCount = Player.Coins;
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            LoadLevelsClearedFromString(line);
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            LoadItemsPurchasedFromString(line);

                            // Runs after the purchase flags are loaded so the player is fitted
                            // with what was bought.
                            player.InitializeItems(ShopItems);

                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            LoadStarsClearedFromString(line);
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            m_SFXVolume = Global.ParseFloat(line);
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            m_MusicVolume = Global.ParseFloat(line);
                            // The loaded volumes are applied at once rather than waiting for the
                            // settings menu.
                            MediaPlayer.Volume = m_MusicVolume;
                            SoundEffect.MasterVolume = m_SFXVolume;
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            m_CurrentSuit = Global.ParseInt(line);
                            // The saved suit index picks the item to wear; an index outside
                            // ShopItems throws, the catch above swallows it, and the later lines
                            // are then not read.
                            player.ApplyItem(ShopItems[m_CurrentSuit]);
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            ZoomLevel = Global.ParseInt(line);
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            player.SpeedBoostLevel = Global.ParseInt(line);
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            player.MagnetLevel = Global.ParseInt(line);
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            // This line holds the zoom SaveGame wrote from m_CamT; it becomes the
                            // target the title-to-play camera transition eases toward.
                            m_CamTTarget = Global.ParseFloat(line);
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            // Index into the bloom presets, chosen by the keys in UpdateStore: Red
                            // Key 1, Yellow Key 2, Blue Key 0.
                            bloomSettingsIndex = Global.ParseInt(line);

                            bloom.Settings = BloomPostprocess.BloomSettings.PresetSettings[bloomSettingsIndex];
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            m_StyleUnlocked_Neo = Global.ParseBool(line);
                            line = reader.ReadLine();
							if(CheckSavedValueIsValid(line) == false)
								return;
                            m_StyleUnlocked_BlackLight = Global.ParseBool(line);
                            #endregion
                        }
                    });
                }
            }
            catch{}
        }
        /// <summary>
        /// Coin count as of the last Title visit or shop exit. Every level load resets the player's
        /// coins to it, so coins from a level that is left unfinished are dropped, as the
        /// exit-confirm text warns.
        /// </summary>
        public int m_LastCoinCount = 0;
        /// <summary>
        /// Captured before the save starts so the delegate writes the value chosen at call time.
        /// </summary>
        int coinCountToSave = 0;
      

        /// <summary>
        /// This function actually handles the saving of the file
        /// </summary>
        public void SaveGame()
        {
            // On the Title level the live count is saved; inside a level the count from before
            // entering it is saved. Example: 120 coins on entering a level and 30 picked up there
            // saves 120.
            coinCountToSave = CurrentLevel.Name == "Title" ? Player.Coins : m_LastCoinCount;
            try
            {
                // Before a device is chosen Global.SaveDevice is null; the access then throws, the
                // empty catch swallows it, and nothing is saved.
                if (Global.SaveDevice.IsReady)
                {
                    Global.SaveDevice.SaveAsync(Global.containerName, Global.fileName_options, delegate(Stream stream)
                    {
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            // Every value is written with the invariant culture so the text does
                            // not depend on the console's culture settings; LoadGame reads them
                            // back in this same order.
                            writer.WriteLine(coinCountToSave.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            writer.WriteLine(GetLevelsClearedString());
                            writer.WriteLine(GetItemsPurchasedString());

                            writer.WriteLine(GetStarsClearedString());
                            writer.WriteLine(m_SFXVolume.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            writer.WriteLine(m_MusicVolume.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            writer.WriteLine(m_CurrentSuit.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            writer.WriteLine(ZoomLevel.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            writer.WriteLine(Player.SpeedBoostLevel.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            writer.WriteLine(Player.MagnetLevel.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            // The current zoom is written here, and LoadGame reads it into
                            // m_CamTTarget.
                            writer.WriteLine(m_CamT.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            writer.WriteLine(bloomSettingsIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            // Booleans are written as "True" or "False" and read back with
                            // Global.ParseBool.
                            writer.WriteLine(m_StyleUnlocked_Neo.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            writer.WriteLine(m_StyleUnlocked_BlackLight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            
                        }
                    });
                }
            }
            catch{}
        }
        /// <summary>
        /// Produces separator-wrapped names: ["Level01", "Level02"] gives "|Level01|Level02|", and
        /// an empty list gives "|". Loading drops the empty pieces, so both forms round-trip.
        /// </summary>
        string GetLevelsClearedString()
        {
            string token = TS_SEP;
            for (int i = 0; i < m_ClearedLevels.Count; i++)
            {
                token += m_ClearedLevels[i];
                token += TS_SEP;
            }

            return token;
        }
        void LoadLevelsClearedFromString(string data)
        {
            // The result replaces the old list rather than merging with it; "|" yields an empty
            // list.
            m_ClearedLevels = new List<string>(data.Split(TS_SEP.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
        }
        /// <summary>
        /// One "True" or "False" per shop item in array order, each followed by TS_SEP, so the 15
        /// items make 15 entries with a trailing separator.
        /// </summary>
        string GetItemsPurchasedString()
        {
            string token = "";
            foreach (ShopItem item in ShopItems)
            {
                token += item.m_Purchased.ToString() + TS_SEP;
            }
            return token;

        }
        /// <summary>
        /// Applies flags by position. A shorter line leaves the remaining items as they were; a
        /// longer one throws on the index, which LoadGame's catch swallows.
        /// </summary>
        void LoadItemsPurchasedFromString(string data)
        {
            
            string[] itemVals = data.Split(TS_SEP.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            for(int i = 0; i < itemVals.Length; i++)
            {
                ShopItems[i].m_Purchased = Global.ParseBool(itemVals[i]);
            }
        }
        /// <summary>
        /// One flag per star in ID order, all 50 of them, each followed by TS_SEP.
        /// </summary>
        string GetStarsClearedString()
        {
            string token = "";
            for (int i = 0; i < TOTAL_STARS; i++)
            {
                token += StarsCleared[i] + TS_SEP;
            }
            return token;
        }
        /// <summary>
        /// Same positional rules as LoadItemsPurchasedFromString: missing entries leave flags as
        /// they were, and extra entries past 50 throw.
        /// </summary>
        void LoadStarsClearedFromString(string data)
        {
            string[] starVals = data.Split(TS_SEP.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < starVals.Length; i++)
            {
                StarsCleared[i] = Global.ParseBool(starVals[i]);
            }
        }
        #endregion
        /// <summary>
        /// Set once a save file has been opened. It enables Continue on the title menu, and
        /// OnExitGame saves only while it is set.
        /// </summary>
        public bool m_SaveDataExists = false;
        #endregion
        /// <summary>
        /// Carries out the pending request in m_RequestedLevel: tears down credits objects, starts
        /// a fade-in, handles the StartScreen reset, stores Title state when leaving the Title
        /// level, disposes the old level, loads the new one from its text file, and then sets up
        /// position, credits objects or music by level kind. It runs from Update when a fade-out
        /// ends, or directly from LoadContent and BeginGame.
        /// </summary>
        void ActuallyLoadLevel()
        {
         
            // Credits-only objects are dropped before any load so they never outlive the Credits
            // level.
            if (m_FireworksManager != null)
            {
                m_FireworksManager.Destroy();
                m_FireworksManager = null;
            }
            m_Credits = null;

            // The ball is stopped and emptied of any held item so nothing carries into the next
            // level.
            player.Stop();
            player.HeldItem = null;

            string requestedLevel = m_RequestedLevel;
            // Every load begins with a full fade-in; while the overlay is fading, HandleInput
            // ignores the player.
            m_FadeIn = true;
            m_CurFadeTime = m_TotalFadeTime;
            // "StartScreen" is not a level file: it loads Title, shows the start prompt, forgets
            // the save device and resets all progress to new-game values before starting the main
            // song.
            if (requestedLevel == "StartScreen")
            {
                requestedLevel = "Title";
                AwaitingStartPress = true;
                m_SaveDataExists = false;
                Global.SaveDevice = null;
                InitializeSaveData();
                PlaySong(m_MainSong);
            }
            if (CurrentLevel != null)
            {
                // Leaving the Title level records where the ball stood and its coins; these are
                // restored on return and used as the coin baseline inside levels.
                if (CurrentLevel.Name == "Title")
                {
                    m_LastTitlePos = player.PrevPos;                    
                    m_LastCoinCount = Player.Coins;
                }
                CurrentLevel.Dispose();
            }
            // Coins are reset to the baseline on every load; see m_LastCoinCount.
            player.Coins = m_LastCoinCount;

            // Level files live under Content/Levels, named after the level; "Level05" opens
            // "Content/Levels/Level05.txt".
            string path = string.Format("Content/Levels/" + requestedLevel + ".txt");
            using (Stream fileStream = TitleContainer.OpenStream(path))
                CurrentLevel = new Level(this, Services, fileStream);

            IsCredits = CurrentLevel.Name == "Credits";
            if (IsCredits) m_CamT = m_EndingSequenceZoomStart;
            heightMapInfo = CurrentLevel.Terrain.Tag as HeightMapInfo;
            // The terrain must carry a HeightMapInfo in its Tag, because the player moves over it;
            // without one the load stops with an exception.
            if (heightMapInfo == null)
            {
                string message = "The terrain model did not have a HeightMapInfo " +
                                    "object attached. Are you sure you are using " +
                                    "the TerrainProcessor?";
                throw new InvalidOperationException(message);
            }
            if (CurrentLevel.Name == "Title")
            {
                player.Position = m_LastTitlePos; 
                player.NextPosition = m_LastTitlePos; 
                // The main song restarts only when the player returns from a level. At the start
                // prompt, or during BeginGame's camera move (m_CurCamTransTime is set before the
                // load), the song already playing is kept.
                if (!AwaitingStartPress && m_CurCamTransTime <= 0)
                {
                    PlaySong(m_MainSong);
                }
            }
            else if (CurrentLevel.Name == "Credits")
            {
                // The credits song waits until this pause, equal to the fade length, runs out (see
                // Update).
                m_TimedPause = m_CurFadeTime;
                m_Credits = new MazeCredits(this, m_HudFont);
                m_FireworksManager = new FireworkManager(this, -50, -200);
                csw = new CreditsStarWall();
                csw.m_Model = Content.Load<Model>("starWall");
                csw.m_WallTexture = Content.Load<Texture2D>("Textures/Terrain/creditsWalls");

                csw.cswEffect = Content.Load<Effect>("Shaders/TexturesAndColors");
                // Effect parameters are looked up once here; UpdateCredits sets their values every
                // frame and Draw renders the wall with the effect.
                csw.m_CWEffect_World = csw.cswEffect.Parameters["world"];
                csw.m_CWEffect_View = csw.cswEffect.Parameters["view"];
                csw.m_CWEffect_Proj = csw.cswEffect.Parameters["projection"];
                csw.m_CWEffect_UOffset = csw.cswEffect.Parameters["uOffset"];
                csw.m_TextureParameter = csw.cswEffect.Parameters["modelTexture"];
                csw.cswEffect.Parameters["glowAmount"].SetValue(0f);

            }
            else
            {
                player.ResetPosition();
                // The number comes from the level name with "Level" removed: "Level07" gives 7.
                // The songs cycle every three levels (1, 4, 7… bubbly; 2, 5, 8… dark; 3, 6, 9…
                // happy), and level 20 gets its own song. Numbers outside 1 to 20 start no new
                // song.
                int levelNum = Global.ParseInt(CurrentLevel.Name.Replace("Level", ""));
                switch (levelNum)
                {
                    case 1:
                    case 4:
                    case 7:
                    case 10:
                    case 13:
                    case 16:
                    case 19:
                        PlaySong(m_LevelSong_Bubbly);
                        break;
                    case 2:
                    case 5:
                    case 8:
                    case 11:
                    case 14:
                    case 17:
                        PlaySong(m_LevelSong_Dark);

                        break;
                    case 3:
                    case 6:
                    case 9:
                    case 12:
                    case 15:
                    case 18:
                        PlaySong(m_LevelSong_Happy);

                        break;
                    case 20:
                        PlaySong(m_LevelSong_Final);
                        break;
                }
            }
            // Clearing the request lets RequestLevelLoad accept the next one.
            m_RequestedLevel = "";
        }
        void ReloadCurrentLevel()
        {
            RequestLevelLoad(CurrentLevel.Name);
        }

        /// <summary>
        /// Reports how many of a level's stars are found, using fixed StarsCleared indices: Level03
        /// to Level05 own one star each (0, 1, 2), Level06 and Level07 two each (3–6), and Level08
        /// to Level19 three each (7–42). Example: Level08 with stars 7 and 9 cleared gives numFound
        /// 2 and numPossible 3. Any other name returns false with both counts at zero.
        /// </summary>
        public bool GetStarInfo(string level, out int numFound, out int numPossible)
        {
            numFound = 0;
            numPossible = 0;

            switch (level)
            {
                case "Level03":
                    if (StarsCleared[0]) numFound++;
                    numPossible = 1;
                    
                    break;
                case "Level04":
                    if (StarsCleared[1]) numFound++;

                    numPossible = 1;

                    break;
                case "Level05":
                    if (StarsCleared[2]) numFound++;

                    numPossible = 1;

                    break;
                case "Level06":
                    if (StarsCleared[3]) numFound++;
                    if (StarsCleared[4]) numFound++;

                    numPossible = 2;
                    break;
                case "Level07":
                    if (StarsCleared[5]) numFound++;
                    if (StarsCleared[6]) numFound++;

                    numPossible = 2;
                    break;
                case "Level08":
                    if (StarsCleared[7]) numFound++;
                    if (StarsCleared[8]) numFound++;
                    if (StarsCleared[9]) numFound++;
                    numPossible = 3;
                    break;
                case "Level09":
                    if (StarsCleared[10]) numFound++;
                    if (StarsCleared[11]) numFound++;
                    if (StarsCleared[12]) numFound++;
                    numPossible = 3;
                    break;
                case "Level10":
                    if (StarsCleared[13]) numFound++;
                    if (StarsCleared[14]) numFound++;
                    if (StarsCleared[15]) numFound++;
                    numPossible = 3;
                    break;
                case "Level11":
                    if (StarsCleared[16]) numFound++;
                    if (StarsCleared[17]) numFound++;
                    if (StarsCleared[18]) numFound++;
                    numPossible = 3;
                    break;
                case "Level12":
                    if (StarsCleared[19]) numFound++;
                    if (StarsCleared[20]) numFound++;
                    if (StarsCleared[21]) numFound++;
                    numPossible = 3;
                    break;
                case "Level13":
                    if (StarsCleared[22]) numFound++;
                    if (StarsCleared[23]) numFound++;
                    if (StarsCleared[24]) numFound++;
                    numPossible = 3;
                    break;
                case "Level14":
                    if (StarsCleared[25]) numFound++;
                    if (StarsCleared[26]) numFound++;
                    if (StarsCleared[27]) numFound++;
                    numPossible = 3;
                    break;
                case "Level15":
                    if (StarsCleared[28]) numFound++;
                    if (StarsCleared[29]) numFound++;
                    if (StarsCleared[30]) numFound++;
                    numPossible = 3;
                    break;
                case "Level16":
                    if (StarsCleared[31]) numFound++;
                    if (StarsCleared[32]) numFound++;
                    if (StarsCleared[33]) numFound++;
                    numPossible = 3;
                    break;
                case "Level17":
                    if (StarsCleared[34]) numFound++;
                    if (StarsCleared[35]) numFound++;
                    if (StarsCleared[36]) numFound++;
                    numPossible = 3;
                    break;
                case "Level18":
                    if (StarsCleared[37]) numFound++;
                    if (StarsCleared[38]) numFound++;
                    if (StarsCleared[39]) numFound++;
                    numPossible = 3;
                    break;
                case "Level19":
                    if (StarsCleared[40]) numFound++;
                    if (StarsCleared[41]) numFound++;
                    if (StarsCleared[42]) numFound++;
                    numPossible = 3;
                    break;
            }

            return (numPossible > 0);
        }

        /// <summary>
        /// Clears AwaitingLevelExit even when the request is ignored. A second request while one is
        /// pending is dropped. Otherwise it fades the music out and starts a one-second fade-out,
        /// and Update calls ActuallyLoadLevel when that fade ends.
        /// </summary>
        public void RequestLevelLoad(string name)
        {
            AwaitingLevelExit = false;
            if (m_RequestedLevel.Length > 0)
                return; //we are already requesting a level

            FadeMusic(0);
            m_CurFadeTime = m_TotalFadeTime;
            m_FadeIn = false;
            m_RequestedLevel = name;
        }

        /// <summary>
        /// Records the level by name and saves. Inside a level SaveGame stores the coin baseline,
        /// not the coins gathered in the level.
        /// </summary>
        public void SetCurrentLevelAsCleared()
        {
            SetLevelCleared(CurrentLevel.Name);

            SaveGame();

        }

        /// <summary>
        /// Keeps the list free of duplicates, so clearing a level twice leaves one entry.
        /// </summary>
        private void SetLevelCleared(string level)
        {
            if (!m_ClearedLevels.Contains(level))
            {
                m_ClearedLevels.Add(level);
            }
        }
        public bool IsLevelCleared(string level)
        {
            return m_ClearedLevels.Contains(level);
        }
        public bool StarCleared(int ID)
        {
            return StarsCleared[ID];
        }


        #region music stuff
        
        /// <summary>
        /// Public fades cancel any pending duck restore, so a duck cannot later bring the volume
        /// back up over this fade.
        /// </summary>
        public void FadeMusic(float target)
        {
            m_CurDuckTime = 0;
            FadeMusic(target, m_TotalMusicFadeTime);
        }

        /// <summary>
        /// Starts from whatever volume is playing now, so a fade begun mid-fade continues smoothly;
        /// UpdateMusic does the stepping.
        /// </summary>
        private void FadeMusic(float target, float fadeTime)
        {

            m_FadeVolFrom = MediaPlayer.Volume;
            m_FadeVolTo = target;
            m_CurMusicFadeTime = fadeTime;
            m_MusicFadeLength = fadeTime;
        }

        /// <summary>
        /// Halves the current volume over 0.1 s and, after duration seconds, fades back to
        /// m_MusicVolume. Example: 0.8 drops to 0.4, then returns to 0.8.
        /// </summary>
        public void DuckMusic(float duration)
        {

            FadeMusic(MediaPlayer.Volume * 0.5f, m_TotalDuckFadeTime);

            m_CurDuckTime = duration;
        }
        /// <summary>
        /// Songs start silent and rise to m_MusicVolume over 0.25 s rather than cutting in at full
        /// volume.
        /// </summary>
        void PlaySong(Song song)
        {
            MediaPlayer.Volume = 0;
            FadeMusic(m_MusicVolume);

            MediaPlayer.Play(song);

        }

        /// <summary>
        /// Steps the active fade and the duck timer by the frame time. Example: length 0.25 s with
        /// 0.1 s left gives a time scalar of 0.6, so a fade from 0 to 0.8 plays at 0.48.
        /// </summary>
        void UpdateMusic(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (m_CurMusicFadeTime > 0)
            {
                m_CurMusicFadeTime -= deltaTime;

                // Clamping the remaining time at zero makes the last frame land exactly on the
                // target even when the countdown overshoots.
                float timeScalar = 1.0f - (Math.Max(m_CurMusicFadeTime, 0) / m_MusicFadeLength);
                MediaPlayer.Volume = MathHelper.Lerp(m_FadeVolFrom, m_FadeVolTo, timeScalar);
            }

            if (m_CurDuckTime > 0)
            {
                m_CurDuckTime -= deltaTime;
                // When the duck ends, the volume returns to the user's music setting, not to the
                // level it had before ducking.
                if (m_CurDuckTime <= 0)
                {
                    FadeMusic(m_MusicVolume, m_TotalDuckFadeTime);
                }
            }

        }
        #endregion
        /// <summary>
        /// Chooses what the camera follows, in priority order: the fixed title view during the
        /// start prompt or title menu, the credits framing, the title-to-player transition while it
        /// runs, and otherwise the ball itself.
        /// </summary>
        void UpdateCameraChaseTarget(GameTime gameTime)
        {
            if (AwaitingStartPress || m_MenuState == MenuState.Title)
            {
                Camera.ChasePosition = m_TitleCamPos;
                // Zoom is pinned to the title value here, which is also the start value of the
                // transition below.
                m_CamT = m_TitleCamZoom;
                ZoomCamera(0);
            }
            else if (IsCredits)
            {
                Camera.DesiredPositionOffset = m_CreditsCamOffset;
                Camera.LookAtOffset = m_CreditsCamLookAtOffset;
                Camera.ChasePosition = m_CreditsChaseTarget;
            }
            else if (m_CurCamTransTime > 0)
            {
                m_CurCamTransTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                // t rises from 0 to 1 as the transition runs out. With 0.25 s left, t is 0.75: the
                // camera sits 75% of the way from the title view to the ball, and m_CamT is 75% of
                // the way from 0.5 to m_CamTTarget.
                float t = 1 - (m_CurCamTransTime / m_TotalFadeTime);
                Camera.ChasePosition = Vector3.Lerp(m_TitleCamPos, player.Position, t);
                m_CamT = MathHelper.Lerp(m_TitleCamZoom, m_CamTTarget, t);
                ZoomCamera(0);
            }
            else Camera.ChasePosition = player.Position;

            // Direction and up are reset every frame, so the chase camera keeps a fixed
            // orientation in all modes.
            Camera.ChaseDirection = Vector3.Forward;
            Camera.Up = Vector3.Up;
        }

        /// <summary>
        /// Runs the ending in three phases across frames: move the ball toward a stop point beside
        /// the princess while zooming in, wait out the stare time, then request the Credits level,
        /// clear the sequence flags and unlock styles.
        /// </summary>
        public void UpdateEndingSequence(float deltaTime)
        {
            if (!m_ReachedPrincess)
            {
                // The stop point uses the ball's own height so the movement stays level, and lies
                // 10 units past the princess on Z.
                Vector3 endPos = new Vector3(m_Princess.Position.X, player.Position.Y, m_Princess.Position.Z + 10);
                float distToPrincessStop = Vector3.Distance(player.Position, endPos);
                // Within 50 units the walk ends and the stare timer starts; that frame returns
                // without moving.
                if (distToPrincessStop < 50)
                {
                    m_CurStareAtPrincessTime = totalStareAtPrincessTime;
                    m_ReachedPrincess = true;
                    return;
                }
                else
                {
                    Vector3 moveDir = Vector3.Normalize(endPos - player.Position);
                    // Speed is MoveToPrincessSpeed units per second along the normalized
                    // direction, and the camera zooms in by 0.15 of the zoom range per second
                    // while walking.
                    player.Move(heightMapInfo, moveDir * (MoveToPrincessSpeed * deltaTime),true);
                    ZoomCamera(-0.15f * deltaTime);
                }
            }
            else if (m_CurStareAtPrincessTime > 0)
            {
                m_CurStareAtPrincessTime -= deltaTime;
            }
            else
            {
                RequestLevelLoad("Credits");
                m_IsEndingSequence = false;
                m_ReachedPrincess = false;
                // Runs after the Credits request; it may queue notifications, and it saves.
                UnlockUnlockables();
            }
            
        }
        /// <summary>
        /// Wires up the pieces that exist before content loads: the static controller, the graphics
        /// manager, the bloom component set to the default preset, the save container and file
        /// names, the sign-out handler and the gamer services component.
        /// </summary>
        public HeightmapCollisionGame()
        {
            TipString = "";
            m_Controller = new Controller();
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            bloom = new BloomPostprocess.BloomComponent(this);
            Components.Add(bloom);
            
            bloom.Settings = BloomPostprocess.BloomSettings.PresetSettings[bloomSettingsIndex];
            bloom.Visible = true;
            // These names are what LoadGame and SaveGame read and write on the chosen device.
            Global.containerName = "MazeGame_Save";
            Global.fileName_options = "MazeGame_gameData";
            SignedInGamer.SignedOut+=new EventHandler<SignedOutEventArgs>(SignedInGamerSignedOut);
            Components.Add(new GamerServicesComponent(this));
        }

        #region Drawing
        /// <summary>
        /// Post-process component added in the constructor; Draw calls BeginDraw before the 3D
        /// scene, and its preset comes from bloomSettingsIndex.
        /// </summary>
        BloomPostprocess.BloomComponent bloom;
        /// <summary>
        /// Default preset 1 is the one the Red Key selects; the index is saved and loaded.
        /// </summary>
        int bloomSettingsIndex = 1;

        /// <summary>
        /// Bundles the credits wall model, its texture and effect, and the cached effect parameters
        /// that ActuallyLoadLevel fills and UpdateCredits sets each frame.
        /// </summary>
        class CreditsStarWall
        {
            public Model m_Model;
            public Texture2D m_WallTexture;
            public Effect cswEffect;
            public EffectParameter m_CWEffect_Proj;
            public EffectParameter m_CWEffect_View;
            public EffectParameter m_CWEffect_World;
            public EffectParameter m_CWEffect_UOffset;
            public EffectParameter m_TextureParameter;

            public float m_CurOffset = 0;
            public const float m_ScrollSpeed = 0.01f;
        }

        /// <summary>
        /// One unlock notice shown after the credits: it fades in over 0.25 s, waits until A, B,
        /// Start or Back is down, fades out over 0.25 s, and then reports finished. Update shows
        /// the queue one at a time.
        /// </summary>
        class UnlockableNotification
        {
            const float fadeTime = 0.25f;
            public Texture2D m_Image;
            float m_CurFadeOutTime = 0;
            public float m_CurAlpha = 0;
            float m_CurFadeInTime = fadeTime;

            public UnlockableNotification(Texture2D image, string message)
            {
                m_Image = image;
            }

            public void Update(float deltaTime, out bool finished)
            {
                // During fade-in the alpha rises linearly; with 0.125 s of the 0.25 s left, the
                // alpha is 0.5. Buttons are not checked until the fade-in is over.
                if (m_CurFadeInTime > 0)
                {
                    m_CurFadeInTime = MathHelper.Max(0, m_CurFadeInTime - deltaTime);
                    m_CurAlpha = 1 - (m_CurFadeInTime / fadeTime);
                }
                else if (m_CurFadeOutTime > 0)
                {
                    m_CurFadeOutTime = MathHelper.Max(0, m_CurFadeOutTime - deltaTime);
                    m_CurAlpha = m_CurFadeOutTime / fadeTime;
                    // finished is true only on the frame the fade-out reaches zero; on every other
                    // path it is false.
                    if (m_CurFadeOutTime == 0)
                    {
                        finished = true;
                        return;
                    }
                }
                else if (m_Controller.A.IsDown() || m_Controller.B.IsDown() ||
                         m_Controller.Start.IsDown() || m_Controller.Back.IsDown())
                {
                    m_CurFadeOutTime = fadeTime;
                }
                finished = false;
            }
        }
        #endregion
        /// <summary>
        /// Runs the credits each frame. It expects the Credits level's first two objects to be the
        /// ones it poses, sets their rotations, derives the camera target from the second, feeds
        /// the star-wall effect with the current matrices and offset, and keeps the fireworks
        /// launch zone to the left of that object.
        /// </summary>
        void UpdateCredits(GameTime gameTime)
        {
            m_Credits.Update(gameTime);

            MazeObject disappearingWall = CurrentLevel.m_Objects[0];
            MazeObject rotatingArrow = CurrentLevel.m_Objects[1];
            disappearingWall.RotationY = -1.570797f;
            rotatingArrow.RotationY = -1.3089975f;
            Vector3 rotArrowPos = CurrentLevel.m_Objects[1].Position;
            // Camera and star wall share this point; see m_CreditsChaseTarget.
            m_CreditsChaseTarget = rotArrowPos - new Vector3(150, 0, 0);
            csw.m_CWEffect_World.SetValue(Matrix.CreateTranslation(m_CreditsChaseTarget));
            csw.m_CWEffect_Proj.SetValue(Camera.Projection);
            csw.m_CWEffect_View.SetValue(Camera.View);
            csw.m_TextureParameter.SetValue(csw.m_WallTexture);
            // The wall texture's U offset is the negated m_CurOffset.
            csw.m_CWEffect_UOffset.SetValue(-csw.m_CurOffset);
            if (m_FireworksManager != null)
            {
                // Launch zone in X runs from 700 to 10 units left of the object; at X 200 that is
                // −500 to 190.
                m_FireworksManager.LaunchZone_X_Min = (int)rotArrowPos.X - 700;
                m_FireworksManager.LaunchZone_X_Max = (int)rotArrowPos.X - 10;
                m_FireworksManager.Update(gameTime);
            }
        }

        void UpdateTitle(GameTime gameTime)
        {
        }

        #region Drawing

        /// <summary>
        /// Draws either the splash alone or the game frame: the 3D scene after bloom.BeginDraw,
        /// then base.Draw for the components including bloom, then one immediate sprite pass for
        /// notifications, menus or HUD, the tip line and the fade overlay. Sprites come after
        /// base.Draw, so they go on top of the post-processed image.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            if (m_SplashTime > 0)
            {
                m_SpriteBatch.Begin();
                float t = 1;
                // The splash brightens over its first second and darkens over its last; see
                // SPLASH_FADE_TIME.
                if (m_SplashTime < SPLASH_FADE_TIME)
                {
                    t = m_SplashTime / SPLASH_FADE_TIME;
                }
                else if (m_SplashTime > TOTAL_SPLASH_TIME - SPLASH_FADE_TIME)
                {
                    t = ((TOTAL_SPLASH_TIME - m_SplashTime) / SPLASH_FADE_TIME);
                }
                Color c = Color.Lerp(Color.Black, Color.White, t);
                m_SpriteBatch.Draw(SplashTexture, graphics.GraphicsDevice.Viewport.Bounds, c);

                m_SpriteBatch.End();
            }
            else
            {


                bloom.BeginDraw();

                GraphicsDevice device = graphics.GraphicsDevice;
                // SpriteBatch changes blend, depth and sampler states, so they are set again every
                // frame before 3D drawing.
                device.BlendState = BlendState.AlphaBlend;
                device.DepthStencilState = DepthStencilState.Default;

                device.Clear(Color.Black);
                graphics.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
                if (CurrentLevel != null)
                {
                    // Terrain is drawn in every mode, so the start prompt and title menu show the
                    // map behind them.
                    DrawModel(CurrentLevel.Terrain, Matrix.Identity, null, null, false);

                    if (AwaitingStartPress)
                    {
                        m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                        m_SpriteBatch.DrawString(m_HudFont, "Press Start", new Vector2(566, 560), m_CurPressStartColor);
                        m_SpriteBatch.End();
                    }
                    else if (m_MenuState != MenuState.Title)
                    {
                        if (IsCredits)
                        {
                            DrawModel(csw.m_Model, Matrix.CreateTranslation(m_CreditsChaseTarget), csw.m_WallTexture, Color.White,
                                csw.cswEffect,false);
                            m_FireworksManager.Draw();
                        }
                        foreach (MazeObject obj in CurrentLevel.m_Objects)
                        {
                            if (obj.IsAlive && obj.ShouldDraw)
                            {
                                obj.Draw(gameTime);
                                // Objects with CustomDrawOnly render themselves in obj.Draw. The
                                // rest also go through DrawModel, using vertex colours when they
                                // have no texture.
                                if (!obj.CustomDrawOnly)
                                {
                                    DrawModel(obj.Model, obj.Matrix, obj.Texture, obj.Color, obj.CustomEffect,obj.Texture == null);

                                }
                            }
                        }
                        // The shop (a rotated face sphere on a counter) and the trial block exist
                        // only on the Title level.
                        if (CurrentLevel.Name == "Title")
                        {
                            DrawModel(
                                 shopFace, Matrix.CreateRotationZ(0) *
                                           Matrix.CreateRotationX(-1.2f) *
                                           Matrix.CreateRotationY(0) *
                                           Matrix.CreateTranslation(m_ShopPos), shopFaceTexture, Color.White,false);
                            DrawModel(
                                shopCounter, Matrix.CreateTranslation(m_ShopPos), shopCounterTexture, Color.White, false);

                            if (Guide.IsTrialMode)
                            {
                                DrawModel(m_TrialBlock, Matrix.CreateTranslation(m_TrialBlockPos), m_TrialBlockTexture, Color.White, false);
                            }
                        }
                        // The ball is hidden during the credits.
                        if (!IsCredits)
                            DrawModel(player.Model, player.MyMatrix, player.Texture, null, false);
                    }
                }

                base.Draw(gameTime);


                m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);


                if (IsNotifyingUnlockables)
                {
                    if (m_UnlockableNotifications.Count > 0)
                    {
                        UnlockableNotification notification = m_UnlockableNotifications[0];
                        Texture2D img = notification.m_Image;
                        // The notification image is centred on the viewport at its own size and
                        // faded by its current alpha.
                        Rectangle pos = new Rectangle(graphics.GraphicsDevice.Viewport.Bounds.Center.X - (int)(img.Width * 0.5f),
                                               graphics.GraphicsDevice.Viewport.Bounds.Center.Y - (int)(img.Height * 0.5f),
                                               img.Width, img.Height);

                        m_SpriteBatch.Draw(img, pos, new Color(1, 1, 1, notification.m_CurAlpha));

                    }
                }
                // An open menu hides the credits text and the HUD.
                if (m_MenuState != MenuState.None)
                {
                    DrawMenus();

                }
                else if (IsCredits)
                {
                    m_Credits.Draw(m_SpriteBatch);
                }
                else if (!AwaitingStartPress)
                {
                    DrawCoinHUD();

                    // Star icon sits 200 px in from the right of the title-safe area, and the
                    // boots icon, once unlocked, sits immediately to its left.
                    Vector2 pos = new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 200, graphics.GraphicsDevice.Viewport.TitleSafeArea.Top);
                    if (player.UnlockedItem("Lava Boots"))
                    {
                        m_SpriteBatch.Draw(m_BootsTexture, pos - new Vector2(m_BootsTexture.Width, 0), Color.White);
                    }
                    m_SpriteBatch.Draw(m_StarTexture, pos, Color.White);
                    // Drawn twice: a black copy offset by 2 px as a shadow, then the white text.
                    DrawStarCount(Color.Black, new Vector2(2, 2));
                    DrawStarCount(Color.White, Vector2.Zero);

                    // Both calls consume per-frame values: DrawStarInfo resets its counters and
                    // DrawTipString empties TipString.
                    DrawStarInfo();
                    DrawTipString();

                }
                // Tips that DrawMenus sets get drawn here. In the HUD branch the earlier call
                // already emptied TipString, so this one returns at once.
                if (m_MenuState != MenuState.Title)
                {
                    DrawTipString();
                }
                // The fade overlay comes last so it covers the HUD and menus too.
                if (m_CurFadeAlpha > 0)
                {
                    m_SpriteBatch.Draw(m_FadeTexture, graphics.GraphicsDevice.Viewport.Bounds, new Color(0, 0, 0, m_CurFadeAlpha));

                }
                m_SpriteBatch.End();
            }
        }

        void DrawCoinHUD()
        {
            Vector2 pos = new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Left + 25, graphics.GraphicsDevice.Viewport.TitleSafeArea.Top);
            m_SpriteBatch.Draw(m_CoinTexture, pos, Color.White);
            DrawCoinCount(Color.Black, new Vector2(2, 2));
            DrawCoinCount(Color.White, Vector2.Zero);
        }

        const int TS_ADJUST_X = 25;
        const int TS_ADJUST_Y = 16;
        void DrawCoinCount(Color color, Vector2 offset)
        {
            // Same anchor as the coin icon in DrawCoinHUD, so the count sits 50 px right and 16 px
            // below the icon's corner.
            Vector2 pos = new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Left + 25, graphics.GraphicsDevice.Viewport.TitleSafeArea.Top);
            pos += offset;

            m_SpriteBatch.DrawString(m_HudFont, "" + Player.Coins, pos + new Vector2(TS_ADJUST_X * 2, TS_ADJUST_Y), color);
        }

        void DrawStarCount(Color color, Vector2 offset)
        {
            Vector2 pos = new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Right - 200, graphics.GraphicsDevice.Viewport.TitleSafeArea.Top);
            pos += offset;

            // Shows counts like "37/50", 48 px right of the star icon.
            m_SpriteBatch.DrawString(m_HudFont, NumStarsCleared + "/" + TOTAL_STARS, pos + new Vector2(48, TS_ADJUST_Y), color);
        }


        /// <summary>
        /// Draws the star frame centred near the bottom and a row of found or missing stars, found
        /// ones first, centred on the screen. With 3 possible stars of width w and 4 px spacing,
        /// the row is 3w + 8 wide and starts half that left of centre. The counters are zeroed
        /// afterwards.
        /// </summary>
        void DrawStarInfo()
        {
            if (m_StarInfoNumPossible < 1) return;

            Vector2 pos = new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Center.X - m_StarInfoFrame.Width / 2, graphics.GraphicsDevice.Viewport.TitleSafeArea.Bottom - m_StarInfoFrame.Height - 50);
            m_SpriteBatch.Draw(m_StarInfoFrame, pos, Color.White);
            Vector2 starPos = pos;
            const int SPACING = 4;
            float fullSpace = (m_StarInfoNumPossible * m_StarInfoFound.Width) + SPACING * (m_StarInfoNumPossible - 1);
            starPos.X = graphics.GraphicsDevice.Viewport.TitleSafeArea.Center.X - fullSpace * 0.5f;
            for (int i = 0; i < m_StarInfoNumPossible; i++)
            {
                m_SpriteBatch.Draw(m_StarInfoNumFound > i ? m_StarInfoFound : m_StarInfoNotFound, starPos, Color.White);
                starPos.X += m_StarInfoFound.Width;
                if (i != m_StarInfoNumPossible - 1) starPos.X += SPACING;
            }
            m_StarInfoNumPossible = 0;
            m_StarInfoNumFound = 0;
        }


        void DrawTipString()
        {
            if (TipString.Length < 1)
            {
                return;
            }
            // Tips start 150 px in from the left of the title-safe area, one button-image height
            // above its bottom.
            Vector2 pos = new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Left + 150, graphics.GraphicsDevice.Viewport.TitleSafeArea.Bottom - m_ButtonImage_A.Height);

            if (m_MenuState == MenuState.None)
            {
                Vector2 backPos = new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Center.X - m_ToolTipFrame.Width / 2, pos.Y - 10);
                m_SpriteBatch.Draw(m_ToolTipFrame, backPos, Color.White);
            }

            // Text tokens advance 10 px per character rather than by measured width, so the
            // leading spaces in tip strings act as fixed indentation. "Press |[A]| to enter shop"
            // splits into "Press ", "[A]" and " to enter shop".
            string[] buttonTokens = TipString.Split(TS_SEP.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string token in buttonTokens)
            {

                if (token == BTN_A)
                {
                    m_SpriteBatch.Draw(m_ButtonImage_A, new Vector2(pos.X, pos.Y - 4), Color.White);
                    pos.X += m_ButtonImage_A.Width;
                }
                else if (token == BTN_B)
                {
                    m_SpriteBatch.Draw(m_ButtonImage_B, new Vector2(pos.X, pos.Y - 4), Color.White);
                    pos.X += m_ButtonImage_B.Width;
                }
                else if (token == BTN_RSTICK)
                {
                    m_SpriteBatch.Draw(m_ButtonImage_RStick, new Vector2(pos.X, pos.Y - 4), Color.White);
                    pos.X += m_ButtonImage_RStick.Width;
                }
                else
                {
                    m_SpriteBatch.DrawString(m_ShopFont, token, pos, Color.White);
                    pos.X += (10 * token.Length);
                }
            }
            // Emptied after drawing; a tip shows only in frames where something set it again.
            TipString = "";
        }



        /// <summary>
        /// Dims the scene, then draws either the shop grid or the current Menu. Drawing also sets
        /// TipString: the shop shows the highlighted item's tooltip, and the standard menus show
        /// accept and close hints.
        /// </summary>
        void DrawMenus()
        {
            m_SpriteBatch.Draw(m_FadeTexture, graphics.GraphicsDevice.Viewport.Bounds, new Color(0, 0, 0, 0.75f));
            if (m_MenuState == MenuState.Store)
            {
                DrawCoinHUD();
                float frameSpacing = 25;
                // The grid is sized for 5 columns and 3 rows, matching 15 items, and centred on
                // the viewport, then moved 25 px down.
                float totalWidth = (5 * m_ShopItemFrames[0].Width) + (frameSpacing * 4);
                float totalHeight = (3 * m_ShopItemFrames[0].Height) + (frameSpacing * 2);
                float frameX = ((graphics.GraphicsDevice.Viewport.Width / 2) - totalWidth / 2);
                float frameY = ((graphics.GraphicsDevice.Viewport.Height / 2) - totalHeight / 2);
                frameY += 25;

                Vector2 pos = new Vector2(frameX, frameY);

                int i = 0;
                foreach (ShopItem item in ShopItems)
                {
                    // The Yellow and Blue keys stay hidden behind a question mark until the Neo
                    // and Black Light styles are unlocked.
                    bool styleLocked = (item.m_Name == "Yellow Key" && !m_StyleUnlocked_Neo) || (item.m_Name == "Blue Key" && !m_StyleUnlocked_BlackLight);
                    ShopItemState itemState = ShopItemState.Regular;
                    if (i == m_CurItem)
                    {
                        itemState = ShopItemState.Active;
                        // The tooltip is chosen during drawing, so it follows the highlight on the
                        // next frame.
                        TipString = styleLocked ? "?" : ShopItems[m_CurItem].m_ToolTip;
                    }
                    Color color = (itemState == ShopItemState.Active) ? Color.White : new Color(0.65f, 0.65f, 0.65f, 0.65f);
                    m_SpriteBatch.Draw(m_ShopItemFrames[(int)itemState], pos, color);

                    if (styleLocked)
                    {
                        m_SpriteBatch.Draw(m_QuestionMark, pos, color);
                    }
                    else
                    {
                        m_SpriteBatch.Draw(item.m_Texture, pos, color);

                        if (item.m_Purchased)
                        {
                            m_SpriteBatch.Draw(m_CheckTexture, pos, Color.White);
                        }
                        else
                        {
                            string prefix = "";
                            // Prices under 100 get one leading space, so " 50" lines up with
                            // three-digit prices.
                            if (item.Price < 100)
                                prefix = " ";

                            // The price is drawn with a black shadow 1 px away; the text uses the
                            // frame colour with blue removed, so it is yellow for the active slot
                            // and dimmer for the rest.
                            m_SpriteBatch.DrawString(m_ShopFont, prefix + item.Price.ToString(), pos + new Vector2(1, 1), new Color(0, 0, 0, (int)color.A));
                            m_SpriteBatch.DrawString(m_ShopFont, prefix + item.Price.ToString(), pos, new Color(color.R, color.G, 0, (int)color.A));
                            m_SpriteBatch.Draw(m_CoinTextureSmall, pos + new Vector2(2, 0), Color.White);
                        }
                        // Level labels sit at a fixed offset inside the frame for the three
                        // upgradable items.
                        Vector2 subFramePos = new Vector2(46, 78);
                        Vector2 subFrameShadowPos = new Vector2(subFramePos.X + 2, subFramePos.Y + 2);
                        if (item.m_Name == "Speed Boost")
                        {
                            // The level label is capped at 5 and drawn at half strength once the
                            // maximum is reached.
                            string levelText = (Math.Min(5, Player.SpeedBoostLevel)).ToString();
                            m_SpriteBatch.DrawString(m_ShopFontBig, "Lv." + levelText, pos + subFrameShadowPos, Color.Black);
                            m_SpriteBatch.DrawString(m_ShopFontBig, "Lv." + levelText, pos + subFramePos, Player.SpeedBoostLevel < 5 ? color : color * 0.5f);
                        }
                        else if (item.m_Name == "Zoom Out")
                        {
                            string levelText = (Math.Min(5, ZoomLevel)).ToString();
                            m_SpriteBatch.DrawString(m_ShopFontBig, "Lv." + levelText, pos + subFrameShadowPos, Color.Black);
                            m_SpriteBatch.DrawString(m_ShopFontBig, "Lv." + levelText, pos + subFramePos, ZoomLevel < 5 ? color : color * 0.5f);
                        }
                        else if (item.m_Name == "Red Suit")
                        {
                            string levelText = (Math.Min(5, Player.MagnetLevel)).ToString();
                            m_SpriteBatch.DrawString(m_ShopFontBig, "Lv." + levelText, pos + subFrameShadowPos, Color.Black);
                            m_SpriteBatch.DrawString(m_ShopFontBig, "Lv." + levelText, pos + subFramePos, Player.MagnetLevel < 5 ? color : color * 0.5f);
                        }
                    }
                    // Slots advance by the icon's size, and after every fifth item the position
                    // drops to the next row.
                    pos.X += item.m_Texture.Width + frameSpacing;
                    i++;
                    if (i % 5 == 0)
                    {
                        pos.Y += item.m_Texture.Height + frameSpacing;
                        pos.X = frameX;
                    }
                }
                m_SpriteBatch.DrawString(m_ShopFontBig, "Shop Keep:", new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Left + 180, graphics.GraphicsDevice.Viewport.TitleSafeArea.Top + 10), Color.White);
                m_SpriteBatch.DrawString(m_ShopFont, m_ShopSpeech, new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Left + 200, graphics.GraphicsDevice.Viewport.TitleSafeArea.Top + 50), Color.LightBlue);

            }
            else
            {
                if (m_MenuState == MenuState.Pause)
                {
                    // Pause entry 2 is relabelled from the current level, since on the Title level
                    // it leaves the game rather than the level.
                    m_Menus[MenuState.Pause].m_Entries[2].m_String = CurrentLevel.Name == "Title" ? "Exit Game" : "Exit Level";
                }
                if (m_MenuState == MenuState.ExitConfirm)
                {
                    m_SpriteBatch.DrawString(m_HudFont, "All coins collected since entering this level will be lost.", new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Center.X - 425, graphics.GraphicsDevice.Viewport.TitleSafeArea.Center.Y - 100), Color.White);
                    m_SpriteBatch.DrawString(m_HudFont, "Are you sure you want to exit?", new Vector2(graphics.GraphicsDevice.Viewport.TitleSafeArea.Center.X - 425 + 175, graphics.GraphicsDevice.Viewport.TitleSafeArea.Center.Y - 100 + 50), Color.White);
                }
                m_Menus[m_MenuState].Draw(m_SpriteBatch);
                if (m_MenuState == MenuState.Pause || m_MenuState == MenuState.Store ||
                    m_MenuState == MenuState.Settings || m_MenuState == MenuState.ExitConfirm)
                {
                    // The separators around [A] and [B] make them split into button tokens in
                    // DrawTipString.
                    TipString = "                     |[A]| Accept          |[B]| Close Menu";
                }
            }
        }

        /// <summary>
        /// With a custom effect, every mesh part of the shared Model is switched to it, so later
        /// draws of the same Model also use it; the caller must set the effect's parameters first,
        /// and the texture and colour arguments are not applied here. With no effect it falls
        /// through to the BasicEffect overload.
        /// </summary>
        private void DrawModel(Model model, Matrix worldMatrix,
                                Texture2D texture, Color? color,
                                Effect effect,bool useVertColor)
        {
            if (effect == null)
            {
                DrawModel(model, worldMatrix, texture, color,useVertColor);
                return;
            }
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = effect;
                } 
                mesh.Draw();
            }
          
        }
        /// <summary>
        /// Draws with each mesh's BasicEffect; foreach casts each effect, so a mesh with any other
        /// effect type throws. Settings persist on the effects between calls: a null texture leaves
        /// the last one assigned.
        /// </summary>
        public void DrawModel(Model model, Matrix worldMatrix, Texture2D texture, Color? color,  bool useVertColor)
        {
            if (model == null) return;

            // Look up the absolute bone transforms for this model.
            Matrix[] boneTransforms = new Matrix[model.Bones.Count];

            model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            // Draw the model.
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // The bone's absolute transform is applied before the world matrix so
                    // multi-part models keep their layout.
                    effect.World = boneTransforms[mesh.ParentBone.Index] * worldMatrix;
                    effect.View = Camera.View;
                    effect.Projection = Camera.Projection;
                    if (texture != null)
                    {
                        effect.Texture = texture;
                        effect.TextureEnabled = true;
                    }
                    // Vertex colours override any texture set just above.
                    if (useVertColor == true)
                    {
                        effect.TextureEnabled = false;
                        effect.VertexColorEnabled = true;
                    }
                    // A given colour tints both ambient and diffuse; with none, a fixed warm
                    // default is used.
                    if (color != null)
                    {
                        effect.AmbientLightColor = ((Color)color).ToVector3();
                        effect.DiffuseColor = ((Color)color).ToVector3();
                    }
                    else
                    {
                        effect.AmbientLightColor = new Vector3(0.9f, 0.8f, 0.8f);
                        effect.DiffuseColor = new Vector3(1, 1, 0.9f);
                    }
                    effect.LightingEnabled = true;


                    // One directional light shines down and diagonally across the scene for every
                    // model drawn this way.
                    effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1, -1, 1));

                    effect.DirectionalLight0.Enabled = true;
                }

                mesh.Draw();
            }

        }
        #endregion

        /// <summary>
        /// Returns to the Title level; the coins collected in the level are dropped when it loads.
        /// </summary>
        private void ConfirmExit()
        {
            RequestLevelLoad("Title");
            CloseMenu();
        }

        /// <summary>
        /// Returns to the pause menu with its Exit entry highlighted, where the player came from.
        /// </summary>
        private void CancelExit()
        {
            CloseMenu();
            m_MenuState = MenuState.Pause;
            m_Menus[m_MenuState].m_CurActive = 2;
        }

        /// <summary>
        /// Resets the shop highlight or the menu cursor so the next opening starts at the top. It
        /// does not save.
        /// </summary>
        public void CloseMenu()
        {
            if (m_MenuState == MenuState.Store)
                m_CurItem = 0;
            else if (m_MenuState != MenuState.None)
                m_Menus[m_MenuState].m_CurActive = 0;
            m_MenuState = MenuState.None;
        }

        /// <summary>
        /// Starts the notification phase; Update shows the queued notices and then quits to the
        /// start screen.
        /// </summary>
        public void ReturnFromCredits()
        {
            IsNotifyingUnlockables = true;

        }
        /// <summary>
        /// Neo unlocks on the first finish, and Black Light only once all 50 stars are cleared.
        /// Each unlock queues a notice, and the flags are saved even when nothing new unlocked.
        /// </summary>
        private void UnlockUnlockables()
        {
            if (!m_StyleUnlocked_Neo)
            {
                m_StyleUnlocked_Neo = true;
                m_UnlockableNotifications.Add(new UnlockableNotification(Content.Load<Texture2D>("Textures/NeoUnlocked"), "Visual style \"Neo\" is now available for purchase in the items shop!"));
            }
            if (!m_StyleUnlocked_BlackLight && NumStarsCleared == TOTAL_STARS)
            {
                m_StyleUnlocked_BlackLight = true;
                m_UnlockableNotifications.Add(new UnlockableNotification(Content.Load<Texture2D>("Textures/BlackLightUnlocked"), "Visual style \"Black Light\" is now available for purchase in the items shop!"));
            }
            SaveGame();

        }
        List<UnlockableNotification> m_UnlockableNotifications = new List<UnlockableNotification>();
        #region menuSelections
        private void OnOptions()
        {
            m_MenuState = MenuState.Settings;
        }
        /// <summary>
        /// On the Title level Exit goes straight to the start screen. Inside a level it opens the
        /// confirmation with Cancel preselected.
        /// </summary>
        private void OnExitLevel()
        {
            if (CurrentLevel.Name == "Title")
            {
                OnExitToTitleMenu();
                CloseMenu();
                return;
            }
            CloseMenu();
            m_MenuState = MenuState.ExitConfirm;
            m_Menus[m_MenuState].m_CurActive = 1;
        }
        //from pause menu
        private void OnExitToTitleMenu()
        {
            QuitToTitle();
        }

        /// <summary>
        /// Through the StartScreen pseudo-level, which also resets progress to new-game values when
        /// it loads.
        /// </summary>
        private void QuitToTitle()
        {
            RequestLevelLoad("StartScreen");
        }
        /// <summary>
        /// Loads the Title level immediately, skipping the fade-out, and starts the camera move
        /// from the title view down to the ball.
        /// </summary>
        private void BeginGame()
        {
            m_RequestedLevel = "Title";
            m_CurCamTransTime = m_CamTransTime;
            ActuallyLoadLevel();
            CloseMenu();
        }
        /// <summary>
        /// Does nothing while the guide is showing. A profile signed in to Live gets the
        /// marketplace; any other gets a message asking to sign in with such a profile.
        /// </summary>
        void ShowPurchaseScreen()
        {
            if (!Guide.IsVisible)
            {
                PlayerIndex player = LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);

                if (Gamer.SignedInGamers[player] != null &&
                    Gamer.SignedInGamers[player].IsSignedInToLive)
                {
                    Guide.ShowMarketplace(player);
                }
                else
                {
                    List<string> messageButtons = new List<string>();
                    messageButtons.Add("OK");
                    string message = "Thank you so much for trying out our game! If you would like to purchase the full version, please log in with an Xbox Live enabled profile.";

                    Guide.BeginShowMessageBox("Trial Mode", message, messageButtons, 0, MessageBoxIcon.Alert, null, null);
                }
            }
        }
        /// <summary>
        /// Clears all progress in memory before entering; the old save is overwritten at the next
        /// SaveGame.
        /// </summary>
        private void OnNewGame()
        {
            InitializeSaveData();
            BeginGame();
        }

        /// <summary>
        /// Without save data, choosing Continue does nothing.
        /// </summary>
        private void OnContinue()
        {
            if (m_SaveDataExists)
            {
                BeginGame();
            }
        }


        private void OnExitGame()
        {
            if (m_SaveDataExists)
            {
                SaveGame();
            }
            Exit();
        }

        #region Options Menu
        /// <summary>
        /// Choosing a volume entry does nothing; UpdateSettings changes the highlighted volume with
        /// Left and Right.
        /// </summary>
        private void OnSoundOption()
        {

        }

        private void OnMusicOption()
        {
        }
        /// <summary>
        /// Saves the volumes, then goes back to the pause menu; CloseMenu first resets the settings
        /// cursor.
        /// </summary>
        public void OnOptionsReturn()
        {

            SaveGame();
            CloseMenu();

            m_MenuState = MenuState.Pause;

        }
        #endregion
        #endregion

        #region MainGameLoop
        /// <summary>
        /// The ball takes no input while the screen is fading or any menu is open.
        /// </summary>
        void HandleInput(GameTime gameTime)
        {
            if (m_CurFadeAlpha > 0 || m_MenuState != MenuState.None)
            {
                return;
            }
            player.HandleInput(heightMapInfo, gameTime);


        }

        /// <summary>
        /// Sets a 1280×720 multisampled back buffer before reading the viewport for the aspect
        /// ratio, then sets the chase camera's clip planes and spring values and snaps it with
        /// Reset.
        /// </summary>
        protected override void Initialize()
        {
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            graphics.PreferMultiSampling = true;
            graphics.ApplyChanges();
            Camera.NearPlaneDistance = 10f;
            Camera.FarPlaneDistance = 2000.0f;
            Camera.Stiffness = 6800.0f;
            Camera.Damping = 1600.0f;
            Camera.Mass = 50.0f;

            Camera.AspectRatio =
                (float)GraphicsDevice.Viewport.Width / GraphicsDevice.Viewport.Height;
            Camera.Reset();

            base.Initialize();
        }

        /// <summary>
        /// Order matters: the menus, ShopItems and the player must exist before the Title level
        /// loads, because the load stops the player and the price refresh reads both. It ends by
        /// loading the Title level directly and applying the zoom.
        /// </summary>
        protected override void LoadContent()
        {
            //Background splash
            SplashTexture = Content.Load<Texture2D>("Textures/WillowLogo");
            #region music stuff
            m_MainSong = Content.Load<Song>("Audio/Music/titleMap");
            m_CreditsSong = Content.Load<Song>("Audio/Music/credits");
            m_LevelSong_Bubbly = Content.Load<Song>("Audio/Music/bubbly");
            m_LevelSong_Dark = Content.Load<Song>("Audio/Music/darkMelody");
            m_LevelSong_Happy = Content.Load<Song>("Audio/Music/happy");
            m_LevelSong_Final = Content.Load<Song>("Audio/Music/darkBeat");

            // Songs loop until PlaySong switches them.
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = m_MusicVolume;
            SoundEffect.MasterVolume = m_SFXVolume;
            #endregion
            m_TrialBlock = Content.Load<Model>("door");
            m_TrialBlockTexture = Content.Load<Texture2D>("Textures/trialBlock");
            // X/Z footprint of the trial block checked in Update; see m_TrialBlockPos.
            m_TrialBlockArea = new Rectangle((int)m_TrialBlockPos.X - 26, (int)m_TrialBlockPos.Z - 35, 52, 50);
            m_ToolTipFrame = Content.Load<Texture2D>("Textures/toolTipFrame");
            m_StarInfoFrame = Content.Load<Texture2D>("Textures/starInfoFrame");
            m_StarInfoFound = Content.Load<Texture2D>("Textures/starInfoFound");
            m_StarInfoNotFound = Content.Load<Texture2D>("Textures/starInfoNotFound");
            m_ButtonImage_A = Content.Load<Texture2D>("Textures/Buttons/A");
            m_ButtonImage_B = Content.Load<Texture2D>("Textures/Buttons/B");
            m_ButtonImage_RStick = Content.Load<Texture2D>("Textures/Buttons/RStick");

            #region menuStuff
            Menu title = new Menu(this);
            title.m_Position = new Vector2((graphics.GraphicsDevice.Viewport.Width * 0.5f) - 100, (graphics.GraphicsDevice.Viewport.Height * 0.8f) - 150);
            title.m_Entries.Add(new Menu.Entry("New Game", OnNewGame));
            title.m_Entries.Add(new Menu.Entry(" Continue", OnContinue));
            title.m_Entries.Add(new Menu.Entry("Quit Game", OnExitGame));
            // The Purchase entry is added only in trial mode, and UpdateMenus removes it once the
            // game is no longer a trial.
            if (Guide.IsTrialMode)
            {
                title.m_Entries.Add(new Menu.Entry(" Purchase", ShowPurchaseScreen));
            }
            title.m_Spacing = 50;
            m_Menus[MenuState.Title] = title;


            Menu options = new Menu(this);
            options.m_Position = new Vector2((graphics.GraphicsDevice.Viewport.Width * 0.5f) - 220, (graphics.GraphicsDevice.Viewport.Height * 0.5f) - 75);
            options.m_Entries.Add(new Menu.Entry(SOUND_VOL_OPTION, OnSoundOption));
            options.m_Entries.Add(new Menu.Entry(MUSIC_VOL_OPTION, OnMusicOption));
            options.m_Entries.Add(new Menu.Entry("           Back", OnOptionsReturn));
            m_Menus[MenuState.Settings] = options;
            // Indexed by ShopItemState; only Active has its own art.
            m_ShopItemFrames = new Texture2D[4];
            m_ShopItemFrames[0] = Content.Load<Texture2D>("Textures/Shop Icons/Frame");
            m_ShopItemFrames[1] = Content.Load<Texture2D>("Textures/Shop Icons/FrameActive");
            m_ShopItemFrames[2] = Content.Load<Texture2D>("Textures/Shop Icons/Frame");
            m_ShopItemFrames[3] = Content.Load<Texture2D>("Textures/Shop Icons/Frame");
            m_CheckTexture = Content.Load<Texture2D>("Textures/Shop Icons/Check");
            m_CoinTextureSmall = Content.Load<Texture2D>("Textures/Shop Icons/CoinSmall");
            m_QuestionMark = Content.Load<Texture2D>("Textures/Shop Icons/QuestionMark");
            // Arguments are name, tooltip, icon, price and, for suits, a face texture (null
            // otherwise). Names are matched as strings in the shop code, and positions are used as
            // save indices, so entries must not be renamed or reordered lightly.
            ShopItems = new ShopItem[] { 
                new ShopItem(this, "Yellow Suit", "Rainbow Suit", Content.Load<Texture2D>("Textures/Shop Icons/YellowSuit"), 50, Content.Load<Texture2D>("Textures/Suits/yellowFace")),
                new ShopItem(this, "Red Suit","Magnet Power: Sucks in surrounding coins", Content.Load<Texture2D>("Textures/Shop Icons/RedSuit"), 100, null),
                new ShopItem(this, "Earth Suit","Earth Suit", Content.Load<Texture2D>("Textures/Shop Icons/EarthSuit"), 60, Content.Load<Texture2D>("Textures/Suits/earthFace")),
                new ShopItem(this, "Shop Keep Suit","Shop Keep Suit", Content.Load<Texture2D>("Textures/Shop Icons/ShopFaceSuit"), 100, Content.Load<Texture2D>("Textures/Suits/shopFace")),
                new ShopItem(this, "White Suit","White Suit", Content.Load<Texture2D>("Textures/Shop Icons/WhiteSuit"), 0, Content.Load<Texture2D>("Textures/Suits/whiteFace")),
                new ShopItem(this, "Marble Suit","Pink Marble Suit", Content.Load<Texture2D>("Textures/Shop Icons/MarbleSuit"), 60, Content.Load<Texture2D>("Textures/Suits/marbleFace")),
                new ShopItem(this, "Eye Suit", "Eyeball Suit", Content.Load<Texture2D>("Textures/Shop Icons/EyeSuit"), 200, Content.Load<Texture2D>("Textures/Suits/eye")),
				
				new ShopItem(this, "W-Coins", "W Coins:  Doubles the value of coins", Content.Load<Texture2D>("Textures/Shop Icons/WCoins"), 350, null),
                new ShopItem(this, "Speed Boost","Speed Boost:  Increases your speed", Content.Load<Texture2D>("Textures/Shop Icons/SpeedBoost"), 100, null),
                new ShopItem(this, "Big Coins","Big Coins:  Enables the appearance of large valuable coins", Content.Load<Texture2D>("Textures/Shop Icons/BigCoins"),250, null),
				new ShopItem(this, "Zoom Out", "Zoom Out:  Allows for zooming even further out (using   |[RSTICK]|)", Content.Load<Texture2D>("Textures/Shop Icons/ZoomOut"),100, null),
                new ShopItem(this, "Lava Boots","Lava Boots:  Allows movement across lava", Content.Load<Texture2D>("Textures/Shop Icons/LavaBoots"),800, null),
                new ShopItem(this, "Red Key", "Normal Style:  Switches visual style to normal", Content.Load<Texture2D>("Textures/Shop Icons/RedKey"), 200, null),
                new ShopItem(this, "Yellow Key", "Neo:  Switches visual style to Neo", Content.Load<Texture2D>("Textures/Shop Icons/YellowKey"), 800, null),
                new ShopItem(this, "Blue Key", "Midnight:  Switches visual style to Midnight", Content.Load<Texture2D>("Textures/Shop Icons/BlueKey"), 800, null)



			};
            m_PurchaseSound = Content.Load<SoundEffect>("Audio/Cash");
            m_SuitSound = Content.Load<SoundEffect>("Audio/Zipper");
            m_TickSound = Content.Load<SoundEffect>("Audio/Tick");
            m_MenuSelectionChanged = Content.Load<SoundEffect>("Audio/Menu_Move");
            // Fonts are static on Menu and shared by every menu.
            Menu.m_Font = Content.Load<SpriteFont>("Fonts/Menu");
            Menu.m_DisabledFont = Content.Load<SpriteFont>("Fonts/MenuDisabled");
            m_HudFont = Content.Load<SpriteFont>("Fonts/HUD");
            m_ShopFont = Content.Load<SpriteFont>("Fonts/Shop");
            m_ShopFontBig = Content.Load<SpriteFont>("Fonts/ShopFontBig");
            Menu pause = new Menu(this);
            pause.m_Position = new Vector2(graphics.GraphicsDevice.Viewport.Width * 0.5f - 92, (graphics.GraphicsDevice.Viewport.Height * 0.5f) - 75);
            // Entry order matters: DrawMenus relabels index 2 and CancelExit returns to it.
            pause.m_Entries.Add(new Menu.Entry(" Resume", CloseMenu));
            pause.m_Entries.Add(new Menu.Entry(" Settings", OnOptions));
            pause.m_Entries.Add(new Menu.Entry(" Exit", OnExitLevel));
            m_Menus[MenuState.Pause] = pause;

            Menu exitConfirm = new Menu(this);
            exitConfirm.m_Position = new Vector2(graphics.GraphicsDevice.Viewport.Width * 0.5f - 92, (graphics.GraphicsDevice.Viewport.Height * 0.5f));
            // OnExitLevel preselects index 1, Cancel.
            exitConfirm.m_Entries.Add(new Menu.Entry("  Exit", ConfirmExit));
            exitConfirm.m_Entries.Add(new Menu.Entry(" Cancel", CancelExit));
            m_Menus[MenuState.ExitConfirm] = exitConfirm;

            #endregion

            shopFace = Content.Load<Model>("sphere");
            shopFaceTexture = Content.Load<Texture2D>("Textures/Suits/shopFace");
            shopCounter = Content.Load<Model>("shopTable");
            shopCounterTexture = Content.Load<Texture2D>("Textures/Terrain/shopCounter");
            player = new PlayerBall(this, Content.Load<Model>("sphere"), Content.Load<Texture2D>("Textures/Suits/whiteFace"));

            m_SpriteBatch = new SpriteBatch(graphics.GraphicsDevice);
            m_FadeTexture = Content.Load<Texture2D>("Textures/black");
            m_CoinTexture = Content.Load<Texture2D>("Textures/coin");
            m_StarTexture = Content.Load<Texture2D>("Textures/star");
            m_BootsTexture = Content.Load<Texture2D>("Textures/boots");

            // After the splash, Update waits one fade length before doing anything else.
            m_TimedPause = m_TotalFadeTime;
            m_RequestedLevel = "Title";
            ActuallyLoadLevel();
            Player.InitializeItems(ShopItems);
            // With null, all three upgradable items get their prices for the current levels.
            RefreshLeveledItems(null);
            ZoomCamera(0);
        }



        #region Update
        /// <summary>
        /// Steps the game in a fixed order of gates, each returning early while it is active: guide
        /// shown, sign-out, splash, timed pause, fade, storage wait, start prompt, level exit.
        /// After these come notifications, menus or play, and finally the camera.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Components update first, so gamer services, the save device and bloom keep running
            // even in frames that return early below.
            base.Update(gameTime);

            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // While a system guide screen is up the game is frozen, music fades included.
            if (Guide.IsVisible)
            {
                return; // Game is paused. No updates 
            }
            else
            {
                if (m_SignOutOccured)
                {
                    HandleSignOut();
                    return;
                }
            }
            // Movement pause and music are stepped before the splash check, so fades progress
            // during the splash.
            if (m_CurMovePauseTimer > 0)
            {
                m_CurMovePauseTimer -= deltaTime;
            }

            UpdateMusic(gameTime);

            #region SplashScreen

            if (m_SplashTime > 0)
            {
                m_SplashTime -= deltaTime;
                if (m_SplashTime <= 0)
                {
                    // The main song starts the moment the splash ends.
                    PlaySong(m_MainSong);
                }
                return;
            }
            #endregion
            #region || m_TimedPause <= 0
            if (m_TimedPause > 0)
            {
                m_TimedPause -= deltaTime;

                if (m_TimedPause <= 0 && IsCredits)
                {
                    PlaySong(m_CreditsSong);
                }

                return;
            }
            #endregion
            #region fadeStuff
            // Example: in a fade-out with 0.3 s left, alpha is 1 − 0.3 = 0.7. When a fade-out ends
            // with a pending request, the level loads and the new fade-in begins.
            if (m_CurFadeTime > 0)
            {
                m_CurFadeTime -= deltaTime;
                m_CurFadeAlpha = m_CurFadeTime / m_TotalFadeTime;
                if (!m_FadeIn)
                {
                    m_CurFadeAlpha = 1 - m_CurFadeAlpha;
                }
                if (m_CurFadeTime <= 0)
                {
                    if (!m_FadeIn)
                    {

                        if (m_RequestedLevel.Length > 0)
                        {
                            ActuallyLoadLevel();

                            return;
                        }
                    }
                    else m_CurFadeAlpha = 0;
                    return;
                }
            }
            #endregion
            // The ending walk runs alongside the rest of the update, which skips HandleInput while
            // the sequence is active.
            if (m_IsEndingSequence)
            {
                UpdateEndingSequence(deltaTime);
            }

            #region waitingForStorageDevice
            // Blocks everything until a device is chosen. Then it loads, enables Continue only if
            // a save was read, opens the title menu and highlights Continue when it is available.
            if (m_AwaitingStorageDevice)
            {
                if (Global.SaveDevice != null)
                {
                    AwaitingStartPress = false;
                    LoadGame();
                    m_Menus[MenuState.Title].m_Entries[1].Enabled = m_SaveDataExists;
                    m_MenuState = MenuState.Title;
                    m_Menus[MenuState.Title].m_CurActive = m_SaveDataExists ? 1 : 0;
                    m_AwaitingStorageDevice = false;
                }
                return;
            }
            #endregion
            if (AwaitingStartPress)
            {
                m_CurPressStartTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Every 0.75 s the colour targets swap between yellow and light blue, and the text
                // blends from one to the other over that time.
                if (m_CurPressStartTime > 0.75f)
                {
                    m_CurPressStartTime = 0;
                    m_CurPressStartColorTarget = m_CurPressStartColorTarget == Color.Yellow ? Color.LightBlue : Color.Yellow;
                    m_PrevPressStartColorTarget = m_CurPressStartColorTarget == Color.Yellow ? Color.LightBlue : Color.Yellow;
                }
                float t = m_CurPressStartTime / 0.75f;
                m_CurPressStartColor = Color.Lerp(m_PrevPressStartColorTarget, m_CurPressStartColorTarget, t);

                // Any of the four pads may claim the session; the pressing pad becomes
                // LogicalGamerIndex.One. A pad with no signed-in profile opens the sign-in screen,
                // and a signed-in one with no device yet starts the device prompt.
                for (int i = 0; i < 4; i++)
                {
                    GamePadState ci = GamePad.GetState((PlayerIndex)i);
                    if (ci.Buttons.Start == ButtonState.Pressed || GamePad.GetState((PlayerIndex)i).Buttons.A == ButtonState.Pressed)
                    {
                        LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, (PlayerIndex)i);

                        SignedInGamer gamer = null;

                        for (int j = 0; j < Gamer.SignedInGamers.Count; j++)
                        {
                            if ((int)Gamer.SignedInGamers[j].PlayerIndex == i)
                                gamer = Gamer.SignedInGamers[j];
                        }

                        if (gamer == null)
                        {
                            // One sign-in pane, and local profiles are allowed.
                            Guide.ShowSignIn(1, false);
                        }
                        else if (Global.SaveDevice == null)
                        {
                            PromptMe();
                            m_AwaitingStorageDevice = true;
                        }
                    }

                }
                // The camera keeps updating so the title view is drawn while waiting.
                UpdateCamera(gameTime);
                return;
            }

            // Only the level runs; the player, menus and camera are frozen.
            if (AwaitingLevelExit)
            {
                CurrentLevel.Update(gameTime);
                return;
            }
            m_Controller.Update(gameTime);
            
            // With no notices left, or when the last one finishes, the game returns to the start
            // screen. Otherwise the rest of the frame still runs.
            if (IsNotifyingUnlockables)
            {
                if (m_UnlockableNotifications.Count <= 0)
                {
                    QuitToTitle();
                    IsNotifyingUnlockables = false;
                    return;
                }
                else
                {
                    bool finished;
                    m_UnlockableNotifications[0].Update(deltaTime, out finished);
                    if (finished)
                    {
                        m_UnlockableNotifications.RemoveAt(0);
                        if (m_UnlockableNotifications.Count <= 0)
                        {
                            IsNotifyingUnlockables = false;
                            QuitToTitle();
                        }
                    }

                }
            }
            if (m_CurDPadDelay > 0)
            {
                m_CurDPadDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            }
            // Menus and play run once the fade is over, or at any time during the credits.
            if (m_CurFadeTime <= 0 || IsCredits)
            {
                if (m_MenuState != MenuState.None)
                {
                    UpdateMenus(gameTime);
                    return;
                }
                else
                {
                    // Start or Enter opens the pause menu only in normal play, not during the
                    // credits, the ending or notifications.
                    if (!IsCredits && !m_IsEndingSequence && !IsNotifyingUnlockables)
                    {
                        if (Keyboard.GetState(PlayerIndex.One).IsKeyDown(Keys.Enter) ||
                            m_Controller.Start.IsDown())
                        {
                            m_MenuState = MenuState.Pause;
                        }
                    }
                    if (m_MenuState == MenuState.None)
                    {
                        if (CurrentLevel.Name == "Title")
                        {
                            // Tested against NextPosition, where the ball is about to move.
                            bool closeToStore = Vector3.Distance(player.NextPosition, m_ShopPos + m_ShopOffset) < m_ShopRadius;
                            if (closeToStore)
                            {
                                TipString = "                         Press |[A]| to enter shop";
                                if (m_Controller.A.IsDown())
                                {
                                    // Wearing the shop keeper's suit (Suits.Gold) changes the
                                    // greeting.
                                    m_ShopSpeech = (m_CurrentSuit == Suits.Gold) ? "Hey, I like your style! How about a discount?" : "Welcome to the items shop. What would you like?";
                                    m_MenuState = MenuState.Store;
                                    RefreshLeveledItems(null);
                                }
                            }
                            // Positions inside this fixed X/Z box bounce the ball back.
                            if (player.NextPosition.Z > -201.8f && player.NextPosition.Z < -139.45f && player.NextPosition.X > -125.1f && player.NextPosition.X < -31.3f)
                            {
                                
                                Player.Bounce();
                            }

                        }

                    }
                    player.Update(gameTime);
                    if (CurrentLevel.Name == "Title")
                    {
                        if (Guide.IsTrialMode && m_TrialBlockArea.Contains((int)player.NextPosition.X, (int)player.NextPosition.Z))
                        {
                            player.Bounce();
                            ShowPurchaseScreen();
                        }
                    }
                    CurrentLevel.Update(gameTime);
                    // The move is committed after the trial-block check and the level update have
                    // run on this frame's NextPosition.
                    player.ApplyMovement();
                    #region CREDITSUPDATE

                    // Player input is taken only outside the credits, outside the ending and when
                    // no movement pause is active.
                    if (IsCredits)
                    {
                        UpdateCredits(gameTime);
                    }
                    #endregion
                    else if (m_CurMovePauseTimer <= 0 && !m_IsEndingSequence)
                    {
                        HandleInput(gameTime);
                    }
                }

            }
            // Frames that handled a menu returned above, so the camera holds still while a menu is
            // open.
            UpdateCamera(gameTime);
        }
        #region MenuUpdate
        /// <summary>
        /// Runs one frame of the shop. A buys the highlighted item if affordable, then equips or
        /// applies it (suits, the three keys' bloom presets, Zoom Out level, other items via the
        /// player) and reprices upgrades. B or Back saves and closes, and the stick or D-pad moves
        /// the highlight around the wrapping 5-column grid.
        /// </summary>
        void UpdateStore(GameTime gameTime)
        {
            ShopItem item = ShopItems[m_CurItem];
            bool styleLocked = (item.m_Name == "Yellow Key" && !m_StyleUnlocked_Neo) || (item.m_Name == "Blue Key" && !m_StyleUnlocked_BlackLight);
            // Ownership is captured before buying, so a new purchase and a repeat selection of an
            // owned item can be told apart below.
            bool purchased = item.m_Purchased;
            if (m_Controller.A.IsDown())
            {
                if (!purchased)
                {
                    // An item costing exactly the coins held can be bought, leaving zero.
                    if (item.Price <= Player.Coins)
                    {
                        m_PurchaseSound.Play();

                        Player.Coins -= item.Price;
                        item.m_Purchased = true;
                    }
                    else
                    {
                        m_ShopSpeech = "Sorry, you don't have enough money for that. Anything else you'd like?";
                    }
                }
                if (item.m_Purchased)
                {
                    if (styleLocked)
                    {
                        m_ShopSpeech = "Sorry, that item is not available yet. Anything else you'd like?";
                    }
                    else
                    {
                        m_ShopSpeech = item.m_Name == "Shop Keep Suit" ? "Hey, I like your style! How about a discount?" : "Thank you. Is there anything else you'd like?";
                        // Suits are worn by index; the Red Suit is not in this list and goes
                        // through the player instead.
                        if (item.m_Name == "Yellow Suit" || item.m_Name == "Earth Suit" ||
                           item.m_Name == "Shop Keep Suit" || item.m_Name == "White Suit" ||
                           item.m_Name == "Marble Suit" || item.m_Name == "Eye Suit")
                        {
                            m_SuitSound.Play();
                            m_CurrentSuit = m_CurItem;
                        }
                        else if (purchased && item.m_Name != "Yellow Key" && item.m_Name != "Blue Key" && item.m_Name != "Red Key")
                        {
                            if (item.m_Name == "Zoom Out" ||
                            item.m_Name == "Red Suit" ||
                            item.m_Name == "Speed Boost")
                            {
                                m_ShopSpeech = "Looks like you already own the highest level of that item.";
                            }
                            else
                                m_ShopSpeech = "You've already purchased that item.";
                        }
                        if (item.m_Name == "Zoom Out")
                        {
                            // Zoom level rises by one, capped at 5; MaxZoom follows it.
                            ZoomLevel = Math.Min(ZoomLevel + 1, 5);
                        }
                        else if (item.m_Name == "Yellow Key")
                        {
                            // Each key switches the bloom preset and remembers its index for
                            // saving.
                            bloomSettingsIndex = 2;
                            bloom.Settings = BloomPostprocess.BloomSettings.PresetSettings[bloomSettingsIndex];
                        }
                        else if (item.m_Name == "Blue Key")
                        {
                            bloomSettingsIndex = 0;
                            bloom.Settings = BloomPostprocess.BloomSettings.PresetSettings[bloomSettingsIndex];
                        }
                        else if (item.m_Name == "Red Key")
                        {
                            bloomSettingsIndex = 1;
                            bloom.Settings = BloomPostprocess.BloomSettings.PresetSettings[bloomSettingsIndex];
                        }

                        else
                            player.ApplyItem(item);
                        // Reprices the item just used if it is one of the upgrades.
                        RefreshLeveledItems(item);
                    }
                }
            }
            if (m_Controller.B.IsDown() || m_Controller.Back.IsDown())
            {
                // Saving happens on the Title level, so the live coin count is written; it then
                // becomes the new coin baseline.
                SaveGame();
                m_LastCoinCount = Player.Coins;
                CloseMenu();
            }


            bool changedItem = false;

            if (m_Controller.Up.IsHeld() || m_Controller.LStick.Y > 0.5f)
            {
                if (m_CurDPadDelay <= 0)
                {
                    // The grid wraps by columns: with 15 items, Up from slot 2 goes to 2 + 15 − 5
                    // = 12, and Down from 12 gives 17, which wraps to 2. Left from 0 goes to 14
                    // and Right from 14 goes to 0.
                    m_CurItem = (m_CurItem - 5 >= 0) ? m_CurItem - 5 : m_CurItem + ShopItems.Length - 5;
                    // Each move sets the repeat delay, so holding a direction steps once per
                    // m_TotalDPadDelay.
                    m_CurDPadDelay = m_TotalDPadDelay;
                    changedItem = true;
                }
            }
            if (m_Controller.Down.IsHeld() || m_Controller.LStick.Y < -0.5f)
            {
                if (m_CurDPadDelay <= 0)
                {
                    m_CurItem = (m_CurItem + 5 < ShopItems.Length ? m_CurItem + 5 : m_CurItem + 5 - ShopItems.Length);
                    m_CurDPadDelay = m_TotalDPadDelay;
                    changedItem = true;
                }
            }
            if (m_Controller.Left.IsHeld() || m_Controller.LStick.X < -0.5f)
            {
                if (m_CurDPadDelay <= 0)
                {
                    m_CurItem = (m_CurItem - 1 >= 0) ? m_CurItem - 1 : ShopItems.Length - 1;
                    m_CurDPadDelay = m_TotalDPadDelay;
                    changedItem = true;
                }
            }
            if (m_Controller.Right.IsHeld() || m_Controller.LStick.X > 0.5f)
            {
                if (m_CurDPadDelay <= 0)
                {
                    m_CurItem = (m_CurItem + 1 < ShopItems.Length ? m_CurItem + 1 : 0);
                    m_CurDPadDelay = m_TotalDPadDelay;
                    changedItem = true;
                }
            }


            if (changedItem)
            {
                m_MenuSelectionChanged.Play();
            }
        }

        /// <summary>
        /// With null it refreshes all three upgrades; with an item it updates only that item if it
        /// is one of them. Levels 1 to 4 set prices of 100, 300, 800 and 999 and mark the item
        /// unbought so it can be bought again; level 5 marks it bought. At SpeedBoostLevel 3, Speed
        /// Boost costs 800.
        /// </summary>
        private void RefreshLeveledItems(ShopItem item)
        {
            // A non-null item stays the same object through all three blocks, so only the block
            // matching its name changes it.
            bool cycledItem = item == null;

            if (cycledItem)
            {
                foreach (ShopItem itemTest in ShopItems)
                {
                    if (itemTest.m_Name == "Speed Boost")
                    {
                        item = itemTest;
                        break;
                    }
                }
            }
            if (item.m_Name == "Speed Boost")
            {
                item.m_Purchased = false;
                switch (Player.SpeedBoostLevel)
                {
                    case 1:
                        item.Price = 100;
                        break;
                    case 2:
                        item.Price = 300;
                        break;
                    case 3:
                        item.Price = 800;
                        break;
                    case 4:
                        item.Price = 999;
                        break;
                    case 5:
                        item.m_Purchased = true;
                        break;
                }

            }
            if (cycledItem)
            {
                foreach (ShopItem itemTest in ShopItems)
                {
                    if (itemTest.m_Name == "Zoom Out")
                    {
                        item = itemTest;
                        break;
                    }
                }
            }
            if (item.m_Name == "Zoom Out")
            {
                item.m_Purchased = false;
                switch (ZoomLevel)
                {
                    case 1:
                        item.Price = 100;
                        break;
                    case 2:
                        item.Price = 300;
                        break;
                    case 3:
                        item.Price = 800;
                        break;
                    case 4:
                        item.Price = 999;
                        break;
                    case 5:
                        item.m_Purchased = true;
                        break;
                }
            }
            if (cycledItem)
            {
                foreach (ShopItem itemTest in ShopItems)
                {
                    if (itemTest.m_Name == "Red Suit")
                    {
                        item = itemTest;
                        break;
                    }
                }
            }
            if (item.m_Name == "Red Suit")
            {
                item.m_Purchased = false;
                switch (Player.MagnetLevel)
                {
                    case 1:
                        item.Price = 100;
                        break;
                    case 2:
                        item.Price = 300;
                        break;
                    case 3:
                        item.Price = 800;
                        break;
                    case 4:
                        item.Price = 999;
                        break;
                    case 5:
                        item.m_Purchased = true;
                        break;
                }
            }

        }
        void UpdateMenus(GameTime gameTime)
        {
            if (m_MenuState == MenuState.Store)
            {
                UpdateStore(gameTime);
            }
            else
            {
                // Once the game is no longer a trial, the Purchase entry is removed from the title
                // menu and the cursor returns to the top.
                if (m_MenuState == MenuState.Title && m_Menus[m_MenuState].m_Entries.Count > 3)
                {
                    if (Guide.IsTrialMode == false)
                    {
                        m_Menus[m_MenuState].m_Entries.RemoveAt(3);
                        m_Menus[m_MenuState].m_CurActive = 0;
                    }
                }
                // Menu.Update moves the cursor and triggers entries; Settings then gets its own
                // volume handling.
                m_Menus[m_MenuState].Update(gameTime);

                if (m_MenuState == MenuState.Settings)
                {
                    UpdateSettings(gameTime);
                }
            }


        }
        /// <summary>
        /// While Settings is open, Left and Right change the highlighted volume in steps of 0.05 at
        /// twice the normal repeat rate. Each change clamps to [0, 1], is applied at once and
        /// ticks; at a limit nothing changes and no tick plays. The entry labels are rebuilt every
        /// frame.
        /// </summary>
        void UpdateSettings(GameTime gameTime)
        {
            Menu menu = m_Menus[MenuState.Settings];
            /*deals with changing the settings in the settings menu*/
            float delta = 0;
            if (m_Controller.Right.IsHeld() && m_CurDPadDelay <= 0)
            {
                m_CurDPadDelay = m_TotalDPadDelay * 0.5f;
                delta = 0.05f;
            }
            else if (m_Controller.Left.IsHeld() && m_CurDPadDelay <= 0)
            {
                m_CurDPadDelay = m_TotalDPadDelay * 0.5f;
                delta = -0.05f;
            }

            if (menu.m_CurActive == 0)
            {
                // Example: SFX at 0.8 with Right held rises to 0.85; at 1.0 the condition fails,
                // so nothing happens.
                if (delta > 0 && m_SFXVolume < 1 || delta < 0 && m_SFXVolume > 0)
                {
                    m_SFXVolume = MathHelper.Clamp(m_SFXVolume + delta, 0, 1);
                    SoundEffect.MasterVolume = m_SFXVolume;
                    m_TickSound.Play();
                }

            }
            else if (menu.m_CurActive == 1)
            {
                if (delta != 0)
                {
                    if (delta > 0 && m_MusicVolume < 1 || delta < 0 && m_MusicVolume > 0)
                    {
                        m_MusicVolume = MathHelper.Clamp(m_MusicVolume + delta, 0, 1);
                        MediaPlayer.Volume = m_MusicVolume;
                        m_TickSound.Play();
                    }
                }
            }
            UpdateOptionsText();
        }
        /// <summary>
        /// Rebuilds both volume bars: a label followed by 20 characters, with 'I' for each filled
        /// step. A volume of 0.5 gives 10 'I' then 10 '.'.
        /// </summary>
        void UpdateOptionsText()
        {
            string token = SOUND_VOL_OPTION;
            Menu menu = m_Menus[MenuState.Settings];
            // The cast truncates, so a partly filled step shows as '.'.
            int numTicks = (int)(m_SFXVolume * NUM_VOL_TICKS);
            for (int i = 0; i < NUM_VOL_TICKS; i++)
            {
                token += (i < numTicks ? 'I' : '.');
            }
            menu.m_Entries[0].m_String = token;

            token = MUSIC_VOL_OPTION;
            numTicks = (int)(m_MusicVolume * NUM_VOL_TICKS);
            for (int i = 0; i < NUM_VOL_TICKS; i++)
            {
                token += (i < numTicks ? 'I' : '.');
            }
            menu.m_Entries[1].m_String = token;
        }

        /// <summary>
        /// Picks the chase target for the current mode, steps the chase camera, and calls Reset on
        /// it straight after Update in every frame.
        /// </summary>
        void UpdateCamera(GameTime gameTime)
        {
            UpdateCameraChaseTarget(gameTime);
            Camera.Update(gameTime);
            Camera.Reset();
        }
        #endregion


        #endregion
        #endregion
    }
}

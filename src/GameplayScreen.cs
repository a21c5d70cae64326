/*
 * Runs one round of a driving game: a worker thread loads the map's materials, tile layers and
 * physics walls. Each frame then steps the physics world, the player's Buggy and several effect
 * and enemy pools, and repeats a wave cycle of a Ready/Go countdown, a score increment, and bubble
 * and seeker spawns. State is split between instance fields and public static fields (camera,
 * player, map, bomb cooldown, banners, vibration levels), while NetworkScoreComponent holds the
 * score, target, play time and menu flags this screen reads and writes. The constructor calls
 * LoadLevel first, ThreadedLoadContent later builds the map and calls CreateBounds, and Update and
 * Draw dereference what both of them set. When the player stops being active, red and black fades
 * run, a record is stored and a results menu opens whose buttons restart through LoadLevel or
 * leave for the menus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.SceneItems.TileGridClasses;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Threading;
using BombAvoiderData;
using FloodedData;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FloodedRenderEngine.Drawing;
using System.IO;
using Avoider;

/// <summary>
/// Sealed screen that owns one play session; the static members below are public, so other types
/// can reach the camera, player and map without a reference to the screen.
/// </summary>
internal sealed class GameplayScreen : GameScreen
{
    #region fields
    /// <summary>
    /// Registered as drawing camera 0 in the constructor, and moved onto the player's pixel
    /// position every Update while a level is loaded.
    /// </summary>
    public static FloodedRenderEngine.SceneItems.Camera SceneCamera;
    /// <summary>
    /// Seconds of shake left; the random camera offset on each axis is up to ±2 px times this
    /// value, so 0.5 gives at most ±1 px, and it falls by the frame time each Update.
    /// </summary>
    public static float ScreenShakeTime;
    /// <summary>
    /// Created anew by CreateBounds each time the physics world is rebuilt, so any reference taken
    /// before a restart points at the old buggy.
    /// </summary>
    public static Buggy Player;
    private CollisionBurstPool _collisionBursts;
    private BodyPool _bodies;
    private BubbleCollection _bubbles;
    private SeekerPool _seekers;
    private SparkPool _sparks;
    private SparkPool2 _bodySparks;
    /// <summary>
    /// Counts down while the player is active; a wave starts when it drops below zero. LoadLevel
    /// sets it to 2 and each Go banner resets it to 25. It is also the value _dimScreenBlackness
    /// eases toward.
    /// </summary>
    public static float BombCooldown;
    /// <summary>
    /// Countdown between the Ready and Go banners; the exact value 4 means the countdown has not
    /// begun, which lets the one-time steps of a wave run only on its first frame.
    /// </summary>
    private float _enemySpawnTime;
    /// <summary>
    /// Ranges 0 to 25; RenderOverlay passes 1 minus this value over 25 to the overlay shader, so 25
    /// gives 0 and 0 gives 1.
    /// </summary>
    private float _dimScreenBlackness;
    /// <summary>
    /// Flipped after each greyscale drain finishes; it selects the sign of the screen shift sent to
    /// the overlay shader (40 or -40).
    /// </summary>
    private bool _birdsEye;
    private bool _greyScale;
    /// <summary>
    /// Seconds between the player becoming inactive and the black fade that ends the run; LoadLevel
    /// sets it to 3.
    /// </summary>
    private float _waitUntilGameOver;
    /// <summary>
    /// Set when the run's scaled target beats the best stored record; it enables the high-score
    /// text and the Y message button on the results menu.
    /// </summary>
    private bool _isNewHighScore;
    public static Map CurrentMap;
    private List<TileGrid> _terrainTileGrids;
    /// <summary>
    /// True while the black fade rises toward 1; once it reaches 1 the record is written and the
    /// flag is cleared so the fade can fall back.
    /// </summary>
    private bool _screenBlack;
    /// <summary>
    /// Black fade amount from 0 to 1, used as the alpha of the results HUD during the fade and to
    /// hide the menu text until it has fallen back.
    /// </summary>
    private float _blackScreen;
    /// <summary>
    /// Seconds the full black is held before _blackScreen starts falling again.
    /// </summary>
    private float _blackScreenStill;
    /// <summary>
    /// The three red-flash fields form a small state machine: _redFlash marks the rise,
    /// _redFlashAlpha is the tint strength and _redFlashHold the pause at full strength.
    /// </summary>
    private bool _redFlash;
    private float _redFlashAlpha;
    private float _redFlashHold;
    /// <summary>
    /// Alpha of the full-screen panel drawn in Draw; it copies _blackScreen during the fade and
    /// otherwise decays toward zero.
    /// </summary>
    private float _reverseTimer;
    /// <summary>
    /// Start-up pause state: while true, Update only fades in the pause texture and the A button is
    /// the only input read.
    /// </summary>
    private bool _dimScreen;
    /// <summary>
    /// Shared fade value from 0 to 1 for the pause texture and, inverted, for the in-game gauges
    /// and overlay, so they appear as the pause image fades out.
    /// </summary>
    private float _dimScreenTimer;
    public static ParticleEmitterPool Banners;
    private Song _songToPlay;
    /// <summary>
    /// Seconds until the next music check; CheckMusic runs whenever this drops below zero, and the
    /// timer is then reset to the three-second cooldown.
    /// </summary>
    private float _checkMusicTimer;
    private float _checkMusicCooldown = 3f;
    /// <summary>
    /// Set for the duration of PlaySong so that CheckMusic does not start another loader thread
    /// while one is already running.
    /// </summary>
    private bool isPlayingSong;
    private Effect _reverseEffect;
    private Texture2D _screenBackgroundTexture;
    private Texture2D _reverseEffectTex;
    private Texture2D _distortionTexture;
    private Texture2D _scorePanel;
    private Texture2D _gameResultsHUD;
    private Texture2D _pauseTex;
    private Texture2D _gaugeNeedle;
    private Texture2D _boostGauge;
    private Texture2D _engineGauge;
    private String _levelGroupLocation;

    /// <summary>
    /// Factor applied to the target before it is shown in the compose message, compared with the
    /// best record and stored; the result is truncated to int each time.
    /// </summary>
    private float mapMultiplier;
    /// <summary>
    /// Off-screen target that RenderOverlay draws into; it is disposed and recreated whenever its
    /// width differs from the background texture's width.
    /// </summary>
    private RenderTarget2D _overlayRenderTarget;
    /// <summary>
    /// Holds the render target as a texture once it has been drawn once; while null,
    /// DrawOverlayTexture draws nothing and UpdateOverlayTexture redraws on the next call.
    /// </summary>
    private Texture2D _overlayTexture;
    private float _overlayRedrawTimer;

    /// <summary>
    /// One entry per game pad: X drives the left motor and Y the right motor. Update lowers each
    /// entry by one per second and clamps it to 0..5, and the motor gets min(1, value), so 2.5
    /// gives full strength for 1.5 s and then ramps down over 1 s.
    /// </summary>
    public static Vector2[] vibrationLevels = new Vector2[] { Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero };
    #endregion

    /// <summary>
    /// Sets up the full-back-buffer camera and installs it as drawing camera 0, then resets the run
    /// through LoadLevel; the physics part of LoadLevel runs only if IsContentLoaded is already
    /// true.
    /// </summary>
    public GameplayScreen(string filePathLocation, float scoreMultiplier)
    {
        this._levelGroupLocation = filePathLocation;
        mapMultiplier = scoreMultiplier;
        SceneCamera = new FloodedRenderEngine.SceneItems.Camera();
        SceneCamera.ViewPortPosition = Point.Zero;
        SceneCamera.ViewPortSize = NetworkScoreComponent.BackBufferSize;
        SceneCamera.ZoomTarget = new Vector2(1f);
        SceneCamera.ViewPortIndex = 0;
        SceneCamera.Enabled = true;

        // Position is set to the screen centre so the first frames before CreateBounds centre on
        // the screen; CreateBounds later snaps the camera to the player.
        SceneCamera.Position = SceneCamera.ScreenCenter;
        DrawingManager.Cameras[0] = SceneCamera;

        //Initialize level.
        LoadLevel(null, new PlayerEventArgs(NetworkScoreComponent.ActivePlayerIndex));

        // The screen starts in the dim pause state with the pause texture fully transparent;
        // Update raises it and HandleInput waits for A.
        _dimScreenTimer = 0f;
        _dimScreen = true;
        TimeSpan waitTime = TimeSpan.Zero;
        // Zero transition times make the screen switch on and off without a fade of its own.
        SetTransitionOnTime(waitTime);
        SetTransitionOffTime(waitTime);
    }

    /// <summary>
    /// Content is loaded only on a worker thread, and only when the feature flag is set; the thread
    /// finishes with LoadContentCallback, which calls the base LoadContent.
    /// </summary>
    public override void LoadContent()
    {
        if (FeatureFlags.IsCreatorsClubBuild)
        {
            // The thread is started and not awaited, so this method returns before the map,
            // textures or player exist.
            new System.Threading.Thread(new ThreadStart(ThreadedLoadContent)).Start();
        }
    }

    /// <summary>
    /// Undoes ThreadedLoadContent: the same eight particle systems are unregistered, music stops,
    /// the physics world is emptied and shared and transition textures are unloaded.
    /// </summary>
    public override void UnloadContent()
    {
        FloodedRenderEngine.SceneManager.ParticleEffectManager.UnregisterParticleSystem((int)ParticleEffectNames.CarExplosion);
        FloodedRenderEngine.SceneManager.ParticleEffectManager.UnregisterParticleSystem((int)ParticleEffectNames.CarExplosion2);
        FloodedRenderEngine.SceneManager.ParticleEffectManager.UnregisterParticleSystem((int)ParticleEffectNames.ShipSmoke);
        FloodedRenderEngine.SceneManager.ParticleEffectManager.UnregisterParticleSystem((int)ParticleEffectNames.Explosion);
        FloodedRenderEngine.SceneManager.ParticleEffectManager.UnregisterParticleSystem((int)ParticleEffectNames.ExplosionSmoke);
        FloodedRenderEngine.SceneManager.ParticleEffectManager.UnregisterParticleSystem((int)ParticleEffectNames.CarDustSmoke);
        FloodedRenderEngine.SceneManager.ParticleEffectManager.UnregisterParticleSystem((int)ParticleEffectNames.CarExhaustSmoke);
        FloodedRenderEngine.SceneManager.ParticleEffectManager.UnregisterParticleSystem((int)ParticleEffectNames.CarBoost);
        MediaPlayer.Stop();
        Physics.World.Clear();
        SharedAssets.UnloadTexture();
        TransitionSprite.ClearTextures();

        // Asset fields are only dropped, not disposed; the render target is the one resource
        // disposed here, since this screen created it and not the content manager.
        _reverseEffect = null;
        _screenBackgroundTexture = null;
        _reverseEffectTex = null;
        _distortionTexture = null;
        _scorePanel = null;
        _gameResultsHUD = null;
        _pauseTex = null;
        _gaugeNeedle = null;
        _boostGauge = null;
        _engineGauge = null;
        if (_overlayRenderTarget != null) _overlayRenderTarget.Dispose();
        _overlayRenderTarget = null;
        _overlayTexture = null;

        // All four pads are stopped, including pads other than the active player's, so no motor
        // keeps running after the screen leaves.
        for (int i = 0; i < 4; i++)
        {
            // Guards the array because it is public and static and could have been replaced with
            // one of another length.
            if (vibrationLevels != null && vibrationLevels.Length == 4)
            {
                vibrationLevels[i] = Vector2.Zero;
            }
            GamePad.SetVibration((PlayerIndex)i, 0f, 0f);
        }

        base.UnloadContent();
    }

    /// <summary>
    /// Input is read in one of three modes: the start-up pause, the results menu, or normal play,
    /// where only Start is handled.
    /// </summary>
    public override void HandleInput(InputState input)
    {
        if (_dimScreen)
        {
            // A is accepted only once the pause texture has fully faded in (timer exactly 1, which
            // the Min in Update produces); clearing _dimScreen makes Update fade the timer back
            // out.
            if (_dimScreenTimer == 1f && input.IsButtonPressed(Buttons.A, NetworkScoreComponent.ActivePlayerIndex))
            {
                _dimScreen = false;
            }
        }
        else
        {
            // The results menu: X restarts the level, A leaves for the main menu with the high
            // score screen added on top, and Y is offered only after a new high score.
            if (NetworkScoreComponent.IsMenuOpen)
            {
                if (input.IsButtonPressed(Buttons.X, NetworkScoreComponent.ActivePlayerIndex))
                {
                    LoadLevel(null, new PlayerEventArgs(NetworkScoreComponent.ActivePlayerIndex));
                }
                else if (input.IsButtonPressed(Buttons.A, NetworkScoreComponent.ActivePlayerIndex))
                {
                    ExitScreen();
                    GetScreenManager().AddScreen(new MainMenuScreen());
                    GetScreenManager().AddScreen(new HighScoreScreen());
                }
                else if (_isNewHighScore && input.IsButtonPressed(Buttons.Y, NetworkScoreComponent.ActivePlayerIndex))
                {
                    // The number put in the message is the target times mapMultiplier truncated to
                    // int, the same value that is stored as the record.
                    GetScreenManager().ShowComposeMessage(NetworkScoreComponent.ActivePlayerIndex, string.Format(StringTable.Get(-1914064185), ((int)(NetworkScoreComponent.GetTarget() * mapMultiplier)).ToString()));
                }
            }
            else if (NetworkScoreComponent.IsLevelLoaded && Player.IsActive && input.IsButtonPressed(Buttons.Start, NetworkScoreComponent.ActivePlayerIndex))
            {
                var menu = new PauseMenuScreen(NetworkScoreComponent.ActivePlayerIndex);
                // The pause menu's selection event is wired to LoadLevel, so choosing it restarts
                // the run with the same reset as the results menu's X.
                menu.AddSelected(new EventHandler<PlayerEventArgs>(LoadLevel));
                GetScreenManager().AddScreen(menu);
            }
        }
        base.HandleInput(input);
    }

    /// <summary>
    /// Clears the flag that ThreadedLoadContent set at the end of loading before the base exit
    /// runs.
    /// </summary>
    public override void ExitScreen()
    {
        BackgroundScreen.IsFadingOut = false;

        base.ExitScreen();
    }

    /// <summary>
    /// Has the EventHandler&lt;PlayerEventArgs&gt; shape so it can serve as the pause menu
    /// callback; the sender and arguments are not used.
    /// </summary>
    private void LoadLevel(object sender, PlayerEventArgs e)
    {
        NetworkScoreComponent.SetTarget(0);
        NetworkScoreComponent.SetScore(0);
        NetworkScoreComponent.SetVolume(1f);
        NetworkScoreComponent.PlayTime = 0f;
        NetworkScoreComponent.IsMenuOpen = false;
        _isNewHighScore = false;

        // Once content exists, a restart rebuilds the physics world from nothing; CreateBounds
        // also replaces the player and every pool, so enemies from the last run disappear. Before
        // content is loaded, only the flag is set and ThreadedLoadContent builds the bounds later.
        if (IsContentLoaded)
        {
            NetworkScoreComponent.IsLevelLoaded = true;
            Physics.World.Clear();
            CreateBounds();
        }
        else
        {
            NetworkScoreComponent.IsLevelLoaded = true;
        }

        // With these values the first wave comes about 6 s into play: BombCooldown falls below
        // zero after 2 s, then the 4 s countdown runs, and the Go raises the score from 0 to 1.
        ScreenShakeTime = 0f;
        _waitUntilGameOver = 3f;
        _reverseTimer = 0f;
        _redFlashHold = 0f;
        _redFlash = false;
        _screenBlack = false;
        // 25 is the top of the blackness range, so the overlay shader starts at 0.
        _dimScreenBlackness = 25f;
        _birdsEye = false;
        _greyScale = false;
        // The value 4 is the sentinel that CheckWave-style tests in Update compare against with
        // ==, so it must be restored exactly.
        _enemySpawnTime = 4f;
        BombCooldown = 2f;
    }

    /// <summary>
    /// Builds one static physics body for each collision rectangle of the map, then creates the
    /// player and all effect and enemy pools.
    /// </summary>
    private void CreateBounds()
    {
        foreach (CollisionRectangleObject collisionObject in CurrentMap.CollisionRectangleObjects)
        {
            // Map pixels become physics units by dividing by 16; the body is placed at the
            // rectangle's centre, so a rectangle at (32, 64) of size 160 x 48 becomes a 10 x 3
            // body at (7, 5.5).
            Body body = BodyFactory.CreateRectangle(Physics.World, collisionObject.CollisionRectangle.Width / 16f, collisionObject.CollisionRectangle.Height / 16f, 1f);
            body.Position = new Vector2(
                collisionObject.CollisionRectangle.X / 16f + collisionObject.CollisionRectangle.Width / 16f * 0.5f,
                collisionObject.CollisionRectangle.Y / 16f + collisionObject.CollisionRectangle.Height / 16f * 0.5f);
            body.BodyType = BodyType.Static;
            // Walls use category 30, and bounce back with restitution 0.7.
            body.CollisionCategories = Category.Cat30;
            body.Restitution = 0.7f;
            // Every wall body reports its contacts to BodiesCollided, which is where impact sounds
            // come from.
            body.OnCollision += new OnCollisionEventHandler(BodiesCollided);
        }

        // Construction order matters: the spark pool is passed to the Buggy, the body spark pool
        // to the body pool and bubbles, and the burst and body pools to the seekers, so each one
        // must exist before the pool that takes it.
        _sparks = new SparkPool();
        // The player always starts at the map's first spawn position.
        Player = new Buggy(_sparks, CurrentMap.SpawnMapPositions[0].MapPosition);
        // The camera is snapped to the player and updated with zero elapsed time so the first
        // frame does not pan in from the old position.
        SceneCamera.Position = Player.GetPixelPosition();
        SceneCamera.Update(0f);
        _collisionBursts = new CollisionBurstPool();
        _bodySparks = new SparkPool2();
        _bodies = new BodyPool(_bodySparks);
        _bubbles = new BubbleCollection(_bodySparks);
        _seekers = new SeekerPool(_collisionBursts, _bodies);
    }

    /// <summary>
    /// Contact callback for walls; it plays an impact cue when either fixture belongs to the Buggy
    /// and the player moves faster than 20 mph.
    /// </summary>
    private bool BodiesCollided(Fixture a, Fixture b, Contact contact)
    {
        if (a.Body.UserData is Buggy || b.Body.UserData is Buggy)
        {
            if (Player.GetSpeedMph() > 20)
            {
                AudioManager.PlayCue(SoundCategory.SFX, StringTable.Get(-1914063202));
            }
        }

        // Returning true keeps the contact, so the wall still blocks and bounces the buggy.
        return true;
    }

    /// <summary>
    /// Nothing but the base update runs while another screen has focus or covers this one, so
    /// physics, timers and enemies stay frozen under the pause menu.
    /// </summary>
    public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        if (!otherScreenHasFocus && !coveredByOtherScreen)
        {
            // During the start-up pause the timer climbs to 1 over one second, and the early
            // return freezes everything else, physics included.
            if (_dimScreen)
            {
                _dimScreenTimer = Math.Min(1f, _dimScreenTimer + elapsedTime);
                return;
            }
            // After A is pressed the pause image fades out over up to one second, and play stays
            // frozen until the timer reaches zero.
            if (_dimScreenTimer > 0f)
            {
                _dimScreenTimer = Math.Max(0f, _dimScreenTimer - elapsedTime);
                return;
            }

            for (int i = 0; i < 4; i++)
            {
                // Each motor value loses one unit per second, so a value set to 5 drives the motor
                // at full strength for 4 s before it fades out.
                vibrationLevels[i].X = MathHelper.Clamp(vibrationLevels[i].X - elapsedTime, 0f, 5f);
                vibrationLevels[i].Y = MathHelper.Clamp(vibrationLevels[i].Y - elapsedTime, 0f, 5f);
                GamePad.SetVibration((PlayerIndex)i, Math.Min(1f, vibrationLevels[i].X), Math.Min(1f, vibrationLevels[i].Y));
            }
            // Update physics:
            if (Physics.World != null)
            {
                // A long frame is capped at 0.033 s of simulation, so a 0.1 s frame advances the
                // world by only 0.033 s instead of taking one large, unstable step.
                const float MAX_PHYSICS_TIMESTEP = .033f;
                Physics.World.Step(Math.Min(elapsedTime, MAX_PHYSICS_TIMESTEP));
            }

            if (NetworkScoreComponent.IsLevelLoaded)
            {
                if (!NetworkScoreComponent.IsMenuOpen && Player.IsActive)
                {
                    // PlayTime counts time played in the run. It is saved with the record and also
                    // drives the boost gauge flashing.
                    NetworkScoreComponent.PlayTime += elapsedTime;
                }
                // The shake offset is added to the player position rather than to the previous
                // camera position, so the shake never drifts the camera.
                if (ScreenShakeTime > 0f)
                {
                    Vector2 amountShake = new Vector2(RandomHelper.RandomRange(-2f, 2f) * ScreenShakeTime, RandomHelper.RandomRange(-2f, 2f) * ScreenShakeTime);
                    ScreenShakeTime -= elapsedTime;
                    SceneCamera.Position = Player.GetPixelPosition() + amountShake;
                }
                else
                {
                    SceneCamera.Position = Player.GetPixelPosition();
                }

                // Wave and game-over logic pauses while the results menu is open; this also keeps
                // the game-over branch from running twice after the menu opens.
                if (!NetworkScoreComponent.IsMenuOpen)
                {
                    // Game-over path: the red flash starts once, and after _waitUntilGameOver runs
                    // out the black fade begins.
                    if (!Player.IsActive)
                    {
                        // A hold of exactly 0 means the flash has not run yet in this run; after a
                        // flash the hold has been counted below zero, so the flash is not
                        // repeated.
                        if (!_redFlash && _redFlashHold == 0f)
                        {
                            _redFlash = true;
                            _redFlashAlpha = 0f;
                        }
                        _waitUntilGameOver -= elapsedTime;
                        if (_waitUntilGameOver < 0f && !_screenBlack)
                        {
                            _screenBlack = true;
                            _blackScreen = 0f;
                            _reverseTimer = 0f;
                            // Only the first record page is fetched; an empty page, or a top score
                            // below the scaled target, counts as a new high score.
                            ScoreGroup highScores = NetworkScoreComponent.Instance.GetRecordPage(true, 1);
                            if (highScores.Count == 0 || (highScores.Count > 0 && highScores[0].Score < (int)(NetworkScoreComponent.GetTarget() * mapMultiplier)))
                            {
                                _isNewHighScore = true;
                            }
                        }
                    }
                    else
                    {
                        // Normal play: the wave timer counts down, and a wave is also started
                        // early when every bubble is gone after the first wave.
                        BombCooldown -= elapsedTime;
                        if (BombCooldown < 0f || (_bubbles.ActiveCount == 0 && NetworkScoreComponent.GetScore() > 0))
                        {
                            // Plain seekers arrive on waves whose score is a multiple of 5 from 5
                            // on (5, 10, 15 …). The sentinel check restricts this to the first
                            // frame of the countdown.
                            if (_enemySpawnTime == 4f && (NetworkScoreComponent.GetScore() % 5 == 0 && NetworkScoreComponent.GetScore() > 4))
                            {
                                float x = 0f;
                                float y = 0f;

                                var found = true;
                                while (found)
                                {
                                    // Candidate end points keep 700 px from the left and right map
                                    // edges and 400 px from the top and bottom, so the map must be
                                    // at least 1400 px wide and 800 px tall for these Random.Next
                                    // ranges to be valid.
                                    x = RandomHelper.GetRandom().Next(700, CurrentMap.MapDimensions.X * CurrentMap.TileSize.X - 700);
                                    y = RandomHelper.GetRandom().Next(400, CurrentMap.MapDimensions.Y * CurrentMap.TileSize.Y - 400);
                                    // The candidate is converted to physics units and retried
                                    // until no fixture lies under it, so the seeker's target is
                                    // never inside a wall.
                                    Fixture testpoint = Physics.World.TestPoint(new Vector2(x, y) / 16f);
                                    if (testpoint == null)
                                    {
                                        found = false;
                                    }
                                }
                                Vector2 endPoint = new Vector2(x, y);

                                // The seeker starts off the left edge, up to 1000 px out, at any
                                // height within a band 1000 px beyond the top and bottom.
                                x = RandomHelper.GetRandom().Next(-1000, 0);
                                y = RandomHelper.GetRandom().Next(-1000, CurrentMap.MapDimensions.Y * CurrentMap.TileSize.Y + 1000);

                                _seekers.Spawn(new Vector2(x, y), endPoint);
                            }

                            // On the first frame of each wave after the first, the Ready banner
                            // shows and the target grows by the number of bubbles still active;
                            // with 3 bubbles alive, the target rises by 3.
                            if (_enemySpawnTime == 4f && NetworkScoreComponent.Score > 0)
                            {
                                NetworkScoreComponent.SetTarget(NetworkScoreComponent.GetTarget() + _bubbles.ActiveCount);
                                Banners.Emit(ParticleEmitterPool.EmitterSettings.Ready);
                            }

                            _enemySpawnTime -= elapsedTime;

                            // The Go moment: the greyscale drain starts (not on the first wave),
                            // the timers reset, the score rises by one and a new bubble is added.
                            if (_enemySpawnTime < 0f)
                            {
                                if (NetworkScoreComponent.Score > 0)
                                {
                                    _greyScale = true;
                                }

                                Banners.Emit(ParticleEmitterPool.EmitterSettings.Go);

                                BombCooldown = 25f;
                                _enemySpawnTime = 4f;
                                // The score counts waves; the first Go takes it from 0 to 1 and
                                // the second from 1 to 2.
                                NetworkScoreComponent.SetScore(NetworkScoreComponent.GetScore() + 1);

                                _bubbles.Spawn(Vector2.Zero);

                                // A homing seeker joins on every even score, so on waves 2, 4 and
                                // 6, using the same search for a free end point as above.
                                if (NetworkScoreComponent.GetScore() > 0 && NetworkScoreComponent.GetScore() % 2 == 0)
                                {
                                    float x = 0f;
                                    float y = 0f;

                                    var found = true;
                                    while (found)
                                    {
                                        x = RandomHelper.GetRandom().Next(700, CurrentMap.MapDimensions.X * CurrentMap.TileSize.X - 700);
                                        y = RandomHelper.GetRandom().Next(400, CurrentMap.MapDimensions.Y * CurrentMap.TileSize.Y - 400);
                                        Fixture testpoint = Physics.World.TestPoint(new Vector2(x, y) / 16f);
                                        if (testpoint == null)
                                        {
                                            found = false;
                                        }
                                    }
                                    Vector2 endPoint = new Vector2(x, y);

                                    x = RandomHelper.GetRandom().Next(-1000, 0);
                                    y = RandomHelper.GetRandom().Next(-1000, CurrentMap.MapDimensions.Y * CurrentMap.TileSize.Y + 1000);

                                    _seekers.SpawnHoming(new Vector2(x, y), endPoint);
                                }

                                // Every bubble in the collection, not only the active ones, is
                                // moved to a random band up to 1000 px beyond one map edge; a roll
                                // of 1 gives left, 2 bottom, 3 top, and 0 falls to the default
                                // right side.
                                for (int i = 0; i < _bubbles.Count; i++)
                                {
                                    var randomEnd = RandomHelper.GetRandom().Next(0, 4);
                                    float x = 0f;
                                    float y = 0f;

                                    switch (randomEnd)
                                    {
                                        case 1:
                                            x = RandomHelper.GetRandom().Next(-1000, 0);
                                            y = RandomHelper.GetRandom().Next(-1000, CurrentMap.MapDimensions.Y * CurrentMap.TileSize.Y + 1000);
                                            break;
                                        case 2:
                                            x = RandomHelper.GetRandom().Next(-1000, CurrentMap.MapDimensions.X * CurrentMap.TileSize.X + 1000);
                                            y = RandomHelper.GetRandom().Next(CurrentMap.MapDimensions.Y * CurrentMap.TileSize.Y, CurrentMap.MapDimensions.Y * CurrentMap.TileSize.Y + 1000);
                                            break;
                                        case 3:
                                            x = RandomHelper.GetRandom().Next(-1000, CurrentMap.MapDimensions.X * CurrentMap.TileSize.X + 1000);
                                            y = RandomHelper.GetRandom().Next(-1000, 0);
                                            break;
                                        default:
                                            x = RandomHelper.GetRandom().Next(CurrentMap.MapDimensions.X * CurrentMap.TileSize.X, CurrentMap.MapDimensions.X * CurrentMap.TileSize.X + 1000);
                                            y = RandomHelper.GetRandom().Next(-1000, CurrentMap.MapDimensions.Y * CurrentMap.TileSize.Y + 1000);
                                            break;
                                    }

                                    _bubbles[i].Respawn(new Vector2(x, y));
                                }
                            }
                        }
                    }
                }
            }

            // Body sparks freeze while the results menu is open; every other pool and the player
            // keep updating behind it.
            if (!NetworkScoreComponent.IsMenuOpen)
            {
                _bodySparks.Update(elapsedTime);
            }
            _collisionBursts.Update(elapsedTime);
            _bodies.Update(elapsedTime);
            _bubbles.Update(elapsedTime);
            _seekers.Update(elapsedTime);
            Player.Step(elapsedTime);
            _sparks.Update(elapsedTime);

            // Once the first wave has started, the blackness moves at 10 units per second. During
            // greyscale it drains to 0 (25 takes 2.5 s), then flips the view shift and jumps back
            // to 25. Otherwise it eases toward BombCooldown, which starts at 25 after each Go and
            // counts down.
            if (NetworkScoreComponent.Score > 0)
            {
                if (_greyScale)
                {
                    _dimScreenBlackness = Math.Max(0f, _dimScreenBlackness - elapsedTime * 10f);
                    if (_dimScreenBlackness == 0f)
                    {
                        _greyScale = false;
                        _birdsEye = !_birdsEye;
                        _dimScreenBlackness = 25f;
                    }
                }
                else if (_dimScreenBlackness < BombCooldown)
                {
                    _dimScreenBlackness = Math.Min(BombCooldown, _dimScreenBlackness + elapsedTime * 10f);
                }
                else if (_dimScreenBlackness > BombCooldown)
                {
                    _dimScreenBlackness = Math.Max(BombCooldown, _dimScreenBlackness - elapsedTime * 10f);
                }
            }
            // Outside the black fade the panel overlay decays at one unit per second, but not
            // while the menu is open.
            if (_reverseTimer > 0f && !NetworkScoreComponent.IsMenuOpen)
            {
                _reverseTimer = Math.Max(0f, _reverseTimer - elapsedTime);
            }
            // Red flash timeline: the alpha rises to 1 over one second, holds for 0.5 s, then
            // falls at one unit per second.
            if (_redFlash)
            {
                _redFlashAlpha = Math.Min(1f, _redFlashAlpha + elapsedTime);
                if (_redFlashAlpha == 1f)
                {
                    _redFlash = false;
                    _redFlashHold = 0.5f;
                }
            }
            else if (_redFlashAlpha > 0f)
            {
                _redFlashHold -= elapsedTime;
                if (_redFlashHold < 0f)
                {
                    _redFlashAlpha = Math.Max(0f, _redFlashAlpha - elapsedTime);
                }
            }
            // The black fade rises over one second, with the panel overlay copying it. At full
            // black the record is written once, enemies are cleared and the results menu opens.
            if (_screenBlack)
            {
                _blackScreen = Math.Min(1f, _blackScreen + elapsedTime);
                _reverseTimer = _blackScreen;
                if (_blackScreen == 1f)
                {
                    // The stored record uses the scaled target and the part of the level path
                    // after the last separator returned by the string table; if the separator is
                    // absent, LastIndexOf gives -1 and the whole path is used. The score and play
                    // time are stored alongside.
                    NetworkScoreComponent.Instance.AddRecord(NetworkScoreComponent.ActivePlayerIndex, (int)(NetworkScoreComponent.GetTarget() * mapMultiplier), _levelGroupLocation.Substring(_levelGroupLocation.LastIndexOf(StringTable.Get(-1914063224)) + 1, _levelGroupLocation.Length - (_levelGroupLocation.LastIndexOf(StringTable.Get(-1914063224)) + 1)), 1, NetworkScoreComponent.GetScore(), NetworkScoreComponent.PlayTime);
                    _seekers.Clear();
                    _bubbles.Clear();
                    _screenBlack = false;
                    // Full black is held for half a second before _blackScreen falls, which
                    // reveals the results menu drawn beneath it in Draw.
                    _blackScreenStill = 0.5f;
                    NetworkScoreComponent.IsMenuOpen = true;
                }
            }
            else if (_blackScreen > 0f)
            {
                _blackScreenStill -= elapsedTime;
                if (_blackScreenStill < 0f)
                {
                    _blackScreen = Math.Max(0f, _blackScreen - elapsedTime);
                }
            }
            SceneCamera.Update(elapsedTime);
            Banners.Update(elapsedTime);

            // Music is checked every three seconds, and never while input is locked; any exception
            // from the check is swallowed and the timer is reset either way.
            _checkMusicTimer -= elapsedTime;
            if (_checkMusicTimer < 0f && !NetworkScoreComponent.IsInputLocked)
            {
                try
                {
                    CheckMusic();
                }
                catch
                {
                    //Just swallow exception
                }
                _checkMusicTimer = _checkMusicCooldown;
            }
        }

        base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    /// <summary>
    /// Starts a song on a worker thread when the media player is idle and no loader thread is
    /// marked as running; a song that is playing or paused is left as it is.
    /// </summary>
    private void CheckMusic()
    {
        if (MediaPlayer.State != MediaState.Playing && !isPlayingSong)
        {
            new Thread(new ThreadStart(PlaySong)).Start();
        }
    }

    /// <summary>
    /// Picks one of four songs with equal odds, loads it through the screen manager's content
    /// manager and plays it at the stored music volume.
    /// </summary>
    private void PlaySong()
    {
        isPlayingSong = true;
        // Any failure to load or play is swallowed, as in Update: on this worker thread it would
        // end the game, and the flag is cleared so a later check tries again.
        try
        {
            // Next(0, 4) returns 0 to 3, so the default case is the fourth song, chosen on a roll
            // of 3.
            var randomNumber = RandomHelper.GetRandom().Next(0, 4);
            switch (randomNumber)
            {
                case 0:
                    _songToPlay = GetScreenManager().GetContent().Load<Song>(StringTable.Get(-1914063717));
                    break;
                case 1:
                    _songToPlay = GetScreenManager().GetContent().Load<Song>(StringTable.Get(-1914063743));
                    break;
                case 2:
                    _songToPlay = GetScreenManager().GetContent().Load<Song>(StringTable.Get(-1914063697));
                    break;
                default:
                    _songToPlay = GetScreenManager().GetContent().Load<Song>(StringTable.Get(-1914063660));
                    break;
            }

            MediaPlayer.Volume = NetworkScoreComponent.MusicVolume;
            MediaPlayer.Play(_songToPlay);
        }
        catch
        {
        }
        isPlayingSong = false;
    }

    /// <summary>
    /// Redraws the side overlay into its own render target when the timer allows, then restores the
    /// primary target and the caller's viewport.
    /// </summary>
    private void UpdateOverlayTexture(float elapsedTime, Viewport screenViewport)
    {
        _overlayRedrawTimer -= elapsedTime;
        // The overlay texture is redrawn every 0.05 s, or every 0.07 s while the game runs slowly.
        // It is also redrawn when nothing has been drawn yet, or when the device has lost the
        // render target's contents.
        if (_overlayRedrawTimer < 0f || _overlayTexture == null || _overlayRenderTarget.IsContentLost)
        {
            // The target follows the background texture's size; only the width is compared, so the
            // target is recreated whenever the width changes.
            if (_overlayRenderTarget == null || _overlayRenderTarget.Width != _screenBackgroundTexture.Width)
            {
                if (_overlayRenderTarget != null) _overlayRenderTarget.Dispose();
                _overlayRenderTarget = new RenderTarget2D(
                    GetScreenManager().GetGraphicsDevice(),
                    _screenBackgroundTexture.Width, _screenBackgroundTexture.Height,
                    false, SurfaceFormat.Color, DepthFormat.None);
            }
            DrawingManager.RenderTargetManager.SwitchTo(_overlayRenderTarget);

            // Clearing to transparent lets the areas of the target that are not drawn on show the
            // game through it when the texture is drawn.
            GetScreenManager().GetGraphicsDevice().Clear(Color.Transparent);
            RenderOverlay(elapsedTime);

            DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.Primary);
            // A RenderTarget2D is a Texture2D, so the target itself is kept as the texture that
            // DrawOverlayTexture draws.
            _overlayTexture = _overlayRenderTarget;

            // Switching render targets can change the viewport, so the screen viewport that
            // PreRender captured is put back for the rest of the frame's drawing.
            GetScreenManager().GetGraphicsDevice().Viewport = screenViewport;

            if (NetworkScoreComponent.IsRunningSlowly)
            {
                _overlayRedrawTimer = 0.07f;
                return;
            }
            _overlayRedrawTimer = 0.05f;
        }
    }

    /// <summary>
    /// Draws the last rendered overlay at (100, 480) on layer 1; its alpha falls as the start-up
    /// pause image fades in.
    /// </summary>
    private void DrawOverlayTexture(float elapsedTime)
    {
        if (_overlayTexture == null)
        {
            return;
        }
        FloodedRenderEngine.Drawing.DrawingManager.DrawOnLayer(
            new FloodedRenderEngine.Drawing.DrawRequest(
            _overlayTexture,
            new Vector2(100, 480),
            true,
            0,
            Vector2.One,
            Color.White * (1f - _dimScreenTimer)), 1, DrawingBlendingType.AlphaNonPremultiplied);
    }

    /// <summary>
    /// Builds the overlay in three immediate-mode batches: the background, then the distortion
    /// texture through the effect, then the score panel and its two texts.
    /// </summary>
    private void RenderOverlay(float elapsedTime)
    {
        var spriteBatch = GetScreenManager().GetSpriteBatch();
        var font = GetScreenManager().GetPrimaryFont();

        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

        spriteBatch.Draw(_screenBackgroundTexture, Vector2.Zero,
            new Rectangle(0, 0, _screenBackgroundTexture.Width, _screenBackgroundTexture.Height), Color.White, 0f, Vector2.Zero,
            1f, SpriteEffects.None, 0f);

        // A blackness of 25 gives 0, 12.5 gives 0.5 and 0 gives 1.
        var s = 1f - (_dimScreenBlackness / 25f);

        float screenShift = 40f;
        if (_birdsEye)
        {
            screenShift = -40f;
        }

        // The shift sent to the effect is +40 or -40 depending on _birdsEye, so each greyscale
        // drain mirrors the shift.
        _reverseEffect.Parameters[StringTable.Get(-1914063232)].SetValue(screenShift);

        // Texture slot 1 is set for the effect's second sampler; slot 0 gets whatever texture each
        // Draw call passes.
        spriteBatch.GraphicsDevice.Textures[1] = _reverseEffectTex;
        spriteBatch.End();

        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

        _reverseEffect.Parameters[StringTable.Get(-1914063184)].SetValue(s);
        // With immediate sort mode the applied pass is still active when the distortion texture is
        // drawn, so the parameters set just above apply to it.
        _reverseEffect.CurrentTechnique.Passes[0].Apply();
        spriteBatch.Draw(_distortionTexture, Vector2.Zero, new Rectangle(0, 0, _distortionTexture.Width, _distortionTexture.Height), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
        spriteBatch.End();

        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

        spriteBatch.Draw(_scorePanel, Vector2.Zero, new Rectangle(0, 0, _scorePanel.Width, _scorePanel.Height), Color.White, 0f, Vector2.Zero,
            1f, SpriteEffects.None, 0f);

        // Both texts are centred on their points through an origin of half their measured size, at
        // scales 0.7 and 0.63.
        spriteBatch.DrawString(font, NetworkScoreComponent.ScoreText, new Vector2(154, 94),
            Color.White, 0f, font.MeasureString(NetworkScoreComponent.ScoreText) * 0.5f, 0.7f, SpriteEffects.None, 0f);

        spriteBatch.DrawString(font, NetworkScoreComponent.AnimateDisplayText(), new Vector2(90, 94),
            Color.White, 0f, font.MeasureString(NetworkScoreComponent.AnimateDisplayText()) * 0.5f, 0.63f, SpriteEffects.None, 0f);

        spriteBatch.End();
    }

    /// <summary>
    /// The overlay is rendered here, before Draw, because it switches render targets, which must
    /// not happen while the frame's scene is being drawn.
    /// </summary>
    public override void PreRender(float elapsedTime)
    {
        UpdateOverlayTexture(elapsedTime, GetScreenManager().GetGraphicsDevice().Viewport);
        base.PreRender(elapsedTime);
    }

    /// <summary>
    /// Draws the tile layers, pools and player through camera 0, then either the results menu or
    /// the gauges, followed by the full-screen fades, the start-up pause image and the banners.
    /// </summary>
    public override void Draw(float elapsedTime)
    {
        var screenManager = GetScreenManager();
        Point screenSize = NetworkScoreComponent.BackBufferSize;
        Color buttonTextColor = new Color(150, 189, 39);

        DrawingManager.ActiveDrawingCamera = 0;

        DrawingManager.DrawGPUParticles(5);

        // Tile grids are updated inside Draw, so their animation keeps advancing while Update
        // returns early during the start-up pause.
        foreach (var terrainTileGrid in _terrainTileGrids)
        {
            terrainTileGrid.Update(elapsedTime);
            terrainTileGrid.Draw(elapsedTime);
        }

        // Drawing order sets the overlap: body sparks first, then bursts, bodies, player, sparks,
        // bubbles and seekers on top.
        _bodySparks.Draw(elapsedTime);
        _collisionBursts.Draw(elapsedTime);
        _bodies.Draw(elapsedTime);
        Player.Draw(elapsedTime);
        _sparks.Draw(elapsedTime);
        _bubbles.Draw(elapsedTime);
        _seekers.Draw(elapsedTime);

        if (!NetworkScoreComponent.IsMenuOpen && !_dimScreen)
        {
            DrawOverlayTexture(elapsedTime);
        }

        // Every menu element is multiplied by (1 - _blackScreen), so the menu stays hidden until
        // the black hold ends and then appears as the black fades.
        if (NetworkScoreComponent.IsMenuOpen)
        {
            Vector2 position = new Vector2(screenSize.X * 0.5f, 200f);
            DrawingManager.DrawOnHudLayer(_gameResultsHUD, position, null, Color.White * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                new Vector2(_gameResultsHUD.Width * 0.5f, _gameResultsHUD.Height * 0.5f), 1f, SpriteEffects.None, 0f, 1);

            position = new Vector2(screenSize.X * 0.35f, 330f);
            string text = StringTable.Get(-1914063188);
            DrawingManager.DrawOnHudLayer(screenManager.GetPrimaryFont(), text, position, Color.White * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                screenManager.GetPrimaryFont().MeasureString(text) * 0.5f, 0.8f, SpriteEffects.None, 0f, 1);

            position = new Vector2(screenSize.X * 0.35f, 380f);
            text = NetworkScoreComponent.ScoreText;
            DrawingManager.DrawOnHudLayer(screenManager.GetSecondaryFont(), text, position, Color.White * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                screenManager.GetSecondaryFont().MeasureString(text) * 0.5f, 1f, SpriteEffects.None, 0f, 1);

            position = new Vector2(screenSize.X * 0.58f, 330f);
            text = StringTable.Get(-1914063144);
            DrawingManager.DrawOnHudLayer(screenManager.GetPrimaryFont(), text, position, Color.White * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                screenManager.GetPrimaryFont().MeasureString(text) * 0.5f, 0.8f, SpriteEffects.None, 0f, 1);

            position = new Vector2(screenSize.X * 0.58f, 380f);
            text = NetworkScoreComponent.AnimateDisplayText();
            DrawingManager.DrawOnHudLayer(screenManager.GetSecondaryFont(), text, position, Color.White * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                screenManager.GetSecondaryFont().MeasureString(text) * 0.5f, 1f, SpriteEffects.None, 0f, 1);

            position = new Vector2(screenSize.X * 0.58f, 380f);
            position.X += screenManager.GetSecondaryFont().MeasureString(text).X * 0.5f;
            // The multiplier label is drawn at the right of the target text: the position moves by
            // half the target's width and then half the label's width, and since the label is
            // centred on its origin, its left edge lands on the target text's right edge.
            text = StringTable.Get(-1914063166) + mapMultiplier;
            position.X += screenManager.GetSecondaryFont().MeasureString(text).X * 0.5f;
            DrawingManager.DrawOnHudLayer(screenManager.GetSecondaryFont(), text, position, Color.Gray * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                screenManager.GetSecondaryFont().MeasureString(text) * 0.5f, 0.7f, SpriteEffects.None, 0f, 1);

            if (_isNewHighScore)
            {
                position = new Vector2(screenSize.X * 0.5f, screenSize.Y - 200);
                text = StringTable.Get(-1914063110);
                DrawingManager.DrawOnHudLayer(screenManager.GetPrimaryFont(), text, position, Color.Yellow * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                    screenManager.GetPrimaryFont().MeasureString(text) * 0.5f, 1f, SpriteEffects.None, 0f, 1);
            }

            // The Y prompt for sending the score needs both a new high score and a player who is
            // allowed to communicate.
            if (_isNewHighScore && screenManager.CanCommunicate(NetworkScoreComponent.ActivePlayerIndex))
            {
                position = new Vector2(490f, screenSize.Y - 160);
                DrawingManager.DrawOnHudLayer(screenManager.CursorTexture, position, null, Color.White * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                    Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);
                text = StringTable.Get(-1914064289);
                position.X += screenManager.CursorTexture.Width * 0.5f + 10f;
                DrawingManager.DrawOnHudLayer(screenManager.GetPrimaryFont(), text, position, buttonTextColor * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                    Vector2.Zero, 0.7f, SpriteEffects.None, 0f, 1);
            }

            position = new Vector2(150f, screenSize.Y - 160);
            DrawingManager.DrawOnHudLayer(screenManager.ButtonXTexture, position, null, Color.White * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);
            text = StringTable.Get(-1914063123);
            position.X += screenManager.ButtonXTexture.Width * 0.5f + 10f;
            DrawingManager.DrawOnHudLayer(screenManager.GetPrimaryFont(), text, position, buttonTextColor * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                Vector2.Zero, 0.7f, SpriteEffects.None, 0f, 1);

            position = new Vector2(900f, screenSize.Y - 160);
            DrawingManager.DrawOnHudLayer(screenManager.ButtonTexture, position, null, Color.White * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);
            text = StringTable.Get(-1914063331);
            position.X += screenManager.ButtonTexture.Width * 0.5f + 10f;
            DrawingManager.DrawOnHudLayer(screenManager.GetPrimaryFont(), text, position, buttonTextColor * GetTransitionAlpha() * (1f - _blackScreen), 0f,
                Vector2.Zero, 0.7f, SpriteEffects.None, 0f, 1);
        }
        else
        {
            // Gauges of the running game; each needle turns from -3π/4 by value times π, so 0
            // points at -135 degrees, 0.5 at +45 degrees from that start (straight up minus 45)
            // and 1 at +45 degrees, a half-turn sweep.
            Vector2 gaugePosition = new Vector2(1115f, 580f);
            DrawingManager.DrawOnLayer(new DrawRequest(_boostGauge, gaugePosition, new Vector2(130f, 130f), false, true, 0f,
                new Vector2(0.7f), Color.White * (1f - _dimScreenTimer) * 0.6f), 1, DrawingBlendingType.AlphaNonPremultiplied);
            DrawingManager.DrawOnLayer(new DrawRequest(_gaugeNeedle, gaugePosition, new Vector2(_gaugeNeedle.Width * 0.5f, 98f), false, true,
                -2.3561945f + Player.boostCharge * MathHelper.Pi,
                new Vector2(0.7f), Color.Black * (1f - _dimScreenTimer) * 0.6f), 1, DrawingBlendingType.AlphaNonPremultiplied);

            float boostFlash = 0f;
            // Only a full boost charge makes the X icon pulse: brightness follows sin(PlayTime /
            // 0.2), a period of about 1.26 s, and the negative half of the wave clamps to black.
            if (Player.boostCharge == 1f)
            {
                boostFlash = 1f * (float)Math.Sin(NetworkScoreComponent.PlayTime / 0.2f);
            }
            Color boostColor = new Color(boostFlash, boostFlash, boostFlash);
            DrawingManager.DrawOnLayer(new DrawRequest(screenManager.ButtonXTexture, gaugePosition, new Vector2(0.5f), true, true, 0f,
                new Vector2(0.3f), boostColor * (1f - _dimScreenTimer)), 1, DrawingBlendingType.AlphaNonPremultiplied);

            gaugePosition = new Vector2(980f, 600f);
            DrawingManager.DrawOnLayer(new DrawRequest(_engineGauge, gaugePosition, new Vector2(130f, 130f), false, true, 0f,
                new Vector2(0.5f), Color.White * (1f - _dimScreenTimer) * 0.6f), 1, DrawingBlendingType.AlphaNonPremultiplied);
            DrawingManager.DrawOnLayer(new DrawRequest(_gaugeNeedle, gaugePosition, new Vector2(_gaugeNeedle.Width * 0.5f, 98f), false, true,
                -2.3561945f + Player.engineLoad * MathHelper.Pi,
                new Vector2(0.5f), Color.Black * (1f - _dimScreenTimer) * 0.6f), 1, DrawingBlendingType.AlphaNonPremultiplied);

            gaugePosition = new Vector2(962f, 560f);
            DrawingManager.DrawOnLayer(new DrawRequest(screenManager.GetSecondaryFont(), Player.GetSpeedText(), gaugePosition, true, 0f,
                new Vector2(0.6f), Color.Red * GetTransitionAlpha() * (1f - _dimScreenTimer)), 2, DrawingBlendingType.AlphaNonPremultiplied);
        }

        // Full-screen panel fade driven by _reverseTimer, which copies the black fade at the end
        // of a run.
        if (_reverseTimer > 0f)
        {
            DrawingManager.DrawOnLayer(new DrawRequest(screenManager.PanelTexture, Vector2.Zero, true, 0f, Vector2.One,
                Color.White * _reverseTimer * GetTransitionAlpha()), 1, DrawingBlendingType.AlphaNonPremultiplied);
        }

        // During the black fade the results HUD is drawn with the fade itself as alpha, so it
        // shows even while the menu text is still hidden.
        if (_blackScreen > 0f)
        {
            Vector2 hudPosition = new Vector2(screenSize.X * 0.5f, 200f);
            DrawingManager.DrawOnHudLayer(_gameResultsHUD, hudPosition, null, Color.White * _blackScreen, 0f,
                new Vector2(_gameResultsHUD.Width * 0.5f, _gameResultsHUD.Height * 0.5f), 1f, SpriteEffects.None, 0f, 1);
        }

        // The red flash is an additive dark-red rectangle over the whole screen.
        if (_redFlashAlpha > 0f)
        {
            DrawingManager.DrawFilledRectangle(1, Vector2.Zero, new Vector2(screenSize.X, screenSize.Y), Color.DarkRed * _redFlashAlpha, true, DrawingBlendingType.Additive);
        }

        // Start-up pause overlay: the pause image is centred on the screen and the A prompt sits
        // near the bottom right, both faded by the pause timer.
        if (_dimScreenTimer > 0f)
        {
            DrawingManager.DrawOnHudLayer(_pauseTex, SceneCamera.ScreenCenter, null, Color.White * _dimScreenTimer, 0f,
                new Vector2((int)(_pauseTex.Width * 0.5f), (int)(_pauseTex.Height * 0.5f)), 1f, SpriteEffects.None, 0f, 1);

            Vector2 position = new Vector2(1000f, screenSize.Y - 100);
            DrawingManager.DrawOnHudLayer(screenManager.ButtonTexture, position, null, Color.White * _dimScreenTimer, 0f,
                Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);
            string text = StringTable.Get(-1914063331);
            position.X += screenManager.ButtonTexture.Width * 0.5f + 10f;
            DrawingManager.DrawOnHudLayer(screenManager.GetPrimaryFont(), text, position, buttonTextColor * _dimScreenTimer, 0f,
                Vector2.Zero, 0.8f, SpriteEffects.None, 0f, 1);
        }

        // Banners are drawn after every overlay, so Ready and Go stay visible over the fades.
        Banners.Draw(elapsedTime);
        DrawingManager.ActiveDrawingCamera = 4;

        // BackgroundScreen.IsFadingOut is set true when loading ends and false in ExitScreen; when
        // it is false, a centred text is drawn through camera 0, and otherwise camera 4 stays
        // active.
        if (!BackgroundScreen.IsFadingOut)
        {
            DrawingManager.ActiveDrawingCamera = 0;
            string pauseText = StringTable.Get(-1914064225);
            DrawingManager.DrawOnHudLayer(
            screenManager.GetPrimaryFont(), pauseText,
            new Vector2(screenSize.X * 0.5f, screenSize.Y * 0.5f),
            Color.White * GetTransitionAlpha(), 0f, screenManager.GetPrimaryFont().MeasureString(pauseText) * 0.5f, 0.6f, SpriteEffects.None, 0f, 1);
        }

        base.Draw(elapsedTime);
    }

    /// <summary>
    /// Lets the worker thread call the base LoadContent, which a lambda on the thread could not
    /// reach through base directly.
    /// </summary>
    private void LoadContentCallback()
    {
        base.LoadContent();
    }

    /// <summary>
    /// Runs on the worker thread started by LoadContent. It registers the particle systems, loads
    /// the map, builds its materials and tile layers, loads the screen's textures, builds the
    /// physics bounds and finally calls the base LoadContent.
    /// </summary>
    private void ThreadedLoadContent()
    {
        if (!FloodedRenderEngine.SceneManager.ActiveScene.Materials.Contains(NetworkScoreComponent.DefaultMaterial))
        {
            FloodedRenderEngine.SceneManager.ActiveScene.Materials.Add(NetworkScoreComponent.DefaultMaterial);
        }

        // These eight registrations are matched one for one by the unregistrations in
        // UnloadContent.
        FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)ParticleEffectNames.CarExplosion, ParticleEffectNames.CarExplosion.ToString());
        FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)ParticleEffectNames.CarExplosion2, ParticleEffectNames.CarExplosion2.ToString());
        FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)ParticleEffectNames.ShipSmoke, ParticleEffectNames.ShipSmoke.ToString());
        FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)ParticleEffectNames.Explosion, ParticleEffectNames.Explosion.ToString());
        FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)ParticleEffectNames.ExplosionSmoke, ParticleEffectNames.ExplosionSmoke.ToString());
        FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)ParticleEffectNames.CarDustSmoke, ParticleEffectNames.CarDustSmoke.ToString());
        FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)ParticleEffectNames.CarExhaustSmoke, ParticleEffectNames.CarExhaustSmoke.ToString());
        FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)ParticleEffectNames.CarBoost, ParticleEffectNames.CarBoost.ToString());

        var content = GetScreenManager().GetContent();

        // The map path is a string-table prefix followed by the level group location given to the
        // constructor; the loaded map is cloned and cast to Map.
        CurrentMap = content.Load<Map>(StringTable.Get(-1914063346) + _levelGroupLocation).Clone() as Map;

        // The scene's materials and animated tiles are emptied before the map's own materials are
        // added, so materials from an earlier map are not kept.
        FloodedRenderEngine.SceneManager.ActiveScene.Materials.Clear();
        FloodedRenderEngine.SceneManager.ActiveScene.AnimatedTiles.Clear();
        foreach (var materialInfo in CurrentMap.Materials)
        {
            var mat = new FloodedRenderEngine.Material();

            // Each material's texture and tile set definition come from the same folder, joined
            // with Path.Combine.
            mat.Texture = content.Load<Texture2D>(Path.Combine(StringTable.Get(-1914063302), materialInfo.TextureFileName));

            var ts = content.Load<TileSet>(Path.Combine(StringTable.Get(-1914063302), materialInfo.MaterialDefinitionFilename));
            mat.Name = ts.MaterialName;

            for (int i = 0; i < ts.Tiles.Count; i++)
            {
                var tileSet = new MaterialTile() { AnimationProperties = ts.Tiles[i].AnimationProperties, TileName = ts.Tiles[i].TileName };
                // Each tile gets its source rectangle in the material texture and its position i
                // in the tile set, which is the index that the layer data refers to.
                tileSet.Initialize(mat, new Rectangle(ts.Tiles[i].X, ts.Tiles[i].Y, ts.Tiles[i].W, ts.Tiles[i].H), i);
                // Animated tiles are also listed in the scene so they can be advanced apart from
                // the materials.
                if (tileSet.IsAnimated)
                {
                    FloodedRenderEngine.SceneManager.ActiveScene.AnimatedTiles.Add(tileSet);
                }
                mat.Tiles.Add(tileSet);
            }
            FloodedRenderEngine.SceneManager.ActiveScene.Materials.Add(mat);
        }

        _terrainTileGrids = new List<TileGrid>();
        foreach (var layerInfo in CurrentMap.Layers)
        {
            // Layers find their material by name, so every layer's material name must match a
            // material name from the tile sets loaded above.
            var mat = FloodedRenderEngine.SceneManager.ActiveScene.GetMaterial(layerInfo.MaterialName);

            var layer = new TileGrid();

            layer.Name = layerInfo.LayerName;
            layer.Material = mat;
            layer.Position = layerInfo.Displacement;
            layer.Layer = (int)layerInfo.Zindex;

            layer.TileRows = CurrentMap.MapDimensions.Y;
            layer.TileCols = CurrentMap.MapDimensions.X;

            layer.TileSize = new Point(CurrentMap.TileSize.X, CurrentMap.TileSize.Y);

            var tileLayer = new TileLayer(layer.TileCols, layer.TileRows);

            tileLayer.Parent = layer;
            tileLayer.Visible = true;
            tileLayer.Name = StringTable.Get(-1914063317);

            // LayerData is read row by row while Tiles is indexed column first, so with 100
            // columns the tile at x = 3, y = 2 takes LayerData[203].
            var n = 0;
            for (int y = 0; y < layer.TileRows; y++)
            {
                for (int x = 0; x < layer.TileCols; x++)
                {
                    var mapIndex = layerInfo.LayerData[n];

                    tileLayer.Tiles[x][y].Index = mapIndex;
                    n++;
                }
            }

            layer.TileLayers.Add(tileLayer);

            _terrainTileGrids.Add(layer);
        }

        _reverseEffect = content.Load<Effect>(StringTable.Get(-1914063323));
        _screenBackgroundTexture = content.Load<Texture2D>(StringTable.Get(-1914063293));
        _reverseEffectTex = content.Load<Texture2D>(StringTable.Get(-1914063252));
        _distortionTexture = content.Load<Texture2D>(StringTable.Get(-1914062964));
        _scorePanel = content.Load<Texture2D>(StringTable.Get(-1914062932));
        _gameResultsHUD = content.Load<Texture2D>(StringTable.Get(-1914062899));
        _pauseTex = content.Load<Texture2D>(StringTable.Get(-1914062877));
        _gaugeNeedle = content.Load<Texture2D>(StringTable.Get(-1914063092));
        _boostGauge = content.Load<Texture2D>(StringTable.Get(-1914063071));
        _engineGauge = content.Load<Texture2D>(StringTable.Get(-1914063035));

        SharedAssets.LoadTexture(content);
        // Banners is created here, and Update and Draw call it every frame, so neither can run
        // before this point.
        Banners = new ParticleEmitterPool();
        TransitionSprite.LoadTextures(content);
        TransitionSprite.TextFont = GetScreenManager().GetSecondaryFont();

        // Music is started at once unless input is locked, without waiting for the first
        // three-second check.
        if (!NetworkScoreComponent.IsInputLocked)
        {
            CheckMusic();
        }

        // This is where the player and pools are first created; LoadLevel only rebuilds them once
        // content is marked loaded.
        Physics.World.Clear();
        CreateBounds();
        BackgroundScreen.IsFadingOut = true;

        // The base LoadContent runs last, after every field that Update and Draw use has been set.
        LoadContentCallback();
    }
}

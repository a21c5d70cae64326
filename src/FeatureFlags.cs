/*
 * Runs the game's screens as one drawable component. It keeps a stack of GameScreen objects and
 * one separate background screen, and it owns the shared content, fonts and HUD textures.
 * LoadContent loads the shared assets, deserializes the level into the active scene and builds the
 * tile material, then loads any screens that were waiting for it. Update walks the stack from top
 * to bottom, gives input only to the topmost active screen, and counts down the trial session.
 * Draw renders the scene and every visible screen into the primary render target and copies that
 * target to the back buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using Avoider;

/// <summary>
/// Screens in _screens are kept in draw order: index 0 is drawn first and updated last, and the
/// last entry is the top screen.
/// </summary>
public sealed class FeatureFlags : DrawableGameComponent
{
    private IGraphicsDeviceService _graphicsService;
    private ContentManager content;
    private SpriteBatch _spriteBatch;

    public Texture2D LogoTexture;
    public Texture2D HudTexture;
    public Texture2D PanelTexture;
    public Texture2D CursorTexture;
    public Texture2D IconTexture;
    public Texture2D ButtonTexture;
    public Texture2D ButtonXTexture;

    /// <summary>
    /// GameplayScreen loads its content only on this build.
    /// </summary>
    public const bool IsCreatorsClubBuild = true;

    public FloodedRenderEngine.SceneItems.Camera Camera;



    /// <summary>
    /// _screensTemp and _screensToUpdate are reused snapshots of _screens, so screens can be added
    /// or removed while the draw and update passes walk them.
    /// </summary>
    List<GameScreen>      _screens            ;
    List<GameScreen>      _screensTemp        ;
    List<GameScreen>      _screensToUpdate    ;
    InputState            _input              ;
    SpriteFont            _font               ;
    SpriteFont            _fontLarge;
    /// <summary>
    /// This is true only while OnGamerSignOut tears the screens down, so screens can check
    /// IsSigningOut during that exit.
    /// </summary>
    private bool _signingOut = false;
    /// <summary>
    /// The delegate is kept in a field so UnloadContent can unsubscribe the same instance that
    /// LoadContent subscribed.
    /// </summary>
    EventHandler<SignedOutEventArgs> OnSignedOut;
    /// <summary>
    /// The background screen lives outside _screens: it is updated and drawn before the stack and
    /// is never counted, listed or searched by the screen queries.
    /// </summary>
    private BackgroundScreen _backgroundScreenObj;
    /// <summary>
    /// This static flag is set at the end of LoadContent; until then AddScreen does not load
    /// screens, and LoadContent loads the ones it finds still unloaded.
    /// </summary>
    public static bool ContentLoaded = false;
    public FeatureFlags(Game game)
        : base(game)
    {
        _screens         = new List<GameScreen>();
        _screensTemp     = new List<GameScreen>();
        _screensToUpdate = new List<GameScreen>();
        _input           = new InputState();

        content = new ContentManager(game.Services, "Content");

        // The service comes from the GraphicsDeviceManager that the game creates before this
        // component, so building this component without it throws.
        _graphicsService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));


        if (_graphicsService == null)
        {
            throw new InvalidOperationException("No Graphics Device Service");
        }

        // The new scene becomes SceneManager.ActiveScene below and stays empty until LoadContent
        // deserializes the level into it.
        FloodedRenderEngine.FloodedScene firstScene = new FloodedRenderEngine.FloodedScene();


        Camera = new FloodedRenderEngine.SceneItems.Camera();
        Camera.Enabled = true;
        Camera.ViewPortSize = NetworkScoreComponent.BackBufferSize;

        // Camera slot 4 gets this camera, placed at the screen centre of the currently active
        // camera and updated once with zero time before DrawingManager is initialised.
        DrawingManager.Cameras[4] = Camera;
        DrawingManager.Cameras[4].Position = DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter;
        DrawingManager.Cameras[4].Update(0);
        DrawingManager.Intialize();

        SceneManager.ActiveScene = firstScene;



        AudioManager.LoadBank(SoundCategory.SFX);

        OnSignedOut = new EventHandler<SignedOutEventArgs>(OnGamerSignOut);
    }

    public InputState GetInputState()
    {

        return _input;
    }



    public Game GetGame()
    {

        return Game;
    }

    public GraphicsDevice GetGraphicsDevice()
    {

        return GraphicsDevice;
    }

    /// <summary>
    /// Returns the seconds that Update has summed from each frame's elapsed game time, starting at
    /// zero.
    /// </summary>
    public float GetTotalTime()
    {
        return _currentTime;
    }
    private float _currentTime = 0;


    public ContentManager GetContent()
    {

        return content;
    }

    public SpriteBatch GetSpriteBatch()
    {

        return _spriteBatch;
    }

    public SpriteFont GetPrimaryFont()
    {
        return _font;
    }

    public SpriteFont GetSecondaryFont()
    {

        return _fontLarge;
    }


    public bool IsSigningOut()
    {
        return _signingOut;
    }

    /// <summary>
    /// Order matters here: the scene must be deserialized before its particle template is fetched,
    /// and ContentLoaded is set before the last loop so shared fonts and textures exist when
    /// waiting screens load.
    /// </summary>
    protected override void LoadContent()
    {
        _spriteBatch = new SpriteBatch(GetGraphicsDevice());
        FloodedRenderEngine.Drawing.DrawingManager.LoadContent(GetGraphicsDevice(), true, false, false);



        LogoTexture = content.Load<Texture2D>("promo");
        _font = content.Load<SpriteFont>("DoughboyAvoider");
        _fontLarge = content.Load<SpriteFont>("dough_large");

        // The particle manager is created only once, and UnloadContent does not clear it.
        if (SceneManager.ParticleEffectManager == null)
        {
            SceneManager.ParticleEffectManager = new ParticleEffectManager(GetContent(), GetGraphicsDevice());
        }

        string levelString = "ices_level1_scene";
        FloodedRenderEngine.Serialization.SceneSerializer.DeSerializeScene(levelString, SceneManager.ActiveScene);

        // The cast expects the deserialized scene to hold a particle effect template item, whose
        // materials load from this manager's content.
        FloodedRenderEngine.SceneItems.ParticleEffect CurrentParticleEffect = (FloodedRenderEngine.SceneItems.ParticleEffect)SceneManager.ActiveScene.GetTemplateItem(FloodedRenderEngine.Constants.Type_ParticleEffect);
        CurrentParticleEffect.LoadMaterials(content);


        // The tile material is built once per content load, as UnloadContent drops it with its
        // texture, and shared through DefaultMaterial. Each tile's index is its position in the
        // tileset list.
        if (NetworkScoreComponent.DefaultMaterial==null)
        {
            FloodedRenderEngine.Material tileMaterial = new FloodedRenderEngine.Material();
            string levelPath = "Scene";


            tileMaterial.Texture = GetContent().Load<Texture2D>(Path.Combine(levelPath, "optmap"));
            FloodedData.TileSet opt_tileSet = GetContent().Load<FloodedData.TileSet>(Path.Combine(levelPath, "optmap_tilesets"));
            tileMaterial.Name = opt_tileSet.MaterialName;
            for (int i = 0; i < opt_tileSet.Tiles.Count; i++)
            {
                FloodedRenderEngine.SceneItems.TileGridClasses.MaterialTile tile = new FloodedRenderEngine.SceneItems.TileGridClasses.MaterialTile();
                tile.AnimationProperties = opt_tileSet.Tiles[i].AnimationProperties;
                tile.TileName = opt_tileSet.Tiles[i].TileName;

                tile.Initialize(tileMaterial, new Rectangle(opt_tileSet.Tiles[i].X, opt_tileSet.Tiles[i].Y, opt_tileSet.Tiles[i].W, opt_tileSet.Tiles[i].H), i);



                // Animated tiles go into the scene's AnimatedTiles list as well as the material's
                // Tiles list; other tiles go only into the material.
                if (tile.IsAnimated)
                {
                    SceneManager.ActiveScene.AnimatedTiles.Add(tile);

                }
                tileMaterial.Tiles.Add(tile);
            }
            NetworkScoreComponent.DefaultMaterial = tileMaterial;
        }



        SceneManager.LoadEmbedded(content, "ices_level1");

        ButtonTexture = content.Load<Texture2D>("CurvedFace");
        PanelTexture = content.Load<Texture2D>("socialBarBG");
        CursorTexture = content.Load<Texture2D>("socialBar");
        IconTexture = content.Load<Texture2D>("SocialImage_Dead");
        HudTexture = content.Load<Texture2D>("purchase");
        ButtonXTexture = content.Load<Texture2D>("ButtonX");

        MenuScreen.LoadTextures(content);
        // These are FarseerPhysics' global solver counts, five velocity and three position
        // iterations, and they apply to every world step after this point.
        FarseerPhysics.Settings.EnableDiagnostics = false;
        FarseerPhysics.Settings.VelocityIterations = 5;
        FarseerPhysics.Settings.PositionIterations = 3;
        SignedInGamer.SignedOut += OnSignedOut;
        ContentLoaded = true;


        // Loads screens that AddScreen skipped because shared content was not ready yet, such as
        // those added during Game.Initialize.
        foreach (GameScreen screen in _screens)
        {
            if (!screen.IsContentLoaded)
            {
                screen.LoadContent();
            }
        }
    }

    /// <summary>
    /// Mirrors LoadContent: content.Unload releases everything loaded through this manager, so
    /// every field that held such an asset is nulled, and each screen and the background screen
    /// unload their own content.
    /// </summary>
    protected override void UnloadContent()
    {

        content.Unload();
        NetworkScoreComponent.DefaultMaterial = null;
        SignedInGamer.SignedOut -= OnSignedOut;
        FloodedRenderEngine.SceneItems.ParticleEffect CurrentParticleEffect = (FloodedRenderEngine.SceneItems.ParticleEffect)SceneManager.ActiveScene.GetTemplateItem(FloodedRenderEngine.Constants.Type_ParticleEffect);
        CurrentParticleEffect.UnloadMaterials();
        _font = null;
        _fontLarge = null;
        LogoTexture = null;
        ButtonTexture = null;
        PanelTexture = null;
        CursorTexture = null;
        IconTexture = null;
        HudTexture = null;
        ButtonXTexture = null;
        MenuScreen.UnloadTextures();


        foreach (GameScreen screen in _screens)
        {
            screen.UnloadContent();
        }


        if (_backgroundScreenObj != null)
        {
            _backgroundScreenObj.UnloadContent();
        }
    }
    public override void Update(GameTime gameTime)
    {
        // Frame time in seconds; every screen, input and engine update in this pass uses the same
        // value.
        float time = (float)gameTime.ElapsedGameTime.TotalSeconds;

        _currentTime += time;


        NetworkScoreComponent.IsRunningSlowly = gameTime.IsRunningSlowly;

        _input.UpdateState(time);

        // The background is updated first and told it lacks focus and is covered, so it never gets
        // HandleInput.
        if (_backgroundScreenObj != null&&_backgroundScreenObj.IsContentLoaded )
        {
            _backgroundScreenObj.Update(time, true, true);
        }



        // Works on a copy so screens can add or remove screens during their Update; RemoveScreen
        // also drops a screen from this list, so a removed screen is not updated later in the same
        // pass.
        _screensToUpdate.Clear();



        foreach (GameScreen screen in _screens)
        {
            _screensToUpdate.Add(screen);
        }

        // When the game window is inactive, focus starts as taken, so no screen handles input this
        // frame.
        bool otherScreenHasFocus = !GetGame().IsActive;
        bool coveredByOtherScreen = false;



        // Pops from the end, so the top screen is visited first. Example with [Gameplay, Pause]
        // where Pause is a popup: Pause updates with (false, false) and takes input; Gameplay then
        // updates with otherScreenHasFocus true and coveredByOtherScreen false.
        while (_screensToUpdate.Count > 0)
        {
            GameScreen screen = _screensToUpdate[_screensToUpdate.Count - 1];

            _screensToUpdate.RemoveAt(_screensToUpdate.Count - 1);

            if (screen.IsContentLoaded)
            {
                screen.Update(time, otherScreenHasFocus, coveredByOtherScreen);


            }


            // Only a screen that is transitioning on or active can claim focus or cover the
            // screens below it.
            if (screen.GetScreenState() == ScreenState.TransitionOn || screen.GetScreenState() == ScreenState.Active)
            {


                if (!otherScreenHasFocus)
                {

                    if (screen.IsContentLoaded)
                    {
                        screen.HandleInput(_input);

                    }


                    // Focus is taken even when this screen has not finished loading, so the
                    // screens below still get no input.
                    otherScreenHasFocus = true;
                }


                // A popup leaves lower screens uncovered; any other screen marks every screen
                // below it as covered.
                if (!screen.IsPopup())
                {
                    coveredByOtherScreen = true;
                }
            }




        }
        FloodedRenderEngine.FloodedCore.UpdateIceCream(time);






        // The countdown runs only while the time is positive, so the trial screen is shown once,
        // when the time crosses zero. Example: with 0.01 s left, a 0.016 s frame leaves -0.006,
        // which shows the screen and stops the countdown.
        if (NetworkScoreComponent.IsTrialMode && NetworkScoreComponent.SessionRefreshSeconds > 0)
        {
            NetworkScoreComponent.SessionRefreshSeconds -= time;

            if (NetworkScoreComponent.SessionRefreshSeconds <= 0)
            {

                ShowTrialScreen();
            }
        }
    }
    public override void Draw(GameTime gameTime)
    {
        // The whole frame is built in the primary render target and copied to the back buffer at
        // the end.
        DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.Primary);
        float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
        FloodedRenderEngine.FloodedCore.DrawIceCreamScene(GetGraphicsDevice(), time, SceneManager.ActiveScene);

        if (_backgroundScreenObj != null && _backgroundScreenObj.IsContentLoaded)
        {
            _backgroundScreenObj.Draw(time);
        }

        // Draws from a copy so a screen's Draw may change the stack without breaking the loop.
        _screensTemp.Clear();

        foreach (GameScreen screen in _screens)
        {
            _screensTemp.Add(screen);
        }

        // Screens draw bottom to top; a visible screen that has not loaded yet draws its loading
        // view instead.
        foreach (GameScreen screen in _screensTemp)
        {
            if (screen.GetScreenState() != ScreenState.Hidden)
            {
                if (screen.IsContentLoaded)
                {
                    screen.Draw(time);
                }
                else
                {
                    screen.DrawLoading(time);
                }
            }
        }

        // PreRender runs in a second pass, after every visible screen has drawn, and only for
        // loaded screens.
        foreach (GameScreen screen in _screensTemp)
        {
            if (screen.GetScreenState() != ScreenState.Hidden && screen.IsContentLoaded)
            {
                screen.PreRender(time);
            }
        }

        GetGraphicsDevice().Clear(Color.Black);
        DrawingManager.IgnoreClearBeforeRendering = true;
        FloodedRenderEngine.FloodedCore.RenderIceCream();
        // The primary target is resolved to a texture and drawn at the origin of the back buffer
        // with opaque blending, so it replaces the pixels it covers.
        DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.BackBuffer);
        DrawingManager.RenderTargetManager.ResolveToTexture(RenderTargetInstance.Primary);

        GetSpriteBatch().Begin(SpriteSortMode.Immediate, BlendState.Opaque);
        GetSpriteBatch().Draw(DrawingManager.RenderTargetManager.GetTexture(RenderTargetInstance.Primary), Vector2.Zero, Color.White);
        GetSpriteBatch().End();
    }
    /// <summary>
    /// Adds a new TrialScreen on top; AddScreen loads it at once if shared content is ready.
    /// </summary>
    public void ShowTrialScreen()
    {
        TrialScreen trialScreen = new TrialScreen();
        trialScreen.SetScreenManager(this);
        AddScreen(trialScreen);
    }
    /// <summary>
    /// Opens the purchase prompt unless one is already open, so holding a button opens one.
    /// </summary>
    public void SkipAhead()
    {
        if (!ContainsScreenOfType(typeof(TrialScreen)))
        {
            ShowTrialScreen();
        }
    }
    /// <summary>
    /// A screen keeps any manager already set on it. Its content loads now only when a graphics
    /// device exists and shared content has loaded; otherwise LoadContent loads it later. A
    /// BackgroundScreen replaces the background slot instead of joining the stack.
    /// </summary>
    public void AddScreen(GameScreen screen)
    {
        if (screen.GetScreenManager() == null)
        {
            screen.SetScreenManager(this);
        }

        if (_graphicsService != null && _graphicsService.GraphicsDevice != null)
        {
            if (!screen.IsContentLoaded && FeatureFlags.ContentLoaded)
            {
                screen.LoadContent();
            }
        }


        if (screen is BackgroundScreen)
        {
            _backgroundScreenObj = (BackgroundScreen)screen;
            return;
        }

        _screens.Add(screen);

    }
    /// <summary>
    /// Puts the screen at the bottom of the stack, so it draws first and updates last. Unlike
    /// AddScreen, it loads content without waiting for ContentLoaded and has no background-screen
    /// case.
    /// </summary>
    public void InsertScreen(GameScreen screen)
    {


        if (screen.GetScreenManager() == null)
        {
            screen.SetScreenManager(this);
        }

        if (_graphicsService != null && _graphicsService.GraphicsDevice != null)
        {
            if (!screen.IsContentLoaded)
            {
                screen.LoadContent();
            }
        }


       _screens.Insert(0, screen);
    }



    public void RemoveScreenAndUnload(GameScreen screen)
    {
        RemoveScreen(screen, true);
    }
    /// <summary>
    /// Content is unloaded only when asked and when a graphics device exists. Removing a
    /// BackgroundScreen just empties the background slot; the stack is not searched for it.
    /// </summary>
    public void RemoveScreen(GameScreen screen,bool unloadcontent)
    {



        if (_graphicsService != null && _graphicsService.GraphicsDevice != null)
        {

            if (unloadcontent)
            {
                screen.UnloadContent();
            }


        }

        if (screen is BackgroundScreen)
        {
            _backgroundScreenObj = null;
            return;
        } 



        _screens.Remove(screen);
        _screensToUpdate.Remove(screen);
    }
    public void ExitAllScreens()
    {
        ExitScreens(false);
    }
    /// <summary>
    /// With instant true, each screen that reports IsExiting right after ExitScreen is removed and
    /// unloaded at once, and the background slot is emptied either way; GetScreens returns a copy,
    /// so removing inside the loop is allowed. With instant false, every screen is only asked to
    /// exit and stays in the stack.
    /// </summary>
    public void ExitScreens(bool instant)
    {

        if (instant)
        {
            foreach (GameScreen screen in GetScreens())
            {
                screen.ExitScreen();
                if (screen.IsExiting())
                {
                    RemoveScreenAndUnload(screen);    

                }

            }


            if (_backgroundScreenObj!=null)
            {
                _backgroundScreenObj.ExitScreen();
                if (_backgroundScreenObj != null && _backgroundScreenObj.IsExiting())
                {
                    RemoveScreenAndUnload(_backgroundScreenObj);

                }
                _backgroundScreenObj =null;
            }


            return;
        }
        else
        {

            foreach (GameScreen screen in GetScreens())
            {
                screen.ExitScreen();

            }


            if (_backgroundScreenObj != null)
            {
                _backgroundScreenObj.ExitScreen();
            }
            return;
        }
    }
    /// <summary>
    /// Returns a new array, so callers may add or remove screens while walking it.
    /// </summary>
    public GameScreen[] GetScreens()
    {
        return _screens.ToArray();
    }
    public int GetScreenCount()
    {
        return _screens.Count;
    }
    /// <summary>
    /// Matches the exact runtime type only, not subclasses, and never checks the background screen.
    /// </summary>
    public bool ContainsScreenOfType(Type type)
    {
        for (int i = 0; i < _screens.Count; i++)
            if (_screens[i].GetType() == type) return true;

        return false;
    }


    /// <summary>
    /// Covers the viewport with black scaled by alpha on the given layer; alpha 0.5 gives
    /// half-transparent black.
    /// </summary>
    public void DrawFadeOverlay(float alpha, int layer)
    {
        Viewport viewport = GetGraphicsDevice().Viewport;

        DrawingManager.DrawFilledRectangle(layer, Vector2.Zero, new Vector2(viewport.Width, viewport.Height), Color.Black * alpha, true, DrawingBlendingType.NonPremultiplied);
    }



    /// <summary>
    /// Does nothing when the Guide is already open or when the player may not communicate.
    /// </summary>
    public void ShowComposeMessage(PlayerIndex playerIndex, string prompt)
    {
        if (!Guide.IsVisible)
        {

            if (CanCommunicate(playerIndex))
            {
                Guide.ShowComposeMessage(playerIndex, prompt, null);
            }


        }
    }

    /// <summary>
    /// Returns false when no gamer is signed in at that index, the gamer is not on Live, or
    /// communication is Blocked; any other privilege setting returns true.
    /// </summary>
    public bool CanCommunicate(PlayerIndex playerIndex)
    {
        bool arePrivilegesAvailable = false;
        SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];
        if ((gamer == null) ||
            (gamer.IsSignedInToLive == false) ||
            (gamer.Privileges.AllowCommunication
                == GamerPrivilegeSetting.Blocked))
        {

            arePrivilegesAvailable = false;
        }
        else
        {
            arePrivilegesAvailable = true;
        }



        return arePrivilegesAvailable;


    }


    /// <summary>
    /// Acts only when the active player signs out: every screen is exited and unloaded at once and
    /// a TitleScreen is added. _signingOut stays true during this, so screens can tell a sign-out
    /// teardown from a normal exit.
    /// </summary>
    void OnGamerSignOut(object sender, SignedOutEventArgs e)
    {




        if (NetworkScoreComponent.ActivePlayerIndex == e.Gamer.PlayerIndex)
        {
            _signingOut = true;
            this.ExitScreens(true);
            AddScreen(new TitleScreen());
            _signingOut = false;
        }
    }

}

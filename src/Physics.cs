using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Dynamics;

/// <summary>
/// This is the main type for your game
/// </summary>
public sealed class Physics : Game
{

    // Resources for drawing.

    GraphicsDeviceManager graphics;
    /// <summary>
    /// Shared by everything that needs the physics world. The constructor replaces it with a fresh
    /// world that has zero gravity.
    /// </summary>
    public static World World;

    private FeatureFlags _screenManager;

    public Physics()
    {
        graphics = new GraphicsDeviceManager(this);
        Content.RootDirectory = "Content";

        // Guide, SignedInGamer and trial-mode queries need the gamer services component registered
        // on the game.
        Components.Add(new GamerServicesComponent(this));
        Components.Add(new NetworkScoreComponent(this));

        NetworkScoreComponent.ApplyResolution(NetworkScoreComponent.ViewportSize.X, NetworkScoreComponent.ViewportSize.Y);

        this.graphics.PreferredBackBufferWidth = NetworkScoreComponent.BackBufferSize.X;
        this.graphics.PreferredBackBufferHeight = NetworkScoreComponent.BackBufferSize.Y;

        AudioManager.Initialize(this, "Content/Sounds/Sounds.xgs");

        // GameHasControl is false while the player's own music is playing. In that case the game
        // sets IsInputLocked from the start.
        if (!MediaPlayer.GameHasControl)
        {
            NetworkScoreComponent.IsInputLocked = true;
        }

        Physics.World = new World(Vector2.Zero);

        // Added last so that, at equal UpdateOrder, it updates and draws after gamer services and
        // NetworkScoreComponent.
        _screenManager = new FeatureFlags(this);
        Components.Add(_screenManager);
    }


    protected override void OnActivated(object sender, EventArgs args)
    {
        // Read again on every activation, so a purchase made in the Guide is seen when the game
        // regains focus.
        NetworkScoreComponent.IsTrialMode = Guide.IsTrialMode;
        base.OnActivated(sender, args);
    }

    protected override void OnExiting(object sender, ExitingEventArgs args)
    {
        // Exiting can happen before NetworkScoreComponent.Instance exists, so the save request is
        // skipped then.
        if (NetworkScoreComponent.Instance != null)
        {
            NetworkScoreComponent.Instance.RequestSave(true);
        }
        base.OnExiting(sender, args);
    }


    /// <summary>
    /// Allows the game to perform any initialization it needs to before starting to run.
    /// This is where it can query for any required services and load any non-graphic
    /// related content.  Calling base.Initialize will enumerate through any components
    /// and initialize them as well.
    /// </summary>
    protected override void Initialize()
    {

        // ContentLoaded is still false at this point, so AddScreen does not load the intro yet.
        // FeatureFlags.LoadContent loads it during base.Initialize.
        _screenManager.AddScreen(new IntroScreen());
        base.Initialize();
    }

    /// <summary>
    /// LoadContent will be called once per game and is the place to load
    /// all of your content.
    /// </summary>
    protected override void LoadContent()
    {
    }

    /// <summary>
    /// UnloadContent will be called once per game and is the place to unload
    /// all content.
    /// </summary>
    protected override void UnloadContent()
    {

    }

    /// <summary>
    /// Allows the game to run logic such as updating the world,
    /// checking for collisions, gathering input, and playing audio.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    protected override void Update(GameTime gameTime)
    {
        base.Update(gameTime);
    }

    /// <summary>
    /// This is called when the game should draw itself.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    protected override void Draw(GameTime gameTime)
    {
        base.Draw(gameTime);
    }
}

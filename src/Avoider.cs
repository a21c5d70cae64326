/*
 * Provides the gameplay pickup that heals the player's vehicle, the pools that recycle such
 * pickups and pooled sprites, the intro and title screens that start the game, and a helper that
 * builds the score list shown in menus. A CollisionBurst is a physics body that fades in, heals
 * any Buggy that touches it and then deactivates, and CollisionBurstPool reuses inactive bursts
 * before allocating new ones. IntroScreen runs a timed logo animation and then hands over to
 * TitleScreen. TitleScreen waits for a signed-in, connected controller, asks for a storage device,
 * and then replaces itself with the main menu. Both screens load their textures on a background
 * thread and call the base LoadContent only after those loads finish.
 */
using System;
using System.Collections.Generic;
using FloodedData;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Avoider;

/// <summary>
/// Maps integers to their decimal text so that repeated values reuse one string instance. Entries
/// are added and never removed.
/// </summary>
public static class IntStringCache
{
	private static Dictionary<int, string> cache =
		new Dictionary<int, string>();

	/// <summary>
	/// Looks up the value first and formats it only on a miss. For example, the first call with 42
	/// stores "42", and later calls return that same stored string.
	/// </summary>
	public static string ToCachedString
		(int value)
	{
		string text;

		if (!cache.TryGetValue(value, out text))
		{
			text = value.ToString();
			cache[value] = text;
		}

		return text;
	}
}

/// <summary>
/// Heal pickup backed by a Farseer body. While appearFade is above zero the body is disabled and
/// the sprite animates in. Once the fade reaches zero, the first Buggy contact heals that Buggy and
/// marks the pickup collected, and the next Update deactivates it.
/// </summary>
internal sealed class CollisionBurst
{
    public bool IsActive;
    private Body body;
    private bool collected;
    private int tileIndex;
    private DrawRequest mainRequest;
    private DrawRequest glowRequest;
    /// <summary>
    /// Runs from 1 (just spawned) down to 0 (fully shown). It gates both collision handling and the
    /// draw animation.
    /// </summary>
    private float appearFade;
    public CollisionBurst(Vector2 position)
    {
        // The body is 2.5 by 1.875 physics units (4*10/16 by 3*10/16), with density 1.
        body = BodyFactory.CreateRectangle(Physics.World, (4f * 10f / 16f), 
			(3f * 10f / 16f), 1f, Vector2.Zero);
        body.BodyType = BodyType.Dynamic;
        body.Restitution = 0.3f;
        body.Friction = 0.1f;
        body.FixedRotation = true;
        body.IgnoreGravity = true;
        // Until the first Update widens CollidesWith to all categories, the body collides only
        // with Cat6. It sits in Cat2 itself.
        body.OnCollision += new OnCollisionEventHandler(OnCollision);
        body.CollidesWith = Category.Cat6;
        body.CollisionCategories = Category.Cat2;
        // OnCollision identifies the other party through UserData, so this pickup stores itself
        // here in the same way.
        body.UserData = this;
        tileIndex = NetworkScoreComponent.DefaultMaterial.GetTileByName(StringTable.Get(-1914061082)).TileIndex;
        // Both requests share the material texture and a centred pivot. Only the glow gets its
        // source rectangle here; the main sprite's rectangle is refreshed from the tile table on
        // every Draw.
        mainRequest = default(DrawRequest);
        mainRequest.texture = NetworkScoreComponent.DefaultMaterial.Texture;
        mainRequest.pivot = new Vector2(0.5f);
        mainRequest.isPivotRelative = true;
        mainRequest.tint = Color.White;
        mainRequest.scaleRatio = new Vector2(1f);
        glowRequest = default(DrawRequest);
        glowRequest.texture = NetworkScoreComponent.DefaultMaterial.Texture;
        glowRequest.pivot = new Vector2(0.5f);
        glowRequest.isPivotRelative = true;
        glowRequest.tint = Color.White;
        glowRequest.scaleRatio = new Vector2(1f);
        glowRequest.sourceRectangle = NetworkScoreComponent.DefaultMaterial.GetTileByName
			(StringTable.Get(-1914061291)).SourceRectangle;
        Spawn(position);
    }
    /// <summary>
    /// Also serves as the reset used by the pool. The body stays disabled, with velocities cleared,
    /// until Update sees the fade reach zero.
    /// </summary>
    public void Spawn(Vector2 position)
    {
        IsActive = true;
        appearFade = 1f;
        collected = false;
        body.Position = position;
        body.Rotation = 0f;
        body.Enabled = false;
        body.ResetDynamics();
    }
    /// <summary>
    /// Returning false from a Farseer collision handler cancels the contact. The pickup therefore
    /// physically blocks only a Buggy, and only once it is active, fully faded in and not yet
    /// collected.
    /// </summary>
    private bool OnCollision
			(Fixture fixtureA, 
			Fixture fixtureB, 
			FarseerPhysics.Dynamics.Contacts.Contact contact)
    {
        if
			(IsActive == true && 
			appearFade == 0 && 
			collected == false)
        {

            if
				((fixtureA.Body.UserData is Buggy) || 
				(fixtureB.Body.UserData is Buggy))
            {
                // Emits 50 explosion particles at the body position, scaled by 16 from physics
                // units to draw coordinates.
                ParticleSystem particles = 
					SceneManager
						.ParticleEffectManager
						.GetParticleSystem((int)ParticleEffectNames.CarExplosion);
                {
					{
						for (int index = 0; index < 50; index++)
						{
							particles.AddParticle
								(new Vector3(body.Position * 
									16f, 0f), 
								 Vector3.Zero);
						}
					}
				}

                AudioManager.PlayCue(SoundCategory.SFX, StringTable.Get(-1914061251));
                // Set before healing so that further contacts in the same step fall through to
                // return false.
                collected = true;

                // Fixture A is checked first. If both fixtures belong to Buggies, only A is
                // healed, and an inactive Buggy gets nothing. Healing adds 50 capped at 100:
                // health 70 becomes 100, health 30 becomes 80.
                if
					((fixtureA.Body.UserData is Buggy) && 
					((Buggy)fixtureA.Body.UserData).IsActive)
                {
                    ((Buggy)fixtureA.Body.UserData).Health = 
						Math.Min
							(100f, 
							((Buggy)fixtureA.Body.UserData).Health + 
							50f);
                }

                else if
					((fixtureB.Body.UserData is Buggy) && 
					((Buggy)fixtureB.Body.UserData).IsActive)
                {
                    ((Buggy)fixtureB.Body.UserData).Health = 
						Math.Min
							(100f, 
							((Buggy)fixtureB.Body.UserData).Health + 
							50f);
                }

                return true;
            }
        }
        return false;
    }

    public void Update(float elapsed)
    {
        if (!IsActive)
        {
            return;
        }

        // The fade drops at twice the elapsed time, so it reaches zero about 0.5 seconds after a
        // spawn.
        appearFade = Math.Max(0f, appearFade - elapsed * 2f);
        // A collected pickup is deactivated here rather than inside the collision callback, so the
        // body is disabled outside the physics step.
        if (collected)
        {
            Deactivate();
        }

        else if(appearFade == 0f && !body.Enabled)
        {
            body.Enabled = true;
        }
        body.CollidesWith = Category.All;
    }
    /// <summary>
    /// Skips drawing when the centre is off camera by more than half the sprite width. The glow
    /// starts invisible, offset by (-50, 50), at scale 1.5. As the fade falls to zero it slides
    /// onto the sprite, becomes fully opaque and shrinks to scale 1.
    /// </summary>
    public void Draw(float elapsed)
    {
        mainRequest.sourceRectangle = NetworkScoreComponent.DefaultMaterial.Tiles[tileIndex].SourceRectangle;
        Vector2 screenPosition = body.Position * 16f;
        if (!GameplayScreen.SceneCamera.OnScreen(screenPosition, (mainRequest.sourceRectangle.Value.Width * 0.5f)))
        {
            return;
        }
        glowRequest.tint = Color.White * (1f - appearFade);
        glowRequest.position = screenPosition + new Vector2((-50f * appearFade), (50f * appearFade));
        glowRequest.scaleRatio = new Vector2((1f + 0.5f * appearFade));
        DrawingManager.DrawOnLayer(glowRequest, 5, DrawingBlendingType.Additive);
        mainRequest.position = screenPosition;
        mainRequest.scaleRatio = new Vector2((1f + 0.5f * appearFade));
        DrawingManager.DrawOnLayer(mainRequest, 5, DrawingBlendingType.Additive);

    }
    public void Deactivate()
    {
        IsActive = false;
        body.Enabled = false;
    }
}
/// <summary>
/// Recycles pickups. Items are never removed, so the list only grows to the largest number active
/// at once.
/// </summary>
internal sealed class CollisionBurstPool : List<CollisionBurst>
{
    public CollisionBurstPool()
    {

    }
    /// <summary>
    /// Reuses the first inactive burst in list order and allocates a new one only when every
    /// existing burst is active.
    /// </summary>
    public void SpawnAt(Vector2 position)
    {
        foreach (CollisionBurst burst in this)
        {
            if (!burst.IsActive)
            {
                burst.Spawn(position);
                return;
            }
        }
        base.Add(new CollisionBurst(position));
    }
    public void Update(float elapsed)
    {
        foreach (CollisionBurst burst in this)
        {
            if (burst.IsActive)
            {
                burst.Update(elapsed);
            }
        }
    }
    public void Draw(float elapsed)
    {
        foreach (CollisionBurst burst in this)
        {
            if (burst.IsActive)
            {
                burst.Draw(elapsed);
            }
        }
    }
}
/// <summary>
/// Intro sequence run as a small state machine. The backdrop fades in, the logo and subtitle slide
/// into place, and a short shake follows with impact sounds and smoke. The logo then fades out and
/// the screen moves to the leaving state, which hands off to TitleScreen.
/// </summary>
internal sealed class IntroScreen : GameScreen
{
    private Texture2D logoTexture;
    private Texture2D subtitleTexture;
    private Texture2D backdropTexture;
    /// <summary>
    /// Runs from 0 to 1 over the slide. Draw eases it with a fourth power.
    /// </summary>
    private float slideProgress;
    private float backdropAlpha;
    private float logoAlpha;
    /// <summary>
    /// Counts down from 0.4 seconds after the slide ends. Draw shakes strongly while it is above
    /// 0.3 and lightly until it reaches zero.
    /// </summary>
    private float shakeTime;
    private bool smokeSpawned;
    private bool impactPlayed;
    private bool isLeaving;
    private Color tint;
    private bool isIntroRunning;
    public IntroScreen()
    {
        SetTransitionOnTime(TimeSpan.FromSeconds(1d));
        SetTransitionOffTime(TimeSpan.FromSeconds(0.4));
        SetIsPopup(true);


        
        slideProgress = 0f;
        backdropAlpha = 0f;
        logoAlpha = 1f;
        shakeTime = 0.4f;
        smokeSpawned = false;
        impactPlayed = false;
        isLeaving = false;
        isIntroRunning = true;
        tint = Color.White;
    }
    public override void LoadContent()
    {
        SceneManager.ParticleEffectManager.
			RegisterParticleEffect
				((int)ParticleAssets.IntroSmokeLeft, ParticleAssets.IntroSmokeLeft.ToString(), 1);
        SceneManager.ParticleEffectManager.
			RegisterParticleEffect
				((int)ParticleAssets.IntroSmokeRight, ParticleAssets.IntroSmokeRight.ToString(), 1);
        // Textures load on a separate thread. LoadTextures calls base.LoadContent only after all
        // three textures are loaded.
        new System.Threading.Thread(new System.Threading.ThreadStart(LoadTextures)).Start();
    }
    public override void UnloadContent()
    {
        logoTexture = null;
        subtitleTexture = null;
        backdropTexture = null;
        SceneManager.ParticleEffectManager.
			UnregisterParticleEffect((int)ParticleAssets.IntroSmokeLeft);
        SceneManager.ParticleEffectManager.
			UnregisterParticleEffect((int)ParticleAssets.IntroSmokeRight);
        base.UnloadContent();
    }
    /// <summary>
    /// The three branches are ordered so that leaving takes priority. Leaving fades the logo at 3
    /// per second, then the backdrop at 1 per second, then calls GoToTitle once, guarded by
    /// IsExiting. The running branch plays the intro. The finished branch fades the logo slowly and
    /// then switches to leaving.
    /// </summary>
    public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        if (isLeaving)
        {
            if (logoAlpha > 0f)
            {
                logoAlpha = Math.Max(logoAlpha - elapsed * 3f, 0f);
            }
            if (logoAlpha <= 0f)
            {
                logoAlpha = 0f;
                if (backdropAlpha > 0f)
                {
                    backdropAlpha = Math.Max(backdropAlpha - elapsed, 0f);
                }

                else
                {
                    backdropAlpha = 0f;
                    if (!IsExiting())
                    {
                        GoToTitle();
                    }
                }
            }
        }

        else if (isIntroRunning)
        {
            if (backdropAlpha < 1f)
            {
                // The backdrop reaches full opacity after one second. Only then does the slide
                // advance, at 0.25 per second, so the slide takes four seconds.
                backdropAlpha = Math.Min(backdropAlpha + elapsed, 1f);
            }
            else
            {
                backdropAlpha = 1f;
                if (slideProgress < 1f)
                {
                    slideProgress = Math.Min(slideProgress + elapsed * 0.25f, 1f);
                }
                else
                {
                    // Once the shake timer is no longer positive, the second test is met, so the
                    // intro is marked finished on the frame after the timer runs out.
                    if (shakeTime > 0f)
                    {
                        shakeTime -= elapsed;
                    }
                    else if (shakeTime < 2f)
                    {
                        isIntroRunning = false;
                        shakeTime = 0f;
                    }
                    // The impact cues play once, on the first frame after the slide completes.
                    if (slideProgress >= 1f && !impactPlayed)
                    {
                        slideProgress = 1f;
                        impactPlayed = true;

                        AudioManager.PlayCue(SoundCategory.SFX, StringTable.Get(-1914061273));
                        AudioManager.PlayCue(SoundCategory.SFX, StringTable.Get(-1914063866));
                    }
                }
                // Smoke spawns once, just before the slide ends, at the logo's left and right
                // edges. With a 1280-wide viewport and a 600-wide logo, those points are x = 340
                // and x = 940, both 40 pixels below the vertical centre.
                if (slideProgress > 0.98f && !smokeSpawned)
                {
                    {


                        SceneManager.ParticleEffectManager.SpawnEffect
						(
							(int)ParticleAssets.IntroSmokeLeft,
							new Vector2
							(
								(GetScreenManager().GetGraphicsDevice().Viewport.Width - logoTexture.Width) / 2f,
								GetScreenManager().GetGraphicsDevice().Viewport.Height / 2f + 40f
							),
							Color.Gray
						);
                        SceneManager.ParticleEffectManager.SpawnEffect
						(
							(int)ParticleAssets.IntroSmokeRight,
							new Vector2
							(
								(GetScreenManager().GetGraphicsDevice().Viewport.Width + logoTexture.Width) / 2f,
								GetScreenManager().GetGraphicsDevice().Viewport.Height / 2f + 40f
							),
							Color.Gray
						);
                        smokeSpawned = true;
                    }
                }
            }
        }

        else if (!isIntroRunning)
        {
            if (logoAlpha > 0f)
            {
                // At 0.3 per second, a full logo fades out in about 3.3 seconds.
                logoAlpha = Math.Max(logoAlpha - elapsed * 0.3f, 0f);
            }
            if (logoAlpha <= 0f)
            {
                logoAlpha = 0f;
                if (backdropAlpha > 0f)
                {
                    backdropAlpha = Math.Max(backdropAlpha - elapsed, 0f);
                }
                else
                {
                    backdropAlpha = 0f;
                }
                // Switches to the leaving branch, which finishes the backdrop fade and opens the
                // title screen.
                isLeaving = true;
            }
        }
        base.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);
    }
    /// <summary>
    /// A press only sets isLeaving. Update then runs the fast fade-out and the hand-off, and after
    /// that point input is ignored.
    /// </summary>
    public override void HandleInput(InputState input)
    {
        if (!isLeaving)
        {
            if (input.IsButtonPressed(Buttons.A) ||
					input.IsButtonPressed(Buttons.Start) ||
					input.IsKeyPressed(Keys.A) ||
					input.IsKeyPressed(Keys.Enter))
            {
                isLeaving = true;
            }

            base.HandleInput(input);
        }
    }
    public override void Draw(float elapsed)
    {
        // The fourth power keeps most of the motion near the end of the slide: at a progress of
        // 0.5 the eased value is only 0.0625.
        float eased = (float)Math.Pow(this.slideProgress, 4.0);
        float shake = 0f;
        // The strong shake pushes everything down by 10 to 16 scaled pixels. The later shake
        // ranges from -2 to 4. The offset is truncated to whole pixels.
        if (this.slideProgress >= 1f && this.shakeTime > 0.3f)
        {
            shake = RandomHelper.RandomRange(10f * NetworkScoreComponent.ScaleX, 16f * NetworkScoreComponent.ScaleX);
        }
        else
        {
            if (this.slideProgress >= 1f && this.shakeTime > 0f)
            {
                shake = RandomHelper.RandomRange(-2f * NetworkScoreComponent.ScaleX, 4f * NetworkScoreComponent.ScaleX);
            }
        }
        // The subtitle rests at 576 scaled units and starts 900 below that, rising as the eased
        // progress reaches 1. It is nudged 6 units left of centre.
        Vector2 position = new Vector2
						(
							(NetworkScoreComponent.BackBufferSize.X - subtitleTexture.Width * NetworkScoreComponent.ScaleFactor) / 2f - 
							6f * NetworkScoreComponent.ScaleX,
							(int)shake + 576f * NetworkScoreComponent.ScaleX + 
							(1f - eased) * 900f * NetworkScoreComponent.ScaleX
						);
        DrawingManager.DrawOnHudLayer
        (
            new DrawRequest
            (
                this.subtitleTexture,
                position,
                true,
                default(Rectangle?),
                0f,
                new Vector2(NetworkScoreComponent.ScaleFactor),
                Vector2.Zero,
                false,
                Color.White * this.logoAlpha,
                false,
                false,
                null
            ),
            1,
            DrawingBlendingType.Additive
        );
        // The backdrop is anchored so that its scaled bottom edge meets the bottom of the
        // viewport.
        DrawingManager.DrawOnHudLayer
        (
            this.backdropTexture, 
            new Vector2
			(
				0f, 
				(int)shake + 
				GetScreenManager().GetGraphicsDevice().Viewport.Height - 
				backdropTexture.Height * NetworkScoreComponent.ScaleFactor
			), 
			default(Rectangle?), 
			Color.White * 
				Math.Max(Math.Min(this.backdropAlpha, 1f), 0f), 
			0f, 
			Vector2.Zero, 
			NetworkScoreComponent.ScaleFactor, 
			SpriteEffects.None, 
			0f, 
			1
		);
        // The logo rests at 418 scaled units and starts 1200 above that, falling into place. Logo
        // and subtitle move in opposite directions and share logoAlpha.
        position = new Vector2
		(
			(NetworkScoreComponent.BackBufferSize.X - this.logoTexture.Width * NetworkScoreComponent.ScaleFactor) / 2f,
			(int)shake + 418f * NetworkScoreComponent.ScaleX - (1f - eased) * 1200f * NetworkScoreComponent.ScaleX
		);
        DrawingManager.DrawOnHudLayer
        (
            this.logoTexture,
            position,
            default(Rectangle?),
            Color.White * this.logoAlpha,
            0f,
            Vector2.Zero,
            NetworkScoreComponent.ScaleFactor,
            SpriteEffects.None,
            0f,
            1
        );

    }
    private void GoToTitle()
    {
        this.GetScreenManager().AddScreen(new TitleScreen());
        this.ExitScreen();
    }
    private void FinishLoading()
	{
		base.LoadContent();
	}
    /// <summary>
    /// Runs on the thread started by LoadContent and loads the logo, subtitle and backdrop textures
    /// in that order.
    /// </summary>
    private void LoadTextures()
    {
        ContentManager content = GetScreenManager().GetContent();
        this.logoTexture = content.Load<Texture2D>(StringTable.Get(-1914061225));
        this.subtitleTexture = content.Load<Texture2D>(StringTable.Get(-1914061193));
        this.backdropTexture = content.Load<Texture2D>(StringTable.Get(-1914060920));
        this.FinishLoading();
    }
}
/// <summary>
/// Waits for a controller press, asks the pressing player for a storage device, then waits
/// exitDelay seconds before inserting the main menu and exiting. Control passes between
/// HandleInput, Update, Draw and the storage callback through the boolean flags below.
/// </summary>
internal sealed class TitleScreen : GameScreen
{
    private Texture2D titleTexture;
    private Texture2D storageIconTexture;
    private Texture2D extraTexture;
    /// <summary>
    /// Counts down only after a storage device has been chosen. The main menu appears once it drops
    /// below zero.
    /// </summary>
    private float exitDelay;
    private float fadeIn;
    private bool waitingForStart;
    private Vector2 center;
    private Rectangle screenBounds;

    /// <summary>
    /// Set while a storage choice is pending. Draw then shows the prompt instead of the storage
    /// icon.
    /// </summary>
    private bool isSelectingStorage;
    /// <summary>
    /// Set by Draw when the prompt is drawn, so the selector opens only after the prompt has
    /// appeared at least once.
    /// </summary>
    private bool promptShown;
    private bool selectorRequested;
    private bool selectorOpen;
    private bool exitRequested;
    /// <summary>
    /// Index of the player who started storage selection, or -1 when no one has. Controller input
    /// is ignored while it holds a player.
    /// </summary>
    private int controllingIndex = -1;
    private int pressedIndex;
    public TitleScreen()
    {
        SetTransitionOnTime(TimeSpan.FromSeconds(1d));
        SetTransitionOffTime(TimeSpan.FromSeconds(1d));
        exitDelay = 2f;
        fadeIn = 0f;
        waitingForStart = true;
        exitRequested = false;
        center = new Vector2(NetworkScoreComponent.BackBufferSize.X * 0.5f, NetworkScoreComponent.BackBufferSize.Y * 0.5f);
        screenBounds = new Rectangle(0, 0, NetworkScoreComponent.BackBufferSize.X, NetworkScoreComponent.BackBufferSize.Y);
        SetIsPopup(true);
    }
    public override void LoadContent()
    {
        new System.Threading.Thread(new System.Threading.ThreadStart(LoadTextures)).Start();
    }
    public override void UnloadContent()
    {
        titleTexture = null;
        storageIconTexture = null;
        extraTexture = null;
        base.UnloadContent();
    }
    public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // The title fades in at 0.5 per second, reaching full opacity after two seconds.
        if (waitingForStart)
        {
            fadeIn = Math.Min(fadeIn + elapsed * 0.5f, 1f);
        }
        else
        {
            exitDelay -= elapsed;
            if (exitDelay < 0f && !IsExiting())
            {
                if (!exitRequested)
                {
                    ShowMainMenu();
                }

            }
        }

        // ShowMainMenu sets this flag, and ExitScreen runs within the same Update. Clearing the
        // flag afterwards and the IsExiting check above keep the menu from being added twice.
        if (exitRequested)
        {
            ExitScreen();
            exitRequested = false;
        }

        // The storage selector opens only after the prompt has been drawn, while the Guide is
        // hidden and no selector is already open.
        if (waitingForStart && selectorRequested && promptShown && !selectorOpen)
        {
            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
            {
                try
                {
                    selectorRequested = false;
                    isSelectingStorage = true;
                    // Set before the call, since the selector may call back before it returns.
                    selectorOpen = true;
                    Microsoft.Xna.Framework.Storage.StorageDevice.BeginShowSelector(new
						System.AsyncCallback(OnStorageSelected), null);
                }
                catch
                {
                    // As for a cancelled selector, the controller is freed so any pad can start
                    // again.
                    isSelectingStorage = false;
                    selectorOpen = false;
                    controllingIndex = -1;
                }
            }
        }
        base.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);
    }
    public override void HandleInput(InputState input)
    {
        // Input is taken only while no controller holds control. The && binds tighter than ||,
        // so the inner controllingIndex < 0 test applies only to the Enter key.
        if (waitingForStart && controllingIndex < 0)
        {
            // Reset on each accepted frame, then filled with the index of the player who pressed,
            // if any.
            pressedIndex = -1;
			PlayerIndex player = PlayerIndex.One;
			if 
				(input.TryFindButtonPressed(Buttons.A, out player) ||
				input.TryFindButtonPressed(Buttons.Start, out player) ||
				input.TryFindKeyPressed(Keys.A, out player) ||
				input.TryFindKeyPressed(Keys.Enter, out player) && 
				controllingIndex < 0
			)
            {
                pressedIndex = (int)player;
                // Only a signed-in player with a connected gamepad can take control. Anyone else
                // is shown the sign-in Guide with one pane and no online-only restriction.
                if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[player] != null &&
					Microsoft.Xna.Framework.Input.GamePad.GetCapabilities(player).IsConnected)
                {
                    if 
					(!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
                    {
                        controllingIndex = pressedIndex;
                        selectorRequested = true;
                        isSelectingStorage = true;
                    }
                }
                else
                {
                    if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
                    {
                        Microsoft.Xna.Framework.GamerServices.Guide.ShowSignIn(1, false);
                    }
                }
            }
            base.HandleInput(input);
        }
    }
    /// <summary>
    /// Before a device is chosen, the title uses the plain fade-in. Afterwards that fade is scaled
    /// by the screen's remaining transition and clamped to the range 0 to 1.
    /// </summary>
    public override void Draw(float elapsed)
    {
        float alpha;
        if (waitingForStart)
        {
            alpha = fadeIn;
        }
        else
        {
            alpha = MathHelper.Clamp(fadeIn * (1f - this.GetTransitionPosition()), 0f, 1f);
        }

        DrawingManager.DrawOnHudLayer
        (
            this.GetScreenManager().PanelTexture,
            Vector2.Zero,
            default(Rectangle?),
            Color.White * this.GetTransitionAlpha(),
            0f,
            Vector2.Zero,
            NetworkScoreComponent.ScaleFactor,
            SpriteEffects.None,
            0f,
            1
        );

        Color color = Color.White * alpha;
        DrawingManager.DrawOnHudLayer
        (
            titleTexture,
            center,
            default(Rectangle?),
            color,
            0f,
            new Vector2
			(
				(int)(0.5f * (titleTexture.Width)),
				(int)(0.5f * (titleTexture.Height))
			),
            NetworkScoreComponent.ScaleFactor,
            SpriteEffects.None,
            0f,
            1
        );
        if (isSelectingStorage == false && exitRequested == false)
        {
            // The storage icon sits 150 units from the right edge and 100 from the bottom, plus
            // its own size, all scaled.
            if (NetworkScoreComponent.IsStorageReady || NetworkScoreComponent.IsSyncEnabled)
            {
                DrawingManager.DrawOnHudLayer
                (
                    storageIconTexture,
                    new Vector2
					(
                        NetworkScoreComponent.BackBufferSize.X - (150f + storageIconTexture.Width) * NetworkScoreComponent.ScaleFactor,
                        NetworkScoreComponent.BackBufferSize.Y - (100f + storageIconTexture.Height) * NetworkScoreComponent.ScaleFactor
                    ),
                    default(Rectangle?),
                    color,
                    0f,
                    Vector2.Zero,
                    NetworkScoreComponent.ScaleFactor,
                    SpriteEffects.None,
                    0f,
                    1
                );
            }
        }
        if (isSelectingStorage || exitRequested)
        {
            promptShown = true;
            string prompt = StringTable.Get(-1914064225);
            // The prompt is centred through an origin of half its measured size. It is drawn at 60
            // percent of the UI scale and 30 percent opacity, and fades with the transition.
            DrawingManager.DrawOnHudLayer
            (
                this.GetScreenManager().GetPrimaryFont(),
                prompt,
                new Vector2(NetworkScoreComponent.BackBufferSize.X * 0.5f, NetworkScoreComponent.BackBufferSize.Y - 300f * NetworkScoreComponent.ScaleFactor),
                Color.White * (1f - this.GetTransitionPosition()) * 0.3f,
                0f,
                this.GetScreenManager().GetPrimaryFont().MeasureString(prompt) * 0.5f,
                NetworkScoreComponent.ScaleFactor * 0.6f,
                SpriteEffects.None,
                0f,
                1
            );
        }

    }
    /// <summary>
    /// Storage selector callback. A null device, such as from a cancelled selection, frees control
    /// so any pad can start again. Otherwise the controlling player and device are handed to
    /// NetworkScoreComponent, and clearing waitingForStart starts the exitDelay countdown.
    /// </summary>
    protected void OnStorageSelected(IAsyncResult result)
    {
        if (result.IsCompleted)
        {
            selectorOpen = false;
            StorageDevice device = StorageDevice.EndShowSelector(result);
            if (device == null)
            {
                isSelectingStorage = false;
                controllingIndex = -1;
                return;
            }

            NetworkScoreComponent.ActivePlayerIndex = (PlayerIndex)controllingIndex;
            NetworkScoreComponent.Instance.SetStorageDevice(GetScreenManager().GetContent(), device);
			{
				AudioManager.ApplyGlobalVariables();
				waitingForStart = false;
			}
        }
    }
    /// <summary>
    /// The background screen is added on top while the main menu is inserted. Setting exitRequested
    /// makes Update exit this screen.
    /// </summary>
    private void ShowMainMenu()
    {
		{
			GetScreenManager().AddScreen(new BackgroundScreen());
			BackgroundScreen.IsFadingOut = false;
		}
        this.GetScreenManager().InsertScreen(new MainMenuScreen());
        exitRequested = true;
    }
    private void FinishLoading()
    {
        base.LoadContent();
    }
    /// <summary>
    /// Runs on the loader thread. Only two textures are loaded here; extraTexture is never assigned
    /// in this class.
    /// </summary>
    private void LoadTextures()
    {
        ContentManager content = this.GetScreenManager().GetContent();
        this.titleTexture = content.Load<Texture2D>
			(StringTable.Get(-1914060887));
        this.storageIconTexture = content.Load<Texture2D>(StringTable.Get(-1914060848));
        this.FinishLoading();
    }
}
/// <summary>
/// Builds the score list for display. Both branches return a list with exactly one group.
/// </summary>
internal struct SaveSlotFactory
{
    public static List<ScoreGroup> GetScoreGroups()
    {
        // Online access needs full mode and at least one signed-in gamer who is allowed online
        // sessions.
        bool canGoOnline = false;
        if (!NetworkScoreComponent.IsTrialMode)
        {
            foreach (Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer in
				Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers)
            {
                if (gamer.Privileges.AllowOnlineSessions)
                {
                    canGoOnline = true;
                }
            }
        }

        List<ScoreGroup> groups = new List<ScoreGroup>();
        if (canGoOnline)
        {
            // Fetches the record page with false and 10 as arguments.
            ScoreGroup page = NetworkScoreComponent.Instance.GetRecordPage(false, 10);
            groups.Add(page);
        }
        else
        {
            // Without online access, a titled group holds one entry with blank fields. Only its
            // player name is set, and it differs between trial and full mode.
            ScoreGroup placeholderGroup = new ScoreGroup();
            placeholderGroup.SetTitle(StringTable.Get(-1914060821));

            ScoreEntry entry = new ScoreEntry();
            entry.SetGamertag(string.Empty);
            entry.Rank = string.Empty;
            entry.Badge = string.Empty;
            entry.SetScoreText(string.Empty);
            if (NetworkScoreComponent.IsTrialMode)
            {
                entry.PlayerName = StringTable.Get(-1914061037);
            }
            else
            {
                entry.PlayerName = StringTable.Get(-1914060977);
            }

            placeholderGroup.Add(entry);
            groups.Add(placeholderGroup);
        }
        return groups;
    }
}
internal sealed partial class ParticleEmitterPool : List<TransitionSprite>
{
    /// <summary>
    /// Works like CollisionBurstPool for TransitionSprite: it reuses the first inactive sprite
    /// through SetStage, appends a new one when all are active, and never shrinks.
    /// </summary>
    public ParticleEmitterPool()
    {
    }
    public void Emit(EmitterSettings settings)
    {
        foreach (TransitionSprite sprite in this)
        {
            if (!sprite.IsActive)
            {
                sprite.SetStage(settings);
                return;
            }
        }
        base.Add(new TransitionSprite(settings));
    }
    /// <summary>
    /// Only active sprites are advanced and drawn, so recycled sprites stay idle until Emit
    /// restages them.
    /// </summary>
    public void Update(float elapsed)
    {
        foreach (TransitionSprite sprite in this)
        {
            if (sprite.IsActive)
            {
                sprite.Advance(elapsed);
            }
        }
    }
    public void Draw(float elapsed)
    {
        foreach (TransitionSprite sprite in this)
        {
            if (sprite.IsActive)
            {
                sprite.Draw(elapsed);
            }
        }
    }
}

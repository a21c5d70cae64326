/*
 * Animates a HUD banner through an appear phase and then a disappear phase by interpolating scale,
 * alpha, rotation, position and colour between three keyframes. LoadTextures must run before any
 * instance is built, because SetStage reads the shared static texture dictionary. SetStage resets
 * the timers and fills the keyframes for the banner kind. Advance is called each frame to move
 * progress and compute the current values, and Draw renders the texture and text from those
 * values. IsActive turns false once the disappear phase reaches its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedData;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework.Content;

/// <summary>
/// Visual components for a message banner.
/// </summary>
sealed class TransitionSprite
{
    /// <summary>
    /// The textures available for banners, keyed by banner id.
    /// </summary>
    static Dictionary<int, Texture2D> BannerTextures;

    // Variables for banner animation and timing
    public bool IsActive = true;
    /// <summary>
    /// Banner kind. Its integer value is also the key into BannerTextures.
    /// </summary>
    ParticleEmitterPool.EmitterSettings Id;
    /// <summary>
    /// True interpolates keyframes 0 to 1; false interpolates keyframes 1 to 2.
    /// </summary>
    bool Appearing = true;
    float AnimationSpeed;
    /// <summary>
    /// Runs from 0 to 1 within the current phase and is reset to 0 when a phase starts.
    /// </summary>
    float NormalizedAnimationProgress = 0.0f;
    /// <summary>
    /// Seconds to hold the fully shown banner before disappearing. It stays 0 for kinds the switch
    /// in SetStage does not list.
    /// </summary>
    float ActiveBannerTime = 0.0f;

    // Temporary variables for dynamic transition effects
    float[] InitialAlphaCoEfficient = new float[3];
    /// <summary>
    /// In each of these keyframe arrays, index 0 is the start of the appear phase, index 1 is fully
    /// shown, and index 2 is the end of the disappear phase.
    /// </summary>
    float[] InitialFontScale = new float[3];
    float[] InitialTextureScale = new float[3];
    float[] InitialRotation = new float[3];
    Vector2[] InitialPosition = new Vector2[3];
    Color[] InitialFontColor = new Color[3];
    Color[] InitialTextureColor = new Color[3];

    /* Current "online" variables for animation */
    float FontScale;
    /// <summary>
    /// Written by Advance each frame and read by Draw.
    /// </summary>
    float TextureScale;
    float AlphaCoEfficient;
    float Rotation;
    Vector2 Position = Vector2.Zero;
    Color FontColor = Color.White;
    Color TextureColor = Color.White;


    /// <summary>
    /// Shared by all banners. It must be set before Draw runs with non-empty Text.
    /// </summary>
    static public SpriteFont TextFont;
    /// <summary>
    /// SetStage clears this, and Draw skips the text when it is empty.
    /// </summary>
    string Text = String.Empty;
    /// <summary>
    /// -1 means no texture for this kind, and Draw then skips the texture.
    /// </summary>
    int TextureID = -1;

    /// <summary>
    /// Create and begin transition towards a new banner.
    /// </summary>
    /// <param name="Id"></param>
    public TransitionSprite(ParticleEmitterPool.EmitterSettings Id)
    {
        SetStage(Id);
    }

    /// <summary>
    /// Transition towards a new banner.
    /// </summary>
    /// <param name="Id"></param>
    public void SetStage(ParticleEmitterPool.EmitterSettings Id)
    {
        this.Id = Id;
        IsActive = true;
        NormalizedAnimationProgress = 0.0f;
        Appearing = true;
        ActiveBannerTime = 0.0f;
        Text = String.Empty;
        // BannerTextures is null until LoadTextures runs, so this line throws a
        // NullReferenceException if SetStage is called first.
        if (BannerTextures.ContainsKey((int)this.Id))
        {
            TextureID = (int)this.Id;
        }
        else
            TextureID = -1;
        // At speed 1, each phase lasts one second of elapsed time.
        AnimationSpeed = 1.0f;

        // The default keyframes fade in from zero alpha and scale to full, then fade out while
        // growing to twice the size.
        InitialAlphaCoEfficient[0] = 0.0f;
        InitialFontScale[0] = 0.0f;
        InitialTextureScale[0] = 0.0f;
        InitialRotation[0] = 0.0f;
        // All three positions default to the screen centre of the active camera.
        InitialPosition[0] = DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter;
        InitialFontColor[0] = Color.White;
        InitialTextureColor[0] = Color.White;

        InitialAlphaCoEfficient[1] = 1.0f;
        InitialFontScale[1] = 1.0f;
        InitialTextureScale[1] = 1.0f;
        InitialRotation[1] = 0.0f;
        InitialPosition[1] = DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter;
        InitialFontColor[1] = Color.White;
        InitialTextureColor[1] = Color.White;

        InitialAlphaCoEfficient[2] = 0.0f;
        InitialFontScale[2] = 2.0f;
        InitialTextureScale[2] = 2.0f;
        InitialRotation[2] = 0.0f;
        InitialPosition[2] = DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter;
        InitialFontColor[2] = Color.White;
        InitialTextureColor[2] = Color.White;

        // Per-kind overrides. Any kind not listed keeps the defaults above and a hold time of 0.
        switch (Id)
        {
            // Title grows from a black dot to full white size while turning 335 degrees, then
            // shrinks back. It is pinned at (950, 500) instead of the screen centre.
            case ParticleEmitterPool.EmitterSettings.Title:
                ActiveBannerTime = 1.0f;
                InitialTextureColor[0] = Color.Black;
                InitialTextureColor[1] = Color.White;
                InitialTextureColor[2] = Color.Black;
                InitialTextureScale[0] = 0.0f;
                InitialTextureScale[1] = 1.0f;
                InitialTextureScale[2] = 0.0f;
                InitialRotation[0] = MathHelper.ToRadians(0.0f);
                InitialRotation[1] = MathHelper.ToRadians(335.0f);
                InitialRotation[2] = MathHelper.ToRadians(0.0f);
                InitialPosition[0] = new Vector2(950f, 500f);
                InitialPosition[1] = new Vector2(950f, 500f);
                InitialPosition[2] = new Vector2(950f, 500f);
                break;
            case ParticleEmitterPool.EmitterSettings.Ready:
                ActiveBannerTime = 1.0f;
                InitialTextureColor[0] = Color.Black;
                InitialTextureColor[1] = Color.White;
                InitialTextureColor[2] = Color.Black;
                InitialTextureScale[0] = 0.0f;
                InitialTextureScale[1] = 1.0f;
                InitialTextureScale[2] = 0.0f;
                InitialRotation[0] = MathHelper.ToRadians(0.0f);
                InitialRotation[1] = MathHelper.ToRadians(335.0f);
                InitialRotation[2] = MathHelper.ToRadians(0.0f);
                InitialPosition[0] = new Vector2(950f, 500f);
                InitialPosition[1] = new Vector2(950f, 500f);
                InitialPosition[2] = new Vector2(950f, 500f);
                break;
            // Go holds three times longer than Ready and Title, and it keeps the screen-centre
            // positions.
            case ParticleEmitterPool.EmitterSettings.Go:
                ActiveBannerTime = 3.0f;
                InitialTextureColor[0] = Color.Black;
                InitialTextureColor[1] = Color.White;
                InitialTextureColor[2] = Color.Black;
                InitialTextureScale[0] = 0.0f;
                InitialTextureScale[1] = 1.0f;
                InitialTextureScale[2] = 0.0f;
                InitialRotation[0] = MathHelper.ToRadians(0.0f);
                InitialRotation[1] = MathHelper.ToRadians(335.0f);
                InitialRotation[2] = MathHelper.ToRadians(0.0f);
                break;
        }
    }

    /// <summary>
    /// Load content that needs to be loaded for banners.
    /// </summary>
    /// <param name="Content"></param>
    static public void LoadTextures(ContentManager Content)
    {
        // A new dictionary replaces any earlier one, so calling this again reloads all three
        // entries without duplicate-key errors.
        BannerTextures = new Dictionary<int, Texture2D>();
        BannerTextures.Add((int)ParticleEmitterPool.EmitterSettings.Go, Content.Load<Texture2D>(@"Textures\Banners\Banner_Go"));
        BannerTextures.Add((int)ParticleEmitterPool.EmitterSettings.Ready, Content.Load<Texture2D>(@"Textures\Banners\Banner_Ready"));
        BannerTextures.Add((int)ParticleEmitterPool.EmitterSettings.Title, Content.Load<Texture2D>(@"Textures\Banners\Banner_Title"));
    }

    /// <summary>
    /// After this, SetStage finds no keys and sets TextureID to -1, so banners staged later draw no
    /// texture.
    /// </summary>
    static public void ClearTextures()
    {
        BannerTextures.Clear();
    }

    /// <summary>
    /// Update internal data for updating visual state
    /// </summary>
    /// <param name="elapsedTime">Previous frametime to apply to internal timers of this element.</param>
    public void Advance(float elapsedTime)
    {
        // Progress rises by elapsedTime * AnimationSpeed and is clamped at 1, so with AnimationSpeed 1
        // each phase takes one second; at 60 fps it gains about 0.0167 per frame.
        NormalizedAnimationProgress = Math.Min(1.0f, NormalizedAnimationProgress + elapsedTime * AnimationSpeed);
        // Pick the keyframe pair for the current phase.
        int i1 = 0, i2 = 1;
        if (!Appearing)
        {
            i1 = 1;
            i2 = 2;
        }

        FontScale = MathHelper.Lerp(InitialFontScale[i1], InitialFontScale[i2], NormalizedAnimationProgress);
        TextureScale = MathHelper.Lerp(InitialTextureScale[i1], InitialTextureScale[i2], NormalizedAnimationProgress);
        AlphaCoEfficient = MathHelper.Lerp(InitialAlphaCoEfficient[i1], InitialAlphaCoEfficient[i2], NormalizedAnimationProgress);
        Rotation = MathHelper.Lerp(InitialRotation[i1], InitialRotation[i2], NormalizedAnimationProgress);

        Position = Vector2.Lerp(InitialPosition[i1], InitialPosition[i2], NormalizedAnimationProgress);
        // Multiplying a Color by a float scales all four channels. For example, at progress 0.5
        // with the default keyframes, appearing gives alpha 0.5 and scale 0.5, while disappearing
        // gives alpha 0.5 and scale 1.5.
        FontColor = Color.Lerp(InitialFontColor[i1], InitialFontColor[i2], NormalizedAnimationProgress) * AlphaCoEfficient;
        TextureColor = Color.Lerp(InitialTextureColor[i1], InitialTextureColor[i2], NormalizedAnimationProgress) * AlphaCoEfficient;

        // Exact comparison works because Math.Min clamps progress to exactly 1.0f.
        if (NormalizedAnimationProgress == 1)
        {
            // The hold timer only counts down once the phase is complete. For Ready, that means
            // about 1 s appearing, about 1 s holding, then 1 s disappearing.
            ActiveBannerTime -= elapsedTime;
            if (ActiveBannerTime < 0)
            {
                if (Appearing)
                {
                    // Return here so this frame does not also deactivate the banner. The hold time
                    // is not refilled, so it is already negative during the disappear phase, and
                    // IsActive turns false on the first frame that phase reaches progress 1.
                    NormalizedAnimationProgress = 0.0f;
                    Appearing = false;
                    return;
                }
                IsActive = false;
            }
        }
    }

    /// <summary>
    /// Draws banner (and font if exists) according to the current progression.
    /// </summary>
    /// <param name="ElapsedTime">Previous frametime to apply to internal timers of this element. To sync with Update() of the game</param>
    public void Draw(float ElapsedTime)
    {
        // The origin is the texture centre, so rotation and scale pivot around Position.
        if (TextureID >= 0)
            DrawingManager.DrawOnHudLayer(BannerTextures[TextureID], Position, null, TextureColor, Rotation, new Vector2(BannerTextures[TextureID].Width * 0.5f, BannerTextures[TextureID].Height * 0.5f), TextureScale, SpriteEffects.None, 0.0f);
        // The text is also centred on Position by using half its measured size as the origin, so
        // it turns and scales with the texture.
        if (Text.Length > 0)
            DrawingManager.DrawOnHudLayer(TextFont, Text, Position, FontColor, Rotation, TextFont.MeasureString(Text) * 0.5f, FontScale, SpriteEffects.None, 0.0f);
    }
}

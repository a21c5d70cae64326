/*
 * A single menu line. It holds a label and a Selected event, tracks a selection fade between 0 and
 * 1 in Update, and draws a border bubble with the label centred on it. When selected, it also
 * draws a pulsing icon to the left. The bubble textures and the icon source rectangle are static
 * and shared by every entry, so LoadTextures has to run before any entry is drawn. MenuScreen
 * drives Update and Draw each frame and raises Selected through OnSelectEntry.
 */
using System;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

public sealed class MenuEntry
{
    string text;
    /// <summary>
    /// Rises toward 1 while the entry is selected and falls toward 0 otherwise, at 4 per second, so
    /// a full fade takes a quarter of a second.
    /// </summary>
    float selectionFade;

    static Texture2D mBackBubble;
    static Texture2D mSelectBubble;
    static Rectangle mPlayButtonSource;

    /// <summary>
    /// Event raised when the menu entry is selected.
    /// </summary>
    EventHandler<PlayerEventArgs> Selected;
    /// <summary>
    /// Seconds summed across Draw calls; sets the phase of the icon pulse.
    /// </summary>
    float timer;

    /// <summary>
    /// Constructs a new menu entry with the specified text.
    /// </summary>
    public MenuEntry(string text)
    {
        this.text = text;
    }


    /// <summary>
    /// Gets the text of this menu entry.
    /// </summary>
    public string GetText()
    {
        return text;
    }

    public void SetText(string value)
    {
        text = value;
    }

    public void AddSelected(EventHandler<PlayerEventArgs> handler)
    {
        Selected += handler;
    }

    public void RemoveSelected(EventHandler<PlayerEventArgs> handler)
    {
        Selected -= handler;
    }


    /// <summary>
    /// Notifies the menu system that this entry is been selected.
    /// </summary>
    protected internal void OnSelectEntry(PlayerIndex playerIndex)
    {
        // If no handler is attached, selecting the entry does nothing.
        if (Selected != null)
            Selected(this, new PlayerEventArgs(playerIndex));
    }

    public static void LoadTextures(Microsoft.Xna.Framework.Content.ContentManager content)
    {
        mBackBubble = content.Load<Texture2D>("UI/World_border2_ia_inv");
        mSelectBubble = content.Load<Texture2D>("UI/World_border2_ia");

        // Source rectangle of the icon tile inside the shared material texture, which Draw uses as
        // the icon's texture.
        mPlayButtonSource = NetworkScoreComponent.DefaultMaterial.GetTileByName("Main0001").SourceRectangle;
    }

    public static void UnloadTextures()
    {
        mBackBubble = null;
        mSelectBubble = null;
    }

    /// <summary>
    /// Updates the menu entry.
    /// </summary>
    public void Update(MenuScreen screen, bool isSelected, float deltaSeconds)
    {
        // At 60 frames per second deltaSeconds is about 0.0167, so the fade moves about 0.067 per
        // frame and reaches 1 after roughly 15 frames.
        float fadeSpeed = deltaSeconds * 4.0f;

        if (isSelected)
            selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
        else
            selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
    }


    public void Draw(MenuScreen screen, Vector2 position, bool isSelected, float deltaSeconds)
    {
        timer += deltaSeconds;

        // Modify the alpha to fade text out during transitions.
        Color color = Color.Black;
        // The transition alpha is capped at 1 only for entries that have no handler attached.
        if (Selected == null)
            color *= Math.Min(1.0f, screen.GetTransitionAlpha());
        else
            color *= screen.GetTransitionAlpha();

        float bubbleScale = 1.0f;
        SpriteFont font = screen.GetScreenManager().GetPrimaryFont();
        // bubbleScale is still 1 at this point, so the label is always drawn at 0.7.
        float textScale = 0.7f * bubbleScale;

        if (isSelected)
        {
            DrawingManager.DrawOnHudLayer(
                mSelectBubble,
                position,
                null,
                Color.White * screen.GetTransitionAlpha(),
                0.0f,
                new Vector2(mBackBubble.Width * 0.5f, mBackBubble.Height * 0.5f),
                1.0f,
                SpriteEffects.None,
                0.0f,
                1);
        }
        else
        {
            DrawingManager.DrawOnHudLayer(
                mBackBubble,
                position,
                null,
                Color.White * screen.GetTransitionAlpha(),
                0.0f,
                new Vector2(mBackBubble.Width * 0.5f, mBackBubble.Height * 0.5f),
                1.0f,
                SpriteEffects.None,
                0.0f,
                1);
        }

        // Draw text, centered on the middle of each line.
        Vector2 origin = font.MeasureString(text) * 0.5f;
        DrawingManager.DrawOnHudLayer(font, text, position, color,
            0.0f, origin, textScale, SpriteEffects.None, 0.0f, 1);

        // Pulsate the size of the selected menu entry.
        float pulse = (float)Math.Sin(timer * 6.0f) + 1.0f;
        // pulse runs from 0 to 2, so a fully faded-in entry swings between scale 1.0 and 1.1, with
        // a period of 2π/6, about 1.05 seconds. Only the icon below uses this value.
        bubbleScale = 1.0f + pulse * 0.05f * selectionFade;

        if (!isSelected)
            return;

        // The icon sits 170 pixels, times ScaleFactor, to the left of the entry centre, and is
        // flipped horizontally.
        position.X = position.X - 170.0f * NetworkScoreComponent.ScaleFactor;

        DrawingManager.DrawOnHudLayer(
            NetworkScoreComponent.DefaultMaterial.Texture,
            position,
            mPlayButtonSource,
            Color.White,
            0.0f,
            new Vector2(mPlayButtonSource.Width * 0.5f, mPlayButtonSource.Height * 0.5f),
            bubbleScale,
            SpriteEffects.FlipHorizontally,
            0.0f,
            1);
    }

    /// <summary>
    /// Queries how much space this menu entry requires.
    /// </summary>
    public int GetHeight(MenuScreen screen)
    {
        // Two line spacings of the primary font, truncated to an int.
        return (int)((screen.GetScreenManager().GetPrimaryFont().LineSpacing * 2f));
    }


}

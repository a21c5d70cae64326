/*
 * A popup screen that shows a title and an optional body text over a darkened overlay and waits
 * for a confirm or back press. The constructors store the texts, the optional player index and the
 * one-button flag. LoadContent starts a worker thread that loads the background, measures both
 * texts to place them, and then runs the base loader. HandleInput turns a confirm or back press
 * into a call of the accepted or cancelled handlers and closes the screen. Draw renders the
 * background, the texts and, outside one-button mode, the two buttons, storing their centres in
 * fields.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using FloodedData;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using BombAvoiderData;
using System.Threading;
using Avoider;

public sealed class MessageBoxScreen : GameScreen
{
    #region Declarations

    Texture2D bgTex;
    Texture2D b_yes;

    /// <summary>
    /// When true, Draw shows only the b_yes texture over the background, with no texts or buttons;
    /// only the four-argument constructor sets it.
    /// </summary>
    bool isoneButtonMode = false;
    string textA;
    string textB;

    Vector2 bgSize;
    Vector2 textSizeA;
    Vector2 textSizeB;

    /// <summary>
    /// Both text origins are top-left draw positions worked out in LoadInThread from bgSize and the
    /// measured text sizes.
    /// </summary>
    Vector2 textOriginA = Vector2.Zero;
    Vector2 textOriginB = Vector2.Zero; // Used for drawing

    /// <summary>
    /// Draw writes the centres of the drawn buttons here each frame, in bgSize coordinates.
    /// </summary>
    Vector2 btn_noOrigin;
    Vector2 btn_yesOrigin;

    /// <summary>
    /// Scale used for both button sprites, not for their labels.
    /// </summary>
    float yesNoButtonFactor = 0.7f;

    // Used if the messageBox should determine which player has initiated the action.
    int playerIndexToGoTo;

    // Used Delegates
    EventHandler<PlayerEventArgs> YesClick;
    /// <summary>
    /// Either handler list may be null; HandleInput checks for that before invoking.
    /// </summary>
    EventHandler<PlayerEventArgs> NoClick;

    #endregion

    #region Initialization

    public MessageBoxScreen(string message, string message2)
    {
        // A literal backslash-n pair in the body becomes a real line break, but the title is kept
        // as given; a null body throws here.
        this.textB = message2.Replace(@"\n", "\n");
        this.textA = message;
        // A negative index makes HandleInput accept input from any player.
        playerIndexToGoTo = -1;

        SetIsPopup(true);

        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
    }


    public MessageBoxScreen(string message, string message2, int playerIndexToGoTo)
        : this(message, message2)
    {
        this.playerIndexToGoTo = playerIndexToGoTo;
    }

    public MessageBoxScreen(string message, string message2, int playerIndexToGoTo, bool oneButtonMode)
        : this(message, message2, playerIndexToGoTo)
    {
        this.isoneButtonMode = oneButtonMode;
    }

    #endregion


    //Delegation

    #region Események, delegáció

    private float lowerMessageSizeFactor = 0.7f;
    /// <summary>
    /// Static, so every message box draws its title at this scale, unlike the per-instance body
    /// factor above.
    /// </summary>
    private static float upperMessageSizeFactor = 1.0f;

    //Yes Click Delegate

    public void AddAccepted(EventHandler<PlayerEventArgs> handler)
    {
        // Lock-free add: read the current list, build a combined list, and publish it only if the
        // field still holds what was read; otherwise retry with the newer value so concurrent
        // changes are not lost. Adding the same handler twice makes it run twice.
        EventHandler<PlayerEventArgs> OldEventHandler;
        EventHandler<PlayerEventArgs> assumedOldEventHandler;
        OldEventHandler = this.YesClick;
        do
        {
            assumedOldEventHandler = OldEventHandler;
            EventHandler<PlayerEventArgs> newEventHandler =
                (EventHandler<PlayerEventArgs>)
                Delegate.Combine(assumedOldEventHandler, handler);
            OldEventHandler =
                System.Threading.Interlocked.CompareExchange<
                    EventHandler<PlayerEventArgs>>(
                    ref this.YesClick,
                    newEventHandler,
                    assumedOldEventHandler);
        } while ((object)OldEventHandler != (object)assumedOldEventHandler);
    }

    public void RemoveAccepted(EventHandler<PlayerEventArgs> handler)
    {
        // Same retry loop with Delegate.Remove, which drops the last matching entry; an absent
        // handler leaves the list unchanged, and removing the only one sets the field to null.
        EventHandler<PlayerEventArgs> OldEventHandler;
        EventHandler<PlayerEventArgs> assumedOldEventHandler;
        OldEventHandler = this.YesClick;
        do
        {
            assumedOldEventHandler = OldEventHandler;
            EventHandler<PlayerEventArgs> newEventHandler =
            (EventHandler<PlayerEventArgs>)Delegate.Remove(assumedOldEventHandler, handler);
            OldEventHandler =
            System.Threading.Interlocked.CompareExchange<EventHandler<PlayerEventArgs>>(ref this.YesClick, newEventHandler, assumedOldEventHandler);

        } while ((object)OldEventHandler != (object)assumedOldEventHandler);
    }

    //NoClick delegate

    public void AddCancelled(EventHandler<PlayerEventArgs> handler)
    {
        // Mirrors AddAccepted for the cancelled handlers in NoClick.
        EventHandler<PlayerEventArgs> OldEventHandler;
        EventHandler<PlayerEventArgs> assumedOldEventHandler;
        OldEventHandler = this.NoClick;
        do
        {
            assumedOldEventHandler = OldEventHandler;
            EventHandler<PlayerEventArgs> newEventHandler =
                (EventHandler<PlayerEventArgs>)
                Delegate.Combine(assumedOldEventHandler, handler);
            OldEventHandler =
                System.Threading.Interlocked.CompareExchange<
                    EventHandler<PlayerEventArgs>>(
                    ref this.NoClick,
                    newEventHandler,
                    assumedOldEventHandler);
        } while ((object)OldEventHandler != (object)assumedOldEventHandler);
    }

    public void RemoveCancelled(EventHandler<PlayerEventArgs> handler)
    {
        // Mirrors RemoveAccepted for NoClick.
        EventHandler<PlayerEventArgs> OldEventHandler;
        EventHandler<PlayerEventArgs> assumedOldEventHandler;
        OldEventHandler = this.NoClick;
        do
        {
            assumedOldEventHandler = OldEventHandler;
            EventHandler<PlayerEventArgs> newEventHandler =
            (EventHandler<PlayerEventArgs>)Delegate.Remove(assumedOldEventHandler, handler);
            OldEventHandler =
            System.Threading.Interlocked.CompareExchange<EventHandler<PlayerEventArgs>>(ref this.NoClick, newEventHandler, assumedOldEventHandler);

        } while ((object)OldEventHandler != (object)assumedOldEventHandler);
    }
    #endregion

    #region Load and Unload

    public override void LoadContent()
    {
        // LoadContent returns at once; textures, layout and base.LoadContent all happen later on
        // the new thread.
        new Thread(LoadInThread).Start();                        
    }

    public override void UnloadContent()
    {
        bgTex = null;
        b_yes = null;

        base.UnloadContent();
    }

    private void Load()
    {
        base.LoadContent();
    }

    private void LoadInThread()
    {
        bgTex = GetScreenManager().GetContent().Load<Texture2D>(@"Menu\GayBg");
        // Everything on this screen is centred inside the viewport size of Cameras[4].
        bgSize = new Vector2(DrawingManager.Cameras[4].ViewPortSize.X,
                             DrawingManager.Cameras[4].ViewPortSize.Y);

        textSizeA = GetScreenManager().GetPrimaryFont().MeasureString(textA) * upperMessageSizeFactor;
        textSizeB = GetScreenManager().GetPrimaryFont().MeasureString(textB) * lowerMessageSizeFactor;

        // Example with bgSize 1280x720 and a 400x40 title: with no body the title starts at (440,
        // 340); with a body it moves up 100 to (440, 240), and the body starts at Y = 340 - 100 +
        // 45 = 285, centred on its own width.
        if (textB.Length < 1)
        {
            textOriginA = (bgSize - textSizeA) / 2;
        }
        else
        {
            textOriginA = (bgSize - textSizeA) / 2 - new Vector2(0, 100);
            textOriginB = (bgSize - new Vector2(textSizeB.X, textSizeA.Y)) / 2 - new Vector2(0, 100) + new Vector2(0, textSizeA.Y + 5);
        }

        if (isoneButtonMode)
        {
            b_yes = GetScreenManager().GetContent().Load<Texture2D>(@"Menu\GayYesText");
            // Pushes the title down by 40% of the yes texture height, e.g. 40 pixels for a
            // 100-pixel texture.
            textOriginA.Y += b_yes.Height * 0.4f;
        }

        // The base loader runs only after the layout above is computed, on the same worker thread.
        Load();
    }

    #endregion

    #region ProcessInput

    public override void HandleInput(InputState input)
    {
        // Check for menu responses
        bool yes = false;
        bool no = false;

        // With a player index, only that player's confirm and back count.
        if (playerIndexToGoTo >= 0)
        {
            if (input.ConfirmPressed((PlayerIndex)playerIndexToGoTo))
            {
                yes = true;
            }

            if (input.BackPressed((PlayerIndex)playerIndexToGoTo))
            {
                no = true;
            }
        }
        else
        {
            if (input.ConfirmPressed())
            {
                yes = true;
            }

            if (input.BackPressed())
            {
                no = true;
            }
        }
        // Confirm is checked first, so if both are pressed in one frame only the accepted handlers
        // run; handlers run before ExitScreen starts the transition off.
        if (yes)
        {
            if (YesClick != null)
                YesClick(this, new PlayerEventArgs((PlayerIndex)playerIndexToGoTo));

            ExitScreen();
        }
        else if (no)
        {
            if (NoClick != null)
                NoClick(this, new PlayerEventArgs((PlayerIndex)playerIndexToGoTo));

            ExitScreen();
        }
    }

    #endregion


    public override void Draw(float gameTime)
    {
        // The overlay darkens with the transition, up to 0.9 when fully on.
        GetScreenManager().DrawFadeOverlay(GetTransitionAlpha() * 0.9f, 1);

        Color color = Color.White * GetTransitionAlpha();


        // The background is centred in bgSize, and its top-left corner is the reference for the
        // buttons below.
        DrawingManager.DrawOnHudLayer(bgTex,
            new Vector2((bgSize.X - bgTex.Width) / 2f, (bgSize.Y - bgTex.Height) / 2f), color, 1);

        if (isoneButtonMode)
        {
            // The origin sits at 90% of the texture height and is placed 35% of that height below
            // the centre, so the texture spans from 0.55 heights above the centre to 0.45 below
            // it.
            DrawingManager.DrawOnHudLayer(b_yes,
                new Vector2(bgSize.X / 2f, bgSize.Y / 2f + b_yes.Height * 0.35f), null, color,
                0, new Vector2(b_yes.Width * 0.5f, b_yes.Height * 0.9f),
                1.0f, SpriteEffects.None, 0, 1);
        }
        else
        {
            // An empty title is skipped, but its measured size still shaped the body position.
            if (textA.Length > 0)
            {
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), textA,
                    textOriginA, Color.Black * GetTransitionAlpha(),
                    0, Vector2.Zero,
                    upperMessageSizeFactor, SpriteEffects.None, 0, 1);
            }

            // Measured again every frame; after a shrink the scaled height equals 270, so the test
            // fails and the factor stays put, meaning it can only go down.
            if (GetScreenManager().GetPrimaryFont().MeasureString(textB).Y * lowerMessageSizeFactor > 270)
            {
                // The factor belongs to this box, so a shrink here does not carry over to later
                // message boxes. For example, a body 540 high at 0.7 scales to 378, which is over
                // 270, so the factor becomes 270 / 540 = 0.5.
                lowerMessageSizeFactor = 270 / GetScreenManager().GetPrimaryFont().MeasureString(textB).Y;
            }


            if (textB.Length > 0)
            {
                DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), textB,
                    textOriginB, Color.Black * GetTransitionAlpha(),
                    0, Vector2.Zero,
                    lowerMessageSizeFactor, SpriteEffects.None, 0, 1);
            }
        }

        // The buttons and their labels are drawn only outside one-button mode.
        if(!isoneButtonMode)
        {
        // This local hides the field of the same name and starts at the background's top-left
        // corner.
        Vector2 btn_yesOrigin = new Vector2((bgSize.X - bgTex.Width) / 2f,
                                                 (bgSize.Y - bgTex.Height) / 2f);

        // YES BUTTON

        if (YesClick != null)
        {
            // The button is centred 100 right and 290 down from the corner; the label starts 43
            // further right and 3 higher, vertically centred on that point.
            btn_yesOrigin.X += 100;
            btn_yesOrigin.Y += 290;

            this.btn_yesOrigin = btn_yesOrigin;

            DrawingManager.DrawOnHudLayer(GetScreenManager().ButtonTexture,
                btn_yesOrigin, null, color, 0, new Vector2(GetScreenManager().ButtonTexture.Width * 0.5f, GetScreenManager().ButtonTexture.Height*0.5f),
                yesNoButtonFactor, SpriteEffects.None, 0, 1);

            btn_yesOrigin.X += 43;
            btn_yesOrigin.Y -= 3;

            DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), "Igen",
                btn_yesOrigin, Color.Black * GetTransitionAlpha(),
                0, new Vector2(0, GetScreenManager().GetPrimaryFont().MeasureString("Igen").Y * 0.5f),
                1.0f, SpriteEffects.None, 0, 1);
        }
        else
        {
            // The same total offset (143, 287) is applied without drawing, so the no button keeps
            // its place whether or not yes is shown.
            btn_yesOrigin.X += 100;
            btn_yesOrigin.Y += 290;
            btn_yesOrigin.X += 43;
            btn_yesOrigin.Y -= 3;
        }



        // NO BUTTON

        btn_yesOrigin.X += 350;
        // The no button centre ends at corner + (493, 290), level with the yes centre and 393 to
        // its right.
        btn_yesOrigin.Y += 3;

            // Stores the no button centre in the field, not in the hidden local.
            this.btn_noOrigin = btn_yesOrigin;

        // The no button uses IconTexture and is drawn even when no cancelled handler is
        // registered.
        DrawingManager.DrawOnHudLayer(GetScreenManager().IconTexture,
            btn_yesOrigin, null, color, 0, new Vector2(GetScreenManager().IconTexture.Width * 0.5f, GetScreenManager().IconTexture.Height * 0.5f),
            yesNoButtonFactor, SpriteEffects.None, 0, 1);

        // The label offset matches the yes label so both captions line up.
        btn_yesOrigin.X += 43;
        btn_yesOrigin.Y -= 3;

        DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), "Nem",
            btn_yesOrigin, Color.Black * GetTransitionAlpha(),
            0, new Vector2(0, GetScreenManager().GetPrimaryFont().MeasureString("Nem").Y * 0.5f),
            1.0f, SpriteEffects.None, 0, 1);
        }

    }
}

/*
 * Shows a looping, vertically scrolling list of credit lines beside a logo and caption, fading
 * lines in and out near the top and bottom of the screen. Update moves a shared scroll offset
 * upward and wraps it once the whole list has passed. Draw lays out one line per 40 scaled pixels
 * from that offset, and the Back action exits the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine;
using FloodedRenderEngine.TileEngine;
using FloodedRenderEngine.Drawing;

namespace Avoider
{
    sealed class CreditsScreen : GameScreen
    {
        private List<string> _Credits;

        public CreditsScreen()
            : base()
        {
            SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
            SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
            // The field is static, so this start position is shared by every instance and set
            // afresh each time the screen is constructed.
            _CreditPosition = NetworkScoreComponent.BackBufferSize.Y * 0.85f;
        }

        /// <summary>
        /// The static initializer runs once, before any constructor; the constructor then
        /// overwrites the value.
        /// </summary>
        private static float _CreditPosition = NetworkScoreComponent.BackBufferSize.Y;

        public override void LoadContent()
        {
            _Credits = new List<string>();

            _Credits.Add("CREDITS");            
            _Credits.Add(string.Empty);
            _Credits.Add("Produced By");
            _Credits.Add("Example Studios");
            _Credits.Add(string.Empty);
            _Credits.Add("Created By");
            _Credits.Add("Alex Carter and Sam Porter");
            _Credits.Add(string.Empty);
            _Credits.Add("Programming");
            _Credits.Add("Sam Porter");
            _Credits.Add("Alex Carter");
            _Credits.Add(string.Empty);
            _Credits.Add("Production/Management");
            _Credits.Add("Sam Porter");
            _Credits.Add("Jordan Lee");
            _Credits.Add("Casey Morgan");

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void HandleInput(InputState Input)
        {
            if (Input.BackPressed(NetworkScoreComponent.ActivePlayerIndex))
                this.ExitScreen();

            base.HandleInput(Input);
        }

        public override void Update(float timeDelta, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(timeDelta, otherScreenHasFocus, coveredByOtherScreen);

            // Scrolls up by 100 scaled pixels per second.
            _CreditPosition -= timeDelta * (100.0f * NetworkScoreComponent.ScaleX);

            int TotalCredits = _Credits.Count;

            // Wraps once the last line has cleared the top, then restarts the list at the bottom
            // edge. With the 16 lines listed and a ScaleX of 1, that happens at -640.
            if (_CreditPosition < -(TotalCredits * (40.0f * NetworkScoreComponent.ScaleX)))
                _CreditPosition = NetworkScoreComponent.BackBufferSize.Y;
        }

        public override void Draw(float timeDelta)
        {
            base.Draw(timeDelta);

            Vector2 Center = Vector2.Zero;

            //ofset the credits, so they don't overlap the options text
            float Scale = 0.65f * NetworkScoreComponent.ScaleFactor;
            Vector2 CreditPosition = new Vector2((300.0f * NetworkScoreComponent.ScaleFactor) + Center.X, _CreditPosition + Center.Y);

            for (int i = 0; i < _Credits.Count; i++)
            {
                // Lines outside the screen are skipped but still advance the cursor, so later
                // lines keep their spacing.
                if (CreditPosition.Y < -40.0f * NetworkScoreComponent.ScaleX || CreditPosition.Y > NetworkScoreComponent.BackBufferSize.Y)
                {
                    CreditPosition.Y += (40.0f * NetworkScoreComponent.ScaleX);
                    continue;
                }

                //scale-fade text by its position on the screen...
                float StartY = 260.0f * NetworkScoreComponent.ScaleY;
                float MiddleY = 820.0f * NetworkScoreComponent.ScaleY;
                float FadeRange = 40.0f * NetworkScoreComponent.ScaleY;

                float Alpha;

                // This is the fade band near the top. With a ScaleY of 1, alpha is (y - 220) / 40,
                // so y = 240 gives 0.5 and a y of 220 or less gives 0.
                if((CreditPosition.Y - Center.Y) < StartY)
                {
                    float Difference = (CreditPosition.Y - Center.Y) - (StartY - FadeRange);

                    Alpha = Math.Max(0.0f, Difference / FadeRange);
                }

                else if ((CreditPosition.Y - Center.Y) > MiddleY)
                {

                    // This is the mirror band near the bottom. Alpha is (860 - y) / 40, so y = 840
                    // gives 0.5 and a y of 860 or more gives 0.
                    float Difference = (MiddleY + FadeRange) - (CreditPosition.Y - Center.Y);

                    Alpha = Math.Max(0.0f, Difference / FadeRange);
                }

                else
                {
                    Alpha = 1.0f;
                }

                string s = _Credits[i];

                // Blank entries are spacers: nothing is drawn, but the cursor still advances.
                if(s != string.Empty)
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), _Credits[i], CreditPosition, Color.White * Alpha * GetTransitionAlpha(), 0.0f, Vector2.Zero, Scale, SpriteEffects.None, 0.0f, 1);

                CreditPosition.Y += 40.0f * NetworkScoreComponent.ScaleX;
            }

            Vector2 AvoiderLogoPosition = new Vector2(150, NetworkScoreComponent.BackBufferSize.Y - 100);
            DrawingManager.DrawOnHudLayer(GetScreenManager().LogoTexture, AvoiderLogoPosition, null, Color.White * GetTransitionAlpha(), 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f, 1);
            string LocationOn = "LOCATED ON STEAM";
            // Moves the caption past the logo, which is drawn at half scale, plus a 10-pixel gap.
            AvoiderLogoPosition.X += (GetScreenManager().LogoTexture.Width * 0.5f) + 10;
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetPrimaryFont(), LocationOn, AvoiderLogoPosition, new Color(150,189,39) * GetTransitionAlpha(), 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f, 1);
        }
    }
}

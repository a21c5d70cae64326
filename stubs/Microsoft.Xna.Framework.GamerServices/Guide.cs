// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.Guide: nothing is ever shown, every
// call completes at once, and the game stays an unpaid trial unless a test sets IsTrialMode.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        // The game only reads this; only a test sets it.
        public static bool IsTrialMode { get; set; } = true;

        public static bool IsVisible => false;

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            SignedInGamer.SignIn();
        }

        // Buys nothing.
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
        }
    }
}

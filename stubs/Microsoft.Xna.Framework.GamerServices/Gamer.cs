// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices gamers: one local profile, signed in
// on PlayerIndex.One and to LIVE with every privilege allowed, so the game's online paths run.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public string Gamertag { get; }

        public static SignedInGamerCollection SignedInGamers => SignedInGamer.Collection;
    }

    public sealed class SignedInGamer : Gamer
    {
        static readonly SignedInGamer profile = new SignedInGamer();
        static readonly List<SignedInGamer> signedIn = new List<SignedInGamer> { profile };
        internal static readonly SignedInGamerCollection Collection = new SignedInGamerCollection(signedIn);

        SignedInGamer()
            : base("Player1")
        {
        }

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        /// <summary>
        /// This is always PlayerIndex.One, where XNA reports the controller the profile signed in
        /// on.
        /// </summary>
        public PlayerIndex PlayerIndex => PlayerIndex.One;

        public bool IsSignedInToLive => true;

        /// <summary>
        /// The privileges never change, so every online, purchase and communication check passes,
        /// where XNA reflects the account's own settings.
        /// </summary>
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();

        // Test hook: signs the profile out and raises SignedOut.
        public void SignOut()
        {
            if (signedIn.Remove(this))
            {
                SignedOut?.Invoke(null, new SignedOutEventArgs(this));
            }
        }

        internal static void SignIn()
        {
            if (signedIn.Count == 0)
            {
                signedIn.Add(profile);
            }
        }
    }

    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> list)
            : base(list)
        {
        }

        // Null when nobody is signed in on that index.
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }

                return null;
            }
        }
    }

    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowOnlineSessions => true;

        public bool AllowPurchaseContent => true;

        public GamerPrivilegeSetting AllowCommunication => GamerPrivilegeSetting.Everyone;
    }

    public enum GamerPrivilegeSetting
    {
        Blocked,
        Everyone
    }

    public sealed class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; }
    }
}

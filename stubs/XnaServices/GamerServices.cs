// Stand-in: XNA's GamerServices (sign-in, gamer profiles, the Guide) has no MonoGame counterpart.
// It holds one signed-in local gamer, named after the desktop user; ShowSignIn shows nothing.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class Gamer
    {
        static readonly ReadOnlyCollection<SignedInGamer> _signedIn =
            new ReadOnlyCollection<SignedInGamer>(new SignedInGamer[] { new SignedInGamer(Environment.UserName) });

        public string Gamertag { get; private set; }

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static ReadOnlyCollection<SignedInGamer> SignedInGamers
        {
            get { return _signedIn; }
        }
    }

    public class SignedInGamer : Gamer
    {
        readonly GamerProfile _profile = new GamerProfile();

        internal SignedInGamer(string gamertag)
            : base(gamertag)
        {
        }

        public GamerProfile GetProfile()
        {
            return _profile;
        }
    }

    public class GamerProfile
    {
    }

    public static class Guide
    {
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }
    }
}

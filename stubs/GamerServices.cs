// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE: profile sign-in, the Guide's
// message box and keyboard, the marketplace and trial mode), which MonoGame does not have.
// Not a rebuild of Xbox LIVE: one local profile, named after this computer's user account, is
// signed in by ShowSignIn; it is not on LIVE and may not purchase. The game stays in trial mode.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class SignedInGamer
    {
        public string Gamertag;
        public bool IsSignedInToLive { get { return false; } }
        public GamerPrivileges Privileges = new GamerPrivileges();
    }

    public class SignedInGamerCollection
    {
        internal SignedInGamer Local_Profile;

        public SignedInGamer this[PlayerIndex index] { get { return Local_Profile; } }
    }

    public static class Gamer
    {
        public static SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
    }

    public static class Guide
    {
        public static bool IsVisible { get { return false; } }

        public static bool IsTrialMode { get { return true; } }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers.Local_Profile == null) Gamer.SignedInGamers.Local_Profile = new SignedInGamer() { Gamertag = Environment.UserName };
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text + " [" + string.Join("] [", buttons) + "]");
            return Task.FromResult<int?>(0);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<int?>)result).Result;
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            return Task.FromResult(defaultText);
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Task.FromResult(new StorageDevice());
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }
    }
}

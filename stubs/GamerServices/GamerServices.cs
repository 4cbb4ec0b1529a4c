/*
 * STAND-IN for Xbox LIVE's GamerServices (sign-in, Guide message boxes, marketplace), which
 * MonoGame does not have. Only the members the game calls are here. A sign-in makes a local,
 * offline profile; a message box is written to the console and closes at once; the game always
 * runs as an unpaid trial.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public static class Guide
    {
        // Unpaid: nothing in the program changes this.
        static bool isTrialMode = true;

        public static bool IsTrialMode
        {
            get { return isTrialMode; }
        }

        /// <summary>
        /// No guide window is ever left open: sign-in and message boxes finish when called.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Signs in a local profile on player one's controller.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (paneCount > 0 && Gamer.SignedInGamers[PlayerIndex.One] == null)
            {
                Gamer.SignedInGamers.Add(new SignedInGamer(PlayerIndex.One));
            }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: purchases are not available here.");
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton,
            MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return null;
        }
    }

    public class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
    }

    public class SignedInGamerCollection : List<SignedInGamer>
    {
        public SignedInGamer this[PlayerIndex index]
        {
            get { return Find(g => g.PlayerIndex == index); }
        }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }

        /// <summary>
        /// Local profiles are never on LIVE.
        /// </summary>
        public bool IsSignedInToLive
        {
            get { return false; }
        }

        /// <summary>
        /// Signs this profile out, as the dashboard would, and raises SignedOut.
        /// </summary>
        public void SignOut()
        {
            SignedInGamers.Remove(this);
            if (SignedOut != null)
            {
                SignedOut(null, new SignedOutEventArgs(this));
            }
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }
}

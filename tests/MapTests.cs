/*
 * Tests the title map by running scripted play through GameDriver.Run. Each script is an iterator
 * that yields waits, input steps and nested scripts, and checks the game's state between them.
 * Private fields are read and written by name through the driver's Get and Set. Trial covers the
 * purchase message from the menu and from the trial door. Rolling covers the stick, the wall and
 * the camera zoom, Shop the buying, levelling and style rules, and Portals the level loading;
 * SelectItem and Buy are sub-scripts that Shop yields to drive the store cursor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using HeightmapCollision;
using VirtualPad;

namespace HeightmapCollision.Tests
{
    /// <summary>
    /// The title map: the trial, rolling and zooming, the shop and the portals.
    /// </summary>
    public class MapTests
    {
        static void SetTrialMode(bool trial)
        {
            // Writes the non-public static field isTrialMode by reflection; if the field isn't
            // found, GetField returns null and SetValue throws, failing the test.
            typeof(Guide).GetField("isTrialMode", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, trial);
        }

        [Fact]
        public void TheTrialShowsThePurchaseMessageFromTheMenuAndTheTrialDoor()
        {
            GameDriver.Run(Trial);
        }

        static IEnumerable<object> Trial(GameDriver d)
        {
            yield return d.ToTitleMenu();
            Menu menu = d.Get<Dictionary<HeightmapCollisionGame.MenuState, Menu>>("m_Menus")[HeightmapCollisionGame.MenuState.Title];
            // Choose(3) picks the fourth title entry, Purchase, which in trial mode writes the
            // trial message to the captured output.
            yield return d.Choose(3);
            Assert.Contains("Trial Mode", GameDriver.Output.ToString());

            // Paid, the menu drops its Purchase entry.
            SetTrialMode(false);
            // Two frames later the menu is expected to have rebuilt to three entries, with the
            // cursor back on the first one, New Game.
            yield return 2;
            Assert.Equal(3, menu.m_Entries.Count);
            Assert.Equal(0, menu.m_CurActive);
            // Trial mode is switched back on so the trial door below still acts as a trial door.
            SetTrialMode(true);

            yield return d.ToNewGame();
            // Clearing the output makes the next Contains match only a message written by the
            // door, not the one left over from the menu.
            GameDriver.Output.GetStringBuilder().Clear();
            // The trial door covers X 50 to 102 and Z 217 to 267.
            d.PlaceBall(new Vector3(76, 5, 190));
            // X 76 lies inside the door's span; one second of stick Y -1 rolls the ball from Z 190
            // toward the door, and the range check requires it to end short of the door's edge at
            // 217.
            yield return d.Roll(0, -1, 1.0);
            Assert.InRange(d.Game.Player.Position.Z, 190, 217);
            Assert.Contains("Trial Mode", GameDriver.Output.ToString());
        }

        [Fact]
        public void TheBallRollsByTheStickStopsAtTheWallAndZoomsWithinMaxZoom()
        {
            GameDriver.Run(Rolling);
        }

        static IEnumerable<object> Rolling(GameDriver d)
        {
            yield return d.ToNewGame();
            PlayerBall ball = d.Game.Player;
            d.PlaceBall(new Vector3(0, 5, -220));
            // A stick X of 1 for 0.3 seconds must carry the ball past X 20, while Z stays at -220
            // to one decimal place.
            yield return d.Roll(1, 0, 0.3);
            Assert.True(ball.Position.X > 20, "rolled right: " + ball.Position);
            Assert.Equal(-220, ball.Position.Z, 1);

            // The heightmap's wall stops it.
            yield return d.Roll(1, 0, 2.5);
            // x is kept so that the next half-second push can show the ball doesn't move past
            // where the wall stopped it.
            float x = ball.Position.X;
            Assert.InRange(x, 250, 300);
            yield return d.Roll(1, 0, 0.5);
            Assert.Equal(x, ball.Position.X);

            // The right stick zooms, between 0 and MaxZoom (0.5 at zoom level 1, 1 at level 5).
            d.Pad.SetAxis(VirtualController.RightY, -1);
            // Each zoom bound is first waited for, then the stick is held 0.3 seconds more, so the
            // asserts show m_CamT is clamped at the bound rather than passing through it.
            yield return (Func<bool>)(() => d.Get<float>("m_CamT") == 0);
            yield return 0.3;
            Assert.Equal(0f, d.Get<float>("m_CamT"));
            d.Pad.SetAxis(VirtualController.RightY, 1);
            yield return (Func<bool>)(() => d.Get<float>("m_CamT") == 0.5f);
            yield return 0.3;
            Assert.Equal(0.5f, d.Get<float>("m_CamT"));
            // Raising ZoomLevel to 5 while the stick is still held up lifts the upper bound, so
            // m_CamT climbs from 0.5 to 1.
            d.Game.ZoomLevel = 5;
            yield return (Func<bool>)(() => d.Get<float>("m_CamT") == 1);
            yield return 0.3;
            Assert.Equal(1f, d.Get<float>("m_CamT"));

            // A key steering the idle stick turns it once, not on every frame it is held.
            EldaZa.Controller.Stick stick = HeightmapCollisionGame.m_Controller.LStick;
            GameDriver.SetKey(Keys.A, true);
            // ChangedDir must be true on the first frame the stick has a value, and false two
            // frames later while the key is still down.
            yield return (Func<bool>)(() => stick.HasValue);
            Assert.True(stick.ChangedDir);
            yield return 2;
            Assert.False(stick.ChangedDir);
            GameDriver.SetKey(Keys.A, false);
        }

        /// <summary>
        /// Moves the shop's cursor with the D-pad to the item.
        /// </summary>
        static IEnumerable<object> SelectItem(GameDriver d, int item)
        {
            // The loop re-reads m_CurItem after every move, and row is the index divided by five.
            // The cursor goes down while its row differs from the target's and right once they
            // match. For example, from 0 to 8 it presses down while on row 0, then right along row
            // 1 until the index reads 8.
            while (d.Get<int>("m_CurItem") != item)
            {
                int row = d.Get<int>("m_CurItem") / 5;
                yield return d.Move(row != item / 5 ? VirtualController.DPadDown : VirtualController.DPadRight);
            }
        }

        static IEnumerable<object> Buy(GameDriver d, int item)
        {
            // Yielding the nested script finishes the whole cursor walk before A is pressed.
            yield return SelectItem(d, item);
            yield return d.Press(VirtualController.A);
        }

        [Fact]
        public void TheShopSellsWearsLevelsAndSwitchesStyles()
        {
            GameDriver.Run(Shop);
        }

        static IEnumerable<object> Shop(GameDriver d)
        {
            yield return d.ToNewGame();
            HeightmapCollisionGame game = d.Game;
            ShopItem[] items = game.ShopItems;
            game.Player.Coins = 1000;
            // In front of the counter.
            d.PlaceBall(new Vector3(-78, 5, -135));
            yield return 0.2;
            yield return d.Press(VirtualController.A);
            Assert.Equal(HeightmapCollisionGame.MenuState.Store, game.m_MenuState);

            // A suit: bought, then worn.
            yield return Buy(d, 0);
            Assert.True(items[0].m_Purchased);
            // 1000 falling to 950 means item 0 cost 50; buying a suit also puts it on, so both the
            // suit index and the ball's texture change.
            Assert.Equal(950, game.Player.Coins);
            Assert.Equal(0, game.m_CurrentSuit);
            Assert.Same(items[0].m_Suit, game.Player.Texture);

            // The Shop Keep Suit wins a quarter off.
            yield return Buy(d, 3);
            // 950 falling to 850 means item 3 cost 100; it becomes the current suit, and item 7's
            // price is then checked with the discount applied.
            Assert.Equal(850, game.Player.Coins);
            Assert.Equal(3, game.m_CurrentSuit);
            Assert.Equal(262, items[7].Price);

            // Not enough coins.
            game.Player.Coins = 10;
            // With only 10 coins, item 11 stays unbought and no coins are taken.
            yield return Buy(d, 11);
            Assert.False(items[11].m_Purchased);
            Assert.Equal(10, game.Player.Coins);
            Assert.StartsWith("Sorry, you don't have enough money", d.Get<string>("m_ShopSpeech"));

            // A levelled item goes up a level and costs more; at level 5 it is sold out.
            game.Player.Coins = 5000;
            yield return Buy(d, 8);
            // Buying item 8 raises SpeedBoostLevel from 1 to 2 for 75 coins. It stays unpurchased
            // so it can be bought again, and its next price is 225.
            Assert.Equal(2, game.Player.SpeedBoostLevel);
            Assert.Equal(5000 - 75, game.Player.Coins);
            Assert.False(items[8].m_Purchased);
            Assert.Equal(225, items[8].Price);
            // A key held over several frames buys once.
            GameDriver.SetKey(Keys.Space, true);
            yield return 5;
            GameDriver.SetKey(Keys.Space, false);
            yield return 2;
            Assert.Equal(3, game.Player.SpeedBoostLevel);
            // Setting the level to 4 lets a single press reach the top level, 5, where m_Purchased
            // turns true.
            game.Player.SpeedBoostLevel = 4;
            yield return d.Press(VirtualController.A);
            Assert.Equal(5, game.Player.SpeedBoostLevel);
            Assert.True(items[8].m_Purchased);

            // The style keys: Normal is owned; Neo is locked until the ending unlocks it.
            yield return Buy(d, 13);
            Assert.StartsWith("Sorry, that item is not available yet", d.Get<string>("m_ShopSpeech"));
            Assert.Equal(1, d.Get<int>("bloomSettingsIndex"));
            d.Set("m_StyleUnlocked_Neo", true);
            // The cursor is still on item 13 after the unlock flag is set, so a bare A press
            // applies preset 2. Buy(d, 12) then returns to preset 1.
            yield return d.Press(VirtualController.A);
            Assert.Same(BloomPostprocess.BloomSettings.PresetSettings[2], d.Get<BloomPostprocess.BloomComponent>("bloom").Settings);
            yield return Buy(d, 12);
            Assert.Same(BloomPostprocess.BloomSettings.PresetSettings[1], d.Get<BloomPostprocess.BloomComponent>("bloom").Settings);

            // Leaving saves and banks the coins.
            int coins = game.Player.Coins;
            yield return d.Press(VirtualController.B);
            Assert.Equal(HeightmapCollisionGame.MenuState.None, game.m_MenuState);
            Assert.Equal(coins, game.m_LastCoinCount);
            string[] saved = File.ReadAllLines(GameDriver.SaveFile(d.SaveFolder));
            Assert.Equal(coins.ToString(), saved[0]);
            Assert.StartsWith("True|False|False|True|True|", saved[2]);
            Assert.Equal("3", saved[6]);
        }

        [Fact]
        public void PortalsLoadTheirLevelsAndACleardOneWaitsForA()
        {
            GameDriver.Run(Portals);
        }

        static IEnumerable<object> Portals(GameDriver d)
        {
            yield return d.ToNewGame();
            HeightmapCollisionGame game = d.Game;
            // Level01's portal stands at (200, 5, -100): touching it loads the level, and the
            // coins picked up on the title map go along.
            game.Player.Coins = 25;
            d.PlaceBall(new Vector3(140, 5, -100));
            // Starting at X 140, half a second of stick X 1 carries the ball to the portal at X
            // 200, and the script then waits until Level01 is current.
            yield return d.Roll(1, 0, 0.5);
            yield return (Func<bool>)(() => game.CurrentLevel.Name == "Level01");
            Assert.Equal(25, game.Player.Coins);
            Assert.Same(d.Get<Song>("m_LevelSong_Bubbly"), MediaPlayer.Queue.ActiveSong);

            // Level03 cleared: its portal shows the level's stars and waits for A.
            d.Get<List<string>>("m_ClearedLevels").Add("Level03");
            yield return d.LoadLevel("Title");
            Assert.Same(d.Get<Song>("m_MainSong"), MediaPlayer.Queue.ActiveSong);
            int starsPossible = 0;
            string tip = "";
            // The star count and tip are copied inside the draw callback, so the asserts see what
            // the last drawn frame used.
            d.OnDraw = () =>
            {
                starsPossible = game.m_StarInfoNumPossible;
                tip = game.TipString;
            };
            d.PlaceBall(new Vector3(200, 5, 80));
            yield return 1.0;
            // A second on the cleared portal at (200, 5, 80) leaves the title map loaded; only the
            // A press below moves to Level03, with its own song.
            Assert.Equal("Title", game.CurrentLevel.Name);
            Assert.Equal(1, starsPossible);
            Assert.Contains("to enter level", tip);
            yield return d.Press(VirtualController.A);
            yield return (Func<bool>)(() => game.CurrentLevel.Name == "Level03");
            Assert.Same(d.Get<Song>("m_LevelSong_Happy"), MediaPlayer.Queue.ActiveSong);
        }
    }
}

/*
 * Plays the levels inside a running game through GameDriver. Each fact's iterator yields steps to
 * the driver, such as starting a new game, loading a named level, rolling the ball or pressing a
 * pad button, and asserts on the game between those steps. Kinds and Find read the current level's
 * object list, so the assertions check both the kinds of objects and their order. Several tests
 * read the save file in the driver's save folder by line index, to check that progress and
 * settings were written. The ball's position and the pad axes are set directly, so each scene
 * starts from a known place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Xunit;
using HeightmapCollision;
using VirtualPad;

namespace HeightmapCollision.Tests
{
    /// <summary>
    /// The levels: their files, their objects, the goal, the pause menu, the ending and sign-out.
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// Gives the type names of the current level's objects in their m_Objects order, so an
        /// equality assertion on the list also checks the order.
        /// </summary>
        static List<string> Kinds(HeightmapCollisionGame game)
        {
            return game.CurrentLevel.m_Objects.Select(o => o.GetType().Name).ToList();
        }

        /// <summary>
        /// Returns the first object of type T in the current level. First throws
        /// InvalidOperationException when there is none, so a missing object fails the test instead
        /// of yielding null.
        /// </summary>
        static T Find<T>(HeightmapCollisionGame game) where T : MazeObject
        {
            return game.CurrentLevel.m_Objects.OfType<T>().First();
        }

        [Fact]
        public void EachLevelFileMakesItsObjectsOnTheTerrain()
        {
            GameDriver.Run(LevelFiles);
        }

        static IEnumerable<object> LevelFiles(GameDriver d)
        {
            yield return d.ToNewGame();
            HeightmapCollisionGame game = d.Game;
            // The new game starts on the title map, whose four portals carry level names as their
            // tags.
            Assert.Equal(new[] { "Portal", "Portal", "Portal", "Portal" }, Kinds(game));
            Assert.Equal(new[] { "Level01", "Level02", "Level03", "Level20" }, game.CurrentLevel.m_Objects.Select(o => o.Tag));
            HeightMapInfo terrain = (HeightMapInfo)game.CurrentLevel.Terrain.Tag;
            // The title terrain is flat at the origin but not at Z 320.
            Assert.Equal(0, terrain.GetHeight(Vector3.Zero));
            Assert.NotEqual(0, terrain.GetHeight(new Vector3(0, 0, 320)));

            // Big coins only once they are bought.
            yield return d.LoadLevel("Level01");
            Assert.Equal(new[] { "Coin", "Coin", "Coin", "DoorKey", "Door", "Goal" }, Kinds(game));
            // The door and the key in Level01 both carry the tag blue. Level02 and Level03 below
            // use red and yellow doors.
            Assert.Equal(new[] { "blue", "blue" }, game.CurrentLevel.m_Objects.OfType<MazeObject>().Where(o => o is Door || o is DoorKey).Select(o => o.Tag));
            game.Player.ApplyItem(game.ShopItems[9]);
            yield return d.LoadLevel("Level01");
            // With ShopItems[9] applied, reloading Level01 places the BigCoin between the third
            // coin and the key.
            Assert.Equal(new[] { "Coin", "Coin", "Coin", "BigCoin", "DoorKey", "Door", "Goal" }, Kinds(game));

            yield return d.LoadLevel("Level02");
            Assert.Equal(new[] { "DoorKey", "Door", "Lava", "Goal" }, Kinds(game));
            // Level02 switches the media queue to the dark song, and Level20 below switches it to
            // the final one.
            Assert.Same(d.Get<Song>("m_LevelSong_Dark"), MediaPlayer.Queue.ActiveSong);
            Assert.Equal("red", Find<Door>(game).Tag);
            yield return d.LoadLevel("Level03");
            Assert.Equal(new[] { "Coin", "Star", "DoorKey", "Door", "Goal" }, Kinds(game));
            Assert.Equal("yellow", Find<Door>(game).Tag);
            yield return d.LoadLevel("Level20");
            Assert.Equal(new[] { "Hammer", "Bronty", "Princess" }, Kinds(game));
            Assert.Same(d.Get<Song>("m_LevelSong_Final"), MediaPlayer.Queue.ActiveSong);
            yield return d.LoadLevel("Credits");
            Assert.True(game.IsCredits);
            // The Credits level sets IsCredits and holds just two objects. Its song is awaited as
            // the last step, not asserted at once.
            Assert.Equal(2, game.CurrentLevel.m_Objects.Count);
            yield return (Func<bool>)(() => MediaPlayer.Queue.ActiveSong == d.Get<Song>("m_CreditsSong"));
        }

        [Fact]
        public void CoinsStarsKeysDoorsLavaAndTheHammerDoTheirJobs()
        {
            GameDriver.Run(LevelObjects);
        }

        static IEnumerable<object> LevelObjects(GameDriver d)
        {
            yield return d.ToNewGame();
            HeightmapCollisionGame game = d.Game;
            PlayerBall ball = game.Player;

            // Coins come to the ball within the magnet radius and count twice with W-Coins.
            ball.ApplyItem(game.ShopItems[7]);
            ball.ApplyItem(game.ShopItems[9]);
            yield return d.LoadLevel("Level01");
            // Objects 0 and 1 are both coins. Only the first comes within the magnet radius as the
            // ball rolls forward, so far must still be at its start once the first is taken.
            MazeObject far = game.CurrentLevel.m_Objects[1];
            Vector3 farStart = far.Position;
            d.Pad.SetAxis(VirtualController.LeftY, -1);
            yield return (Func<bool>)(() => !game.CurrentLevel.m_Objects[0].IsAlive);
            d.Pad.SetAxis(VirtualController.LeftY, 0);
            // One coin, counted twice, gives 2.
            Assert.Equal(2, ball.Coins);
            Assert.Equal(farStart, far.Position);
            d.Pad.SetAxis(VirtualController.LeftY, -1);
            yield return (Func<bool>)(() => !far.IsAlive);
            d.Pad.SetAxis(VirtualController.LeftY, 0);
            // By now at least two coins, each counted twice, have been collected.
            Assert.True(ball.Coins >= 4);
            // The coin total stops at 9999.
            ball.Coins = 9998;
            // Rolled from here into the big coin, the total goes from 9998 no higher than the 9999
            // cap.
            d.PlaceBall(new Vector3(100, 5, 30));
            yield return d.Roll(0, 1, 0.4);
            Assert.False(Find<BigCoin>(game).IsAlive);
            Assert.Equal(9999, ball.Coins);

            // A door without its key bounces the ball; with it, the door opens and takes the key.
            d.PlaceBall(new Vector3(0, 5, -110));
            yield return d.Roll(0, 1, 0.6);
            // A Z above -140 means that the ball, holding no key, did not get through the door.
            Assert.True(ball.Position.Z > -140, "went into the door: " + ball.Position);
            Assert.True(Find<Door>(game).IsAlive);
            // The key lies at (-100, 5, 30). Touching it makes it the ball's held item.
            d.PlaceBall(new Vector3(-100, 5, 30));
            yield return d.Roll(0, 1, 0.3);
            DoorKey key = Find<DoorKey>(game);
            Assert.Same(key, ball.HeldItem);
            d.PlaceBall(new Vector3(0, 5, -110));
            yield return 0.3;
            // Back at the door 0.3 s later, the held key is within 10 units of the ball, so it
            // travels with it.
            Assert.InRange(Vector3.Distance(key.Position, ball.Position), 0, 10);
            Door door = Find<Door>(game);
            d.Pad.SetAxis(VirtualController.LeftY, -1);
            // The ball pushes forward until the door is gone. Opening the door uses up the key and
            // empties the held item.
            yield return (Func<bool>)(() => !door.IsAlive);
            d.Pad.SetAxis(VirtualController.LeftY, 0);
            Assert.False(key.IsAlive);
            Assert.Null(ball.HeldItem);

            // Lava bounces the ball, unless it owns Lava Boots.
            yield return d.LoadLevel("Level02");
            yield return d.Roll(1, 0, 1.2);
            // Rolling right, the ball ends between X 90 and 126, short of the lava. With
            // ShopItems[11] applied, the same roll passes X 175.
            Assert.InRange(ball.Position.X, 90, 126);
            ball.ApplyItem(game.ShopItems[11]);
            yield return d.Roll(1, 0, 1.0);
            Assert.True(ball.Position.X > 175, "kept off the lava: " + ball.Position);

            // A star pauses the ball, is saved at once and does not come back.
            yield return d.LoadLevel("Level03");
            // The ball starts just short of the star, with the stick pushed forward until the star
            // is collected.
            d.PlaceBall(new Vector3(0, 5, -70));
            d.Pad.SetAxis(VirtualController.LeftY, -1);
            yield return (Func<bool>)(() => !Find<Star>(game).IsAlive);
            // The stick stays pushed forward through these waits, so a position unchanged over 0.2
            // s shows the move pause rather than a lack of input.
            yield return 2;
            Assert.True(d.Get<float>("m_CurMovePauseTimer") > 0);
            Vector3 paused = ball.Position;
            yield return 0.2;
            Assert.Equal(paused, ball.Position);
            d.Pad.SetAxis(VirtualController.LeftY, 0);
            Assert.True(game.StarsCleared[0]);
            // Entry 3 of the save file's lines begins with the first star's cleared flag.
            Assert.StartsWith("True|", File.ReadAllLines(GameDriver.SaveFile(d.SaveFolder))[3]);
            yield return d.LoadLevel("Level03");
            // After the star is cleared, reloading Level03 creates no Star at all.
            Assert.Empty(game.CurrentLevel.m_Objects.OfType<Star>());

            // The hammer is carried ahead of the ball.
            yield return d.LoadLevel("Level20");
            Hammer hammer = Find<Hammer>(game);
            d.Pad.SetAxis(VirtualController.LeftY, -1);
            // Rolling into the hammer makes it the held item. Once held, it stays alive and keeps
            // 10 to 15 units from the ball.
            yield return (Func<bool>)(() => ball.HeldItem == hammer);
            d.Pad.SetAxis(VirtualController.LeftY, 0);
            yield return 0.3;
            Assert.True(hammer.IsAlive);
            Assert.InRange(Vector3.Distance(hammer.Position, ball.Position), 10, 15);
        }

        [Fact]
        public void TheGoalClearsTheLevelAndReturnsToTheTitleMapWithTheCoins()
        {
            GameDriver.Run(Goal);
        }

        static IEnumerable<object> Goal(GameDriver d)
        {
            yield return d.ToNewGame();
            HeightmapCollisionGame game = d.Game;
            yield return d.LoadLevel("Level01");
            // The coins are set after the level loads, so 7 is the count the goal has to keep.
            game.Player.Coins = 7;
            // Past the door, below the goal at (0, 5, -250).
            d.PlaceBall(new Vector3(0, 5, -200));
            yield return d.Roll(0, 1, 0.3);
            // Reaching the goal returns the game to the title map, and the wait ends once the
            // level name reads Title.
            yield return (Func<bool>)(() => game.CurrentLevel.Name == "Title");
            Assert.True(game.IsLevelCleared("Level01"));
            Assert.Equal(7, game.Player.Coins);
            // Entry 1 of the save file's lines lists the cleared levels between bars.
            Assert.Equal("|Level01|", File.ReadAllLines(GameDriver.SaveFile(d.SaveFolder))[1]);
        }

        [Fact]
        public void PauseResumesChangesTheVolumesAndExits()
        {
            GameDriver.Run(Pause);
        }

        static IEnumerable<object> Pause(GameDriver d)
        {
            yield return d.ToNewGame();
            HeightmapCollisionGame game = d.Game;
            yield return d.LoadLevel("Level01");
            // m_LastCoinCount and Coins differ, so the exit below shows which count survives:
            // leaving the level brings the count back to 3.
            game.m_LastCoinCount = 3;
            game.Player.Coins = 10;

            yield return d.Press(VirtualController.Start);
            Assert.Equal(HeightmapCollisionGame.MenuState.Pause, game.m_MenuState);
            // Entry 0 resumes the game and closes the menu.
            yield return d.Choose(0);
            Assert.Equal(HeightmapCollisionGame.MenuState.None, game.m_MenuState);

            // Settings: right raises the selected volume; Back saves them.
            yield return d.Press(VirtualController.Start);
            // Entry 1 opens Settings, whose first row is the sound volume.
            yield return d.Choose(1);
            Assert.Equal(HeightmapCollisionGame.MenuState.Settings, game.m_MenuState);
            yield return d.Press(VirtualController.DPadRight);
            // Down moves to the music row and Left lowers it, which is why sound ends above 0.8
            // and music below it.
            yield return d.Move(VirtualController.DPadDown);
            yield return d.Move(VirtualController.DPadLeft);
            float sound = d.Get<float>("m_SFXVolume"), music = d.Get<float>("m_MusicVolume");
            Assert.True(sound > 0.8f && music < 0.8f, sound + " " + music);
            yield return d.Press(VirtualController.B);
            Assert.Equal(HeightmapCollisionGame.MenuState.Pause, game.m_MenuState);
            string[] saved = File.ReadAllLines(GameDriver.SaveFile(d.SaveFolder));
            // Entries 4 and 5 of the save file's lines hold the sound and music volumes as
            // invariant-culture numbers.
            Assert.Equal(sound, float.Parse(saved[4], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(music, float.Parse(saved[5], System.Globalization.CultureInfo.InvariantCulture));

            // Exit Level asks first, on Cancel; confirmed, the level's coins are lost.
            yield return d.Choose(2);
            Assert.Equal(HeightmapCollisionGame.MenuState.ExitConfirm, game.m_MenuState);
            // m_CurActive 1 means the confirmation opens with the cursor on Cancel, its second
            // entry.
            Assert.Equal(1, d.Get<Dictionary<HeightmapCollisionGame.MenuState, Menu>>("m_Menus")[game.m_MenuState].m_CurActive);
            // Entry 0 confirms. The wait lasts until the title map is loaded and its fade has
            // finished.
            yield return d.Choose(0);
            yield return (Func<bool>)(() => game.CurrentLevel.Name == "Title" && d.Get<float>("m_CurFadeTime") <= 0);
            // The 10 coins held in the level are lost, and the count is back to the 3 in
            // m_LastCoinCount.
            Assert.Equal(3, game.Player.Coins);

            // On the title map the entry reads Exit Game and goes back to "Press Start".
            yield return d.Press(VirtualController.Start);
            // The pause menu names the entry as it draws.
            yield return 0.3;
            Assert.Equal("Exit Game", d.Get<Dictionary<HeightmapCollisionGame.MenuState, Menu>>("m_Menus")[HeightmapCollisionGame.MenuState.Pause].m_Entries[2].m_String);
            // On the title map, entry 2 ends the session, and the game waits for Start again.
            yield return d.Choose(2);
            yield return (Func<bool>)(() => game.AwaitingStartPress);
        }

        [Fact]
        public void TheHammerShattersTheMonsterAndTheEndingRunsToTheCredits()
        {
            GameDriver.Run(Ending);
        }

        static IEnumerable<object> Ending(GameDriver d)
        {
            yield return d.ToNewGame();
            HeightmapCollisionGame game = d.Game;
            PlayerBall ball = game.Player;
            // Every star flag is set before the final level loads. The style unlocks are checked
            // after the ending.
            for (int i = 0; i < game.StarsCleared.Length; i++)
                game.StarsCleared[i] = true;
            yield return d.LoadLevel("Level20");

            // Without the hammer the monster (Z -255 to -105) bounces the ball.
            d.PlaceBall(new Vector3(100, 5, -80));
            // Rolling from X 100 toward the monster, the ball has to keep Z above -105, the
            // monster's near edge.
            yield return d.Roll(0, 1, 0.8);
            Assert.True(ball.Position.Z > -105, "passed the monster: " + ball.Position);
            Assert.True(Find<Bronty>(game).IsAlive);

            d.PlaceBall(new Vector3(0, 5, -20));
            d.Pad.SetAxis(VirtualController.LeftY, -1);
            // From (0, 5, -20), the ball pushes forward until the monster is gone. The held item
            // is then empty.
            yield return (Func<bool>)(() => !Find<Bronty>(game).IsAlive);
            d.Pad.SetAxis(VirtualController.LeftY, 0);
            Assert.Null(ball.HeldItem);

            // The ball rolls to the princess, then the credits load.
            yield return (Func<bool>)(() => game.IsCredits);
            // The ball has gone on past the monster's near edge at Z -105, to between Z -320 and
            // -210.
            Assert.InRange(ball.Position.Z, -320, -210);
            Assert.True(d.Get<bool>("m_StyleUnlocked_Neo"));
            Assert.True(d.Get<bool>("m_StyleUnlocked_BlackLight"));
            // Four seconds into the credits, the fireworks manager exists and at least one
            // particle system is among the components.
            yield return 4.0;
            Assert.NotNull(d.Get<FireworkManager>("m_FireworksManager"));
            Assert.Contains(game.Components, c => c is Particle3DSample.ParticleSystem);

            // At the last credit a button ends them; each unlock notice waits for a button.
            MazeCredits credits = d.Get<MazeCredits>("m_Credits");
            // Sets the private m_CurGroup field to 5, the sixth group counted from zero, through
            // reflection, so the test skips the earlier groups.
            typeof(MazeCredits).GetField("m_CurGroup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(credits, 5);
            yield return d.Press(VirtualController.A);
            // A button at the last group ends the credits and starts the unlock notices.
            Assert.True(game.IsNotifying);
            for (int notice = 0; notice < 2; notice++)
            {
                yield return 0.5;
                // Each of the two notices is dismissed by A after half a second.
                yield return d.Press(VirtualController.A);
            }
            yield return (Func<bool>)(() => game.AwaitingStartPress && game.CurrentLevel.Name == "Title");
            Assert.False(game.IsCredits);
        }

        [Fact]
        public void SigningOutReturnsToTheTitle()
        {
            GameDriver.Run(SignOut);
        }

        static IEnumerable<object> SignOut(GameDriver d)
        {
            yield return d.ToNewGame();
            // Signs out player one's gamer directly, which sends the game back toward the Start
            // prompt.
            Gamer.SignedInGamers[PlayerIndex.One].SignOut();
            yield return (Func<bool>)(() => d.Game.AwaitingStartPress);
            // The sign-out message must appear in GameDriver.Output once the game is back at
            // Start.
            Assert.Contains("Profile Signed Out", GameDriver.Output.ToString());
            // After the fade ends, the title map is loaded and no menu is open.
            yield return (Func<bool>)(() => d.Get<float>("m_CurFadeTime") <= 0);
            Assert.Equal("Title", d.Game.CurrentLevel.Name);
            Assert.Equal(HeightmapCollisionGame.MenuState.None, d.Game.m_MenuState);
        }
    }
}

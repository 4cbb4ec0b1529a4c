/*
 * Tests the start flow, from "Press Start" through the title menu, with GameDriver scripts run
 * either with no folder argument or with a folder pre-filled by FolderWithSave. Save is a complete
 * fourteen-line save. Continue must load it field by field, and a three-line copy of it makes a
 * corrupt save. New Game must ignore it, and Quit Game must write it back with one line changed.
 * TitleMenu reads the private menu table so tests can check entries, enabled flags and the cursor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using HeightmapCollision;
using VirtualPad;

namespace HeightmapCollision.Tests
{
    /// <summary>
    /// Press Start, the title menu, New Game, Continue and Quit Game.
    /// </summary>
    public class StartTests
    {
        static readonly string[] Save =
        {
            "120",
            "|Level01|",
            "False|False|False|True|True|False|False|True|False|False|False|False|True|True|True|",
            "True|" + string.Concat(Enumerable.Repeat("False|", 49)),
            "0.5",
            "0.6",
            "3",
            "2",
            "3",
            "2",
            "0.4",
            "2",
            "True",
            "False",
        };

        static string FolderWithSave(IEnumerable<string> lines)
        {
            string folder = GameDriver.NewSaveFolder();
            string file = GameDriver.SaveFile(folder);
            // The save file's parent directory is created first, because the path under a new
            // folder may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, lines);
            return folder;
        }

        static Menu TitleMenu(GameDriver d)
        {
            return d.Get<Dictionary<HeightmapCollisionGame.MenuState, Menu>>("m_Menus")[HeightmapCollisionGame.MenuState.Title];
        }

        [Fact]
        public void PressStartWithoutSaveShowsTheMenuWithContinueDisabled()
        {
            GameDriver.Run(WithoutSave);
        }

        static IEnumerable<object> WithoutSave(GameDriver d)
        {
            // Before any input, the game is waiting on Press Start.
            Assert.True(d.Game.AwaitingStartPress);
            yield return d.ToTitleMenu();
            Menu menu = TitleMenu(d);
            // Continue and Purchase carry a leading space. With no save, Continue is disabled and
            // the cursor rests on New Game.
            Assert.Equal(new[] { "New Game", " Continue", "Quit Game", " Purchase" }, menu.m_Entries.Select(e => e.m_String));
            Assert.False(menu.m_Entries[1].Enabled);
            Assert.Equal(0, menu.m_CurActive);
            Assert.NotNull(Global.SaveDevice);

            // B goes back to "Press Start" and drops the save device.
            yield return d.Press(VirtualController.B);
            Assert.True(d.Game.AwaitingStartPress);
            Assert.Equal(HeightmapCollisionGame.MenuState.None, d.Game.m_MenuState);
            Assert.Null(Global.SaveDevice);
        }

        [Fact]
        public void ContinueLoadsEverySavedValue()
        {
            GameDriver.Run(Continue, FolderWithSave(Save));
        }

        static IEnumerable<object> Continue(GameDriver d)
        {
            yield return d.ToTitleMenu();
            Menu menu = TitleMenu(d);
            Assert.True(menu.m_Entries[1].Enabled);
            // With a readable save, the cursor starts on Continue, so a bare A press loads it.
            Assert.Equal(1, menu.m_CurActive);

            yield return d.Press(VirtualController.A);
            HeightmapCollisionGame game = d.Game;
            Assert.Equal(HeightmapCollisionGame.MenuState.None, game.m_MenuState);
            Assert.Equal("Title", game.CurrentLevel.Name);
            // Each loaded value below matches its line in Save.
            Assert.Equal(120, game.Player.Coins);
            Assert.True(game.IsLevelCleared("Level01"));
            Assert.False(game.IsLevelCleared("Level02"));
            Assert.True(game.ShopItems[7].m_Purchased);
            Assert.True(game.Player.UnlockedItem("W-Coins"));
            Assert.False(game.Player.UnlockedItem("Lava Boots"));
            Assert.True(game.StarsCleared[0]);
            Assert.False(game.StarsCleared[1]);
            Assert.Equal(0.5f, d.Get<float>("m_SFXVolume"));
            Assert.Equal(0.6f, d.Get<float>("m_MusicVolume"));
            Assert.Equal(3, game.m_CurrentSuit);
            Assert.Equal(2, game.ZoomLevel);
            Assert.Equal(3, game.Player.SpeedBoostLevel);
            Assert.Equal(2, game.Player.MagnetLevel);
            Assert.Equal(0.4f, d.Get<float>("m_CamTTarget"));
            Assert.Equal(2, d.Get<int>("bloomSettingsIndex"));
            Assert.Same(BloomPostprocess.BloomSettings.PresetSettings[2], d.Get<BloomPostprocess.BloomComponent>("bloom").Settings);
            Assert.True(d.Get<bool>("m_StyleUnlocked_Neo"));
            Assert.False(d.Get<bool>("m_StyleUnlocked_BlackLight"));
        }

        [Fact]
        public void ASaveWithTooFewLinesIsReportedAndContinueStaysDisabled()
        {
            // Take(3) keeps only the first three of the fourteen lines, which the game must report
            // and refuse to continue from.
            GameDriver.Run(CorruptSave, FolderWithSave(Save.Take(3)));
        }

        static IEnumerable<object> CorruptSave(GameDriver d)
        {
            yield return d.ToTitleMenu();
            Assert.Contains("Save Data Error", GameDriver.Output.ToString());
            Assert.False(TitleMenu(d).m_Entries[1].Enabled);
            Assert.Equal(0, TitleMenu(d).m_CurActive);
        }

        [Fact]
        public void NewGameResetsProgressAndMovesTheCameraToTheBall()
        {
            GameDriver.Run(NewGame, FolderWithSave(Save));
        }

        static IEnumerable<object> NewGame(GameDriver d)
        {
            yield return d.ToTitleMenu();
            // The cursor starts on Continue.
            Assert.Equal(1, TitleMenu(d).m_CurActive);
            // Choose(0) picks New Game even though the save makes Continue the default.
            yield return d.Choose(0);
            HeightmapCollisionGame game = d.Game;
            Assert.Equal("Title", game.CurrentLevel.Name);
            Assert.Equal(HeightmapCollisionGame.MenuState.None, game.m_MenuState);
            Assert.Equal(0, game.Player.Coins);
            Assert.False(game.IsLevelCleared("Level01"));
            Assert.False(game.StarsCleared[0]);
            // New game defaults: suit 4, items 4, 12, 13 and 14 owned, zoom level 1 and speed
            // boost 1.
            Assert.Equal(4, game.m_CurrentSuit);
            Assert.Equal(new[] { 4, 12, 13, 14 }, Enumerable.Range(0, game.ShopItems.Length).Where(i => game.ShopItems[i].m_Purchased));
            Assert.Equal(1, game.ZoomLevel);
            Assert.Equal(1, game.Player.SpeedBoostLevel);

            // The camera starts at the title view and moves to the ball.
            float startX = HeightmapCollisionGame.Camera.Position.X;
            yield return 2.5;
            Assert.NotEqual(game.Player.Position.X, startX, 1);
            Assert.Equal(game.Player.Position.X, HeightmapCollisionGame.Camera.Position.X, 1);
        }

        [Fact]
        public void QuitGameSavesAndExits()
        {
            string folder = FolderWithSave(Save);
            // Dating the file to 2000 lets the later time check prove that the game wrote it
            // during the run.
            File.SetLastWriteTimeUtc(GameDriver.SaveFile(folder), new DateTime(2000, 1, 1));
            GameDriver.Run(QuitGame, folder);
            Assert.True(File.GetLastWriteTimeUtc(GameDriver.SaveFile(folder)) > new DateTime(2001, 1, 1));
            // The zoom is saved as it is at the title menu.
            string[] saved = (string[])Save.Clone();
            saved[10] = "0.5";
            Assert.Equal(saved, File.ReadAllLines(GameDriver.SaveFile(folder)));
        }

        static IEnumerable<object> QuitGame(GameDriver d)
        {
            yield return d.ToTitleMenu();
            // Quit Game exits the game: the script ends with it.
            yield return d.Choose(2);
            yield return 5.0;
            // Reached only if the driver is still running the script after five seconds.
            Assert.Fail("The game did not exit");
        }
    }
}

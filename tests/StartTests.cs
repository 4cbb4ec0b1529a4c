using System;
using System.Collections.Generic;
using Xunit;
using HeightmapCollision;

namespace HeightmapCollision.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewGameResetsProgressAndPutsTheBallOnTheTitleMap()
        {
            GameDriver.Run(NewGame);
        }

        static IEnumerable<object> NewGame(GameDriver d)
        {
            foreach (object step in d.ToNewGame())
                yield return step;
            HeightmapCollisionGame game = d.Game;
            Assert.Equal("Title", game.CurrentLevel.Name);
            Assert.Equal(HeightmapCollisionGame.MenuState.None, game.m_MenuState);
            Assert.False(game.AwaitingStartPress);
            Assert.Equal(4, game.m_CurrentSuit);
            Assert.True(game.Player.UnlockedItem("White Suit"));
            Assert.True(game.Player.UnlockedItem("Red Key"));
            yield return 1.2;
            Assert.Equal(game.Player.Position.X, HeightmapCollisionGame.Camera.Position.X, 1);
        }

        [Fact]
        public void Second()
        {
            GameDriver.Run(NewGame);
        }
    }
}

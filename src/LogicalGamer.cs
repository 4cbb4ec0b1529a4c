/*
 * Maps each logical gamer slot to a physical PlayerIndex through a static array, read by
 * GetPlayerIndex and overwritten by SetPlayerIndex.
 */
using Microsoft.Xna.Framework;

namespace HeightmapCollision
{
    public static class LogicalGamer
    {
        public static PlayerIndex GetPlayerIndex( LogicalGamerIndex index)
        {
            return playerIndices[(int)index];
        }

        public static void SetPlayerIndex( LogicalGamerIndex gamerIndex, PlayerIndex playerIndex)
        {
            playerIndices[(int)gamerIndex] = playerIndex;
        }

        /// <summary>
        /// Starts as an identity mapping; a slot whose integer value lies outside 0 to 3 throws
        /// IndexOutOfRangeException.
        /// </summary>
        static readonly PlayerIndex[] playerIndices = new PlayerIndex[]
        {
            PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four
        };
    }
}

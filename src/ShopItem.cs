using Microsoft.Xna.Framework.Graphics;

namespace HeightmapCollision
{
    /// <summary>
    /// Represents a purchaseable item in the store given price and texture information
    /// </summary>
    public class ShopItem
    {
        /// <summary>
        /// Intializes an ShopItem
        /// </summary>
        /// <param name="game">HeightmapCollisionGame to which the ShopItem belongs</param>
        /// <param name="name">Display name of the item</param>
        /// <param name="tip">Tooltip relaying information about the function of the item</param>
        /// <param name="texture">Specific item texture</param>
        /// <param name="price">Default price of the item</param>
        /// <param name="suit">Texture of the suit of Snowboarder after purchasing the item</param>
        public ShopItem(HeightmapCollisionGame game, string name, string tip, Texture2D texture, int price,
            Texture2D suit)
        {
            m_Name = name;
            m_Texture = texture;
            m_Price = price;
            m_Suit = suit;
            m_ToolTip = tip;
            m_Game = game;
        }

        /// <summary>
        /// Display name of the item
        /// </summary>
        public string m_Name;

        /// <summary>
        /// Texture of the item
        /// </summary>
        public Texture2D m_Texture;

        /// <summary>
        /// Texture a suit will become after the item has been purchased
        /// </summary>
        public Texture2D m_Suit;

        /// <summary>
        /// Whether the item has been purcahsed or not
        /// </summary>
        public bool m_Purchased = false;

        /// <summary>
        /// Tooltip releaving more information about the item
        /// </summary>
        public string m_ToolTip;

        /// <summary>
        /// Price of the item, discounted while the gold suit is worn
        /// </summary>
        public int Price
        {
            get
            {
                // Gold suit pays 75 percent, truncated toward zero: a price of 150 costs 112, and
                // 10 costs 7.
                if (m_Game.m_CurrentSuit == HeightmapCollisionGame.Suits.Gold) return (int)(m_Price * 0.75f);
                return m_Price;
            }
            // Stores the undiscounted price; reading back while the gold suit is worn returns the
            // discounted value.
            set { m_Price = value; }
        }

        HeightmapCollisionGame m_Game;
        int m_Price;
    }
}

/*
 * Builds one level from a text description read line by line, where the first space-separated word
 * picks what to create: name, terrain model, goal, portals, lava, coins, a star, a big coin,
 * characters, a hammer, and coloured doors with their keys. Each created object goes into
 * m_Objects, which Update advances every frame and Dispose destroys before unloading the level's
 * own content manager. Objects are built during parsing and read the game's Player, so the player
 * must exist before a Level is constructed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace HeightmapCollision
{
    public class Level : IDisposable
    {
        #region Fields
        /// <summary>
        /// Content manager private to this level, so Dispose can unload its models and textures
        /// without touching the game's manager; sounds the objects load through game.Content are
        /// not affected.
        /// </summary>
        private ContentManager content;
        public HeightmapCollisionGame m_Game;
        #endregion

        #region Properties

        public ContentManager Content
        {
            get { return content; }
        }
        /// <summary>
        /// The three colour keys load the same asset name; a ContentManager returns its cached
        /// instance for a repeated name, so they share one model and differ only by texture.
        /// </summary>
        private Model KeyModel_Blue
        {
            get
            {
                return Content.Load<Model>("key");
            }
        }
        private Model KeyModel_Red
        {
            get
            {
                return Content.Load<Model>("key");
            }
        }
        private Model KeyModel_Yellow
        {
            get
            {
                return Content.Load<Model>("key");
            }
        }

        private string CurTextureDir
        {
            get
            {
                return "Textures/Terrain_A/";
            }
        }

        #endregion

        /// <summary>
        /// Every object the level file creates, in file order; destroyed objects stay in the list
        /// until Dispose.
        /// </summary>
        public List<MazeObject> m_Objects = new List<MazeObject>();

        public Level(HeightmapCollisionGame game, IServiceProvider serviceProvider, Stream fileStream)
        {
            m_Game = game;
            
            // Create a new content manager to load content used just by this level.
            content = new ContentManager(serviceProvider, "Content");

            // Disposing the reader also closes the stream passed in.
            using (StreamReader sr = new StreamReader(fileStream))
            {
                string line = sr.ReadLine();
                while (line != null)
                {
                    string[] sp = line.Split(' ');
                    // Keywords are case-sensitive, and unmatched words, blank lines included, are
                    // ignored. Single-line entries give their coordinates as words 1 to 3, as in
                    // GOAL 10 0 25.
                    switch (sp[0])
                    {
                        case "NAME":
                            this.Name = sp[1];
                            break;
                        case "TERRAIN":
                            // The terrain model is loaded from TerrainMaps/ by the name in word 1.
                            Terrain = Content.Load<Model>("TerrainMaps/" + sp[1]);
                            break;
                        case "GOAL":
                            Goal goal = new Goal(m_Game, new Vector3(Global.ParseFloat(sp[1]), Global.ParseFloat(sp[2]), Global.ParseFloat(sp[3])), Content.Load<Model>("heart"), null);
                            goal.Color = Color.Red;
                            m_Objects.Add(goal);
                            break;
                        case "PORTALS":
                            line = sr.ReadLine();
                            // Block form: every following line is x y z name until a line reading
                            // exactly END PORTALS or the end of the file; the END line itself is
                            // passed over by the outer ReadLine after break.
                            while (line != "END PORTALS" && line != null)
                            {
                                string[] data = line.Split(' ');
                                // The texture is loaded from Textures/Portals/ plus the name with
                                // its first five characters dropped, so each portal name must be
                                // at least five characters long.
                                Portal port = new Portal(m_Game, new Vector3(Global.ParseFloat(data[0]), Global.ParseFloat(data[1]), Global.ParseFloat(data[2])),
                                    data[3], Content.Load<Model>("portal"), Content.Load<Texture2D>("Textures/Portals/" + data[3].Substring(5)));
                                m_Objects.Add(port);
                                line = sr.ReadLine();
                            }
                            break;
                        case "LAVA":
                            // Lava keeps the file's Y only on the level named Title and sits at 0
                            // everywhere else; Name is read at this point, so a NAME line must
                            // come earlier for the title case to apply. Words 4 and 5 are passed
                            // through as further lava parameters.
                            m_Objects.Add(new Lava(m_Game, new Vector3(Global.ParseFloat(sp[1]), (Name == "Title" ? Global.ParseFloat(sp[2]) : 0f), Global.ParseFloat(sp[3])), Content.Load<Model>("lava"),
                                Content.Load<Texture2D>("Textures/lava"), Global.ParseFloat(sp[4]), Global.ParseFloat(sp[5])));
                            break;
                        case "COINS":
                            line = sr.ReadLine();
                            // Same block form as PORTALS, ended by END COINS; each line holds only
                            // x y z.
                            while (line != "END COINS" && line != null)
                            {
                                string[] data = line.Split(' ');
                                Coin coin = new Coin(m_Game, "", new Vector3(Global.ParseFloat(data[0]), Global.ParseFloat(data[1]), Global.ParseFloat(data[2])),
                                    Content.Load<Model>("coin"), null);
                                // Coins have no texture and are tinted gold through Color.
                                coin.Color = Color.Gold;
                                m_Objects.Add(coin);
                                line = sr.ReadLine();
                            }
                            break;
                        case "STAR":
                            string[] starData = line.Split(' ');
                            int id = Global.ParseInt(starData[1]);
                            // A star the game already records as cleared is not created again, so
                            // it cannot be collected twice.
                            if (m_Game.StarCleared(id))
                                break;
                            Star star = new Star(m_Game, id, new Vector3(Global.ParseFloat(starData[2]), Global.ParseFloat(starData[3]), Global.ParseFloat(starData[4])),
                                Content.Load<Model>("star"), null);
                            m_Objects.Add(star);
                            break;
                        case "BIGCOIN":
                            // Big coins appear only once the player has unlocked the item named
                            // Big Coins; otherwise the line is skipped.
                            if (!m_Game.Player.UnlockedItem("Big Coins"))
                                break;
                            string[] bigCoinData = line.Split(' ');
                            BigCoin bc = new BigCoin(m_Game, new Vector3(Global.ParseFloat(bigCoinData[1]), Global.ParseFloat(bigCoinData[2]), Global.ParseFloat(bigCoinData[3])),
                                Content.Load<Model>("bigCoin"), null);
                            m_Objects.Add(bc);
                            break;
                        case "BRONTY":
                            string[] brontyData = line.Split(' ');
                            // Optional word 4 names the model and word 5 a texture under
                            // Textures/; without them the door model and blue door texture are
                            // used, as with BRONTY 0 0 0 and no extras.
                            Model model = (brontyData.Length > 4 ? Content.Load<Model>(brontyData[4]) : Content.Load<Model>("door"));
                            Texture2D texture = (brontyData.Length > 5 ? Content.Load<Texture2D>("Textures/" + brontyData[5]) : Content.Load<Texture2D>("Textures/blueDoor"));
                            Bronty bronty = new Bronty(m_Game, "hammer", new Vector3(Global.ParseFloat(brontyData[1]), Global.ParseFloat(brontyData[2]), Global.ParseFloat(brontyData[3])),
                                model, texture);
                            m_Objects.Add(bronty);
                            break;
                        case "PRINCESS":
                            string[] pData = line.Split(' ');
                            Model pModel = (pData.Length > 4 ? Content.Load<Model>(pData[4]) : Content.Load<Model>("door"));
                            // Without a sixth word the princess borrows the player's current
                            // texture.
                            Texture2D pTexture = (pData.Length > 5 ? Content.Load<Texture2D>("Textures/" + pData[5]) : game.Player.Texture);
                            Princess princess = new Princess(m_Game, "princess", new Vector3(Global.ParseFloat(pData[1]), Global.ParseFloat(pData[2]), Global.ParseFloat(pData[3])),
                                pModel, pTexture);
                            m_Objects.Add(princess);
                            break;
                        case "HAMMER":
                            string[] hammerData = line.Split(' ');
                            Hammer hammer = new Hammer(m_Game, "hammer", new Vector3(Global.ParseFloat(hammerData[1]), Global.ParseFloat(hammerData[2]), Global.ParseFloat(hammerData[3])),
                                Content.Load<Model>("hammer"), Content.Load<Texture2D>("Textures/mallet"));
                            m_Objects.Add(hammer);
                            break;
                        case "BLUEDOOR":
                            string[] blueDoorData = line.Split(' ');
                            // Each door and its key are given the same colour tag and texture.
                            Door blueDoor = new Door(m_Game, "blue", new Vector3(Global.ParseFloat(blueDoorData[1]), Global.ParseFloat(blueDoorData[2]), Global.ParseFloat(blueDoorData[3])),
                                Content.Load<Model>("door"), Content.Load<Texture2D>("Textures/blueDoor"));
                            m_Objects.Add(blueDoor);
                            break;
                        case "BLUEKEY":
                            string[] blueKeyData = line.Split(' ');
                            DoorKey blueKey = new DoorKey(m_Game, "blue", new Vector3(Global.ParseFloat(blueKeyData[1]), Global.ParseFloat(blueKeyData[2]), Global.ParseFloat(blueKeyData[3])),
                                KeyModel_Blue, Content.Load<Texture2D>("Textures/blueDoor"));
                            m_Objects.Add(blueKey);
                            break;
                        case "REDDOOR":
                            string[] redDoorData = line.Split(' ');
                            Door redDoor = new Door(m_Game, "red", new Vector3(Global.ParseFloat(redDoorData[1]), Global.ParseFloat(redDoorData[2]), Global.ParseFloat(redDoorData[3])),
                                Content.Load<Model>("door"), Content.Load<Texture2D>("Textures/redDoor"));
                            m_Objects.Add(redDoor);
                            break;
                        case "REDKEY":
                            string[] redKeyData = line.Split(' ');
                            DoorKey redKey = new DoorKey(m_Game, "red", new Vector3(Global.ParseFloat(redKeyData[1]), Global.ParseFloat(redKeyData[2]), Global.ParseFloat(redKeyData[3])),
                                KeyModel_Red, Content.Load<Texture2D>("Textures/redDoor"));
                            m_Objects.Add(redKey);
                            break;
                        case "YELLOWDOOR":
                            string[] yellowDoorData = line.Split(' ');
                            Door yellowDoor = new Door(m_Game, "yellow", new Vector3(Global.ParseFloat(yellowDoorData[1]), Global.ParseFloat(yellowDoorData[2]), Global.ParseFloat(yellowDoorData[3])),
                                Content.Load<Model>("door"), Content.Load<Texture2D>("Textures/yellowDoor"));
                            m_Objects.Add(yellowDoor);
                            break;
                        case "YELLOWKEY":
                            string[] yellowKeyData = line.Split(' ');
                            DoorKey yellowKey = new DoorKey(m_Game, "yellow", new Vector3(Global.ParseFloat(yellowKeyData[1]), Global.ParseFloat(yellowKeyData[2]), Global.ParseFloat(yellowKeyData[3])),
                                KeyModel_Yellow, Content.Load<Texture2D>("Textures/yellowDoor"));
                            m_Objects.Add(yellowKey);
                            break;
                    }

                    // Advances after every entry, including after the END line of a block.
                    line = sr.ReadLine();

                }
            }
        }

        public void Update(GameTime gameTime)
        {
            // Dead objects are still visited; MazeObject.Update and the coin and star overrides
            // return at once when IsAlive is false.
            foreach (MazeObject m in m_Objects)
            {
                m.Update(gameTime);
            }
        }


        public void Dispose()
        {
            // Objects are destroyed before the content manager unloads the models and textures
            // they use.
            foreach (MazeObject m in m_Objects)
            {
                m.Destroy();
            }
            m_Objects.Clear();
            Content.Unload();
        }

        public string Name
        {
            get;
            set;
        }

        public Model Terrain
        {
            get;
            set;
        }
    }
}

/*
 * Models the player's ball. Each frame, HandleInput reads the controller and calls Move, which
 * checks a candidate next position against the heightmap and works out the roll, storing both in
 * m_NextPosition and m_NextRollMatrix. ApplyMovement then copies them into the live state, unless
 * Bounce() has asked it to skip one frame, so Move must run before ApplyMovement. Update decays
 * the knockback set by Bounce(float), and Move adds that knockback to every step. The class also
 * keeps the coins, the held item and the owned shop items, and ApplyItem raises the levels that
 * SpeedBoost and MagnetRadius turn into a multiplier and a radius.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EldaZa;

namespace HeightmapCollision
{
    public class PlayerBall
    {
        private MazeObject m_HeldItem = null;
        /// <summary>
        /// The last input direction that passed the dead zone, normalized; it is kept while the
        /// stick is idle, so Bounce still has a direction to push against.
        /// </summary>
        private Vector3 m_Forward = Vector3.Forward;
        /// <summary>
        /// Knockback direction and strength, added to every Move step; Update lowers the scale by
        /// 20 per second, so a force of 10 fades out in 0.5 s.
        /// </summary>
        private Vector3 m_OpposingForce = Vector3.Zero;
        public int SpeedBoostLevel = 1;
        public int MagnetLevel = 1;

        /// <summary>
        /// Base distance per Move call; Move takes no elapsed time, so the step does not depend on
        /// frame length.
        /// </summary>
        const float m_Velocity = 4f;
        const float m_TurnSpeed = 0.025f;
        /// <summary>
        /// Used both as the forward probe distance in collision checks and as the divisor that
        /// turns distance travelled into roll angle.
        /// </summary>
        const float m_Radius = 12f;
        const float m_ZoomPerSecond = 0.5f;
        private float m_OpposingForceScale = 0.0f;
        private float m_CurSpeed = 0.0f;
        private float m_CurSpeedTarget = 0.0f;
        Vector3 m_Position;
        /// <summary>
        /// Ring buffer of the last four positions; m_CurPrevPos is the slot the next Move writes,
        /// so slot m_CurPrevPos-1 holds the newest entry.
        /// </summary>
        Vector3[] m_PrevPos = new Vector3[] { Vector3.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero };
        Vector3 m_NextPosition;
        int m_CurPrevPos = 0;
        Model m_Model;

        Texture2D m_Texture;

        Matrix m_RollingMatrix = Matrix.Identity;
        Matrix m_NextRollMatrix = Matrix.Identity;
        HeightmapCollisionGame m_Game;

        private int m_Coins = 0;
        Dictionary<string, bool> m_ItemsOwned = new Dictionary<string, bool>();

        public PlayerBall(HeightmapCollisionGame game, Model model, Texture2D texture)
        {
            m_Game = game;
            m_Model = model;
            m_Texture = texture;
            m_CurSpeed = 0.0f;
            ResetPosition();
        }

        public Vector3 Forward
        {
            get
            {
                return m_Forward;
            }
        }

        /// <summary>
        /// Levels 1 to 5 map to 1 to 2 in steps of 0.25, and any other level falls back to 1; for
        /// example, level 3 gives Move a velocity of 4 * 1.5 = 6.
        /// </summary>
        public float SpeedBoost
        {
            get
            {
                switch (SpeedBoostLevel)
                {
                    case 1:
                        return 1;
                    case 2:
                        return 1.25f;
                    case 3:
                        return 1.5f;
                    case 4:
                        return 1.75f;
                    case 5:
                        return 2;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Levels 1 to 5 give growing radii from 30 to 170, and any other level falls back to the
        /// level-1 value of 30.
        /// </summary>
        public float MagnetRadius
        {
            get
            {
                switch (MagnetLevel)
                {
                    case 1:
                        return 30;
                    case 2:
                        return 50;
                    case 3:
                        return 80;
                    case 4:
                        return 125;
                    case 5:
                        return 170;
                    default:
                        return 30;
                }
            }
        }

        public Model Model
        {
            get
            {
                return m_Model;
            }
        }

        public Texture2D Texture
        {
            get
            {
                return m_Texture;
            }
        }

        /// <summary>
        /// The getter applies the roll first and then the translation, so the ball spins about its
        /// own centre before being placed at m_Position; the setter changes nothing if Decompose
        /// fails.
        /// </summary>
        public Matrix MyMatrix
        {
            get
            {
                return m_RollingMatrix * Matrix.CreateTranslation(m_Position);
            }
            set
            {
                Vector3 scale;
                Quaternion rotation;
                Vector3 position;

                if (value.Decompose(out scale, out rotation, out position))
                {
                    m_RollingMatrix = Matrix.CreateFromQuaternion(rotation);
                    m_Position = position;
                }
            }
        }

        public Vector3 Position
        {
            get
            {
                return m_Position;
            }
            set
            {
                m_Position = value;
            }
        }

        public Vector3 NextPosition
        {
            get
            {
                return m_NextPosition;
            }
            set
            {
                m_NextPosition = value;
            }
        }

        public Vector3 PrevPos
        {
            get
            {
                // Adding 4 wraps a negative index; for example, m_CurPrevPos 1 gives -2, which
                // reads slot 2. The result is the entry stored two Move calls before the newest
                // one.
                int prevPosIndex = m_CurPrevPos - 3;
                if (prevPosIndex < 0)
                {
                    prevPosIndex += 4;
                }
                return m_PrevPos[prevPosIndex];
            }
        }

        public MazeObject HeldItem
        {
            get
            {
                return m_HeldItem;
            }
            set
            {
                // When one item replaces another, the two swap positions, each copied into a new
                // Vector3. The old item is told it was dropped whether it was swapped or set to
                // null, and setting null drops it without moving it.
                if (m_HeldItem != null)
                {
                    if (value != null)
                    {
                        Vector3 temp = new Vector3(m_HeldItem.Position.X, m_HeldItem.Position.Y, m_HeldItem.Position.Z);
                        //put down current item
                        m_HeldItem.Position = new Vector3(value.Position.X, value.Position.Y, value.Position.Z);
                        value.Position = temp; //set the new item to where the last one was
                    }

                    m_HeldItem.NotifyBeingDropped();
                }
                m_HeldItem = value;
            }
        }

        public bool UnlockedItem(string item)
        {
            // The dictionary indexer throws KeyNotFoundException for any name that InitializeItems
            // or ApplyItem never added.
            return m_ItemsOwned[item];
        }

        public float Radius
        {
            get
            {
                return m_Radius;
            }
        }

        public int Coins
        {
            get
            {
                return m_Coins;
            }
            set
            {
                m_Coins = value;
            }
        }

        public void AddCoin(int amount)
        {
            // Owning "W-Coins" doubles each pickup, and the total is capped at 9999; for example,
            // 9990 plus 2 * 5 gives 10000, which is clamped to 9999.
            int pickupAmount = m_Game.Player.UnlockedItem("W-Coins") ? amount * 2 : amount;
            m_Coins = Math.Min(m_Coins + pickupAmount, HeightmapCollisionGame.COIN_MAX);
        }

        public void Stop()
        {
            m_CurSpeed = 0f;
            // Setting the next position to the current one means a later ApplyMovement leaves the
            // ball where it is.
            m_NextPosition = m_Position;
        }

        public void InitializeItems(ShopItem[] items)
        {
            foreach(ShopItem item in items)
            {
                // Dictionary.Add throws ArgumentException on a duplicate name, so each name may
                // appear only once and this may run only once per ball.
                m_ItemsOwned.Add(item.m_Name, item.m_Purchased);
            }
        }

        public void ApplyItem(ShopItem item)
        {
            if (item.m_Suit != null)
                m_Texture = item.m_Suit;

            if (item.m_Name == "Speed Boost")
            {
                // Each purchase raises the level by one, capped at 5, the highest level the
                // SpeedBoost switch knows.
                SpeedBoostLevel = Math.Min(SpeedBoostLevel + 1, 5);
            }
            else if (item.m_Name == "Red Suit")
            {
                MagnetLevel = Math.Min(MagnetLevel + 1, 5);
            }

            // Assigning through the indexer adds the key if it is missing, so applying an item
            // also makes UnlockedItem safe for that name.
            m_ItemsOwned[item.m_Name] = true;
        }

        public void ResetPosition()
        {
            m_Position = new Vector3(0, 5, 0);
            m_NextPosition = m_Position;
            // All four history slots get the spawn point, so PrevPos never returns a position from
            // before the reset.
            m_PrevPos[0] = m_Position;
            m_PrevPos[1] = m_Position;
            m_PrevPos[2] = m_Position;
            m_PrevPos[3] = m_Position;
        }

        public void Update(GameTime gameTime)
        {
            if (m_OpposingForceScale > 0)
            {
                // The value is clamped at 0; for example, a force of 5 at 60 frames per second
                // lasts 0.25 s, about 15 frames.
                m_OpposingForceScale = Math.Max(m_OpposingForceScale - 20 * (float)gameTime.ElapsedGameTime.TotalSeconds, 0);
            }
        }

        public void Bounce(float force)
        {
            // Pushes backwards along the last movement direction; Move keeps adding this push
            // until Update has decayed it to 0.
            m_OpposingForce = Vector3.Negate(m_Forward);
            m_OpposingForceScale = force;
        }

        public void Bounce()
        {
            Stop();
            // Besides zeroing the speed, the flag makes the next ApplyMovement skip committing
            // whatever Move computed, and ApplyMovement clears it again, so only one frame is
            // held.
            m_StopThisFrame = true;
        }

        private bool WillCollide(HeightMapInfo heightMapInfo, Vector3 newPos)
        {
            //Use the heightmap to see if we're on pavement
            //GetHeight() returns 0 for pavement, and nonzero for grass

            //Ask for the height of the heightmap at our new position
            float height = heightMapInfo.GetHeight(newPos);

            // Any nonzero height counts as a collision, and the first one found returns true.
            if (height != 0)
            {
                return true;
            }

            float heightx = heightMapInfo.GetHeight(newPos);

            if (heightx != 0)
            {
                return true;
            }

            float heightz = heightMapInfo.GetHeight(newPos);

            if (heightz != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starting as true means the first ApplyMovement commits nothing, even if Move has not run
        /// yet.
        /// </summary>
        private bool m_StopThisFrame = true;
        public void ApplyMovement()
        {
            if(!m_StopThisFrame)
            {
                m_Position = m_NextPosition;
                m_RollingMatrix = m_NextRollMatrix;
            }
            m_StopThisFrame = false;
        }

        public void HandleInput(HeightMapInfo heightMapInfo, GameTime gameTime)
        {
            Controller c = HeightmapCollisionGame.m_Controller;

            Vector3 movement = Vector3.Zero;
            movement.Z = -c.LStick.Y;
            movement.X = c.LStick.X;

            // When the combined axes exceed 1, both are cut by 10%; for example, (0.8, 0.8),
            // length about 1.13, becomes (0.72, 0.72), length about 1.02.
            if (Math.Abs(movement.X) + Math.Abs(movement.Z) > 1.0f)
            {
                movement.X = movement.X * 0.9f;
                movement.Z = movement.Z * 0.9f;
            }

            Move(heightMapInfo, movement, false);

            if (c.RStick.HasValue)
            {
                // Right stick up gives a negative argument, and full deflection changes the zoom
                // by 0.5 per second of elapsed time.
                m_Game.ZoomCamera(-c.RStick.Y * (m_ZoomPerSecond * (float)gameTime.ElapsedGameTime.TotalSeconds));
            }
        }

        public void Move(HeightMapInfo heightMapInfo, Vector3 movement, bool ignoreSpeedBoost)
        {
            // Starting from the current roll means that a step that turns neither axis leaves the
            // ball's orientation unchanged.
            m_NextRollMatrix = m_RollingMatrix;
            //Store our current position as a previous position
            m_PrevPos[m_CurPrevPos] = m_Position;
            m_CurPrevPos++;
            if (m_CurPrevPos >= m_PrevPos.Length)
            {
                m_CurPrevPos = 0;
            }
            float velocity = m_Velocity;
            if (!ignoreSpeedBoost)
            {
                velocity *= SpeedBoost;
            }

            // Input at or below 0.1 length is treated as none: the speed drops to 0 but m_Forward
            // is kept. Otherwise, full stick at level 1 gives 1 * 4 = 4 units per call.
            if (movement.Length() > 0.1f)
            {
                m_CurSpeedTarget = movement.Length() * velocity;
                m_CurSpeed = m_CurSpeedTarget;
                m_Forward = Vector3.Normalize(movement);
            }
            else
            {
                m_CurSpeedTarget = 0f;
                m_CurSpeed = m_CurSpeedTarget;
            }

            Vector3 actualMovement = m_Forward * m_CurSpeed;
            // Knockback is added after the input, so the ball can be pushed even when the stick is
            // idle.
            actualMovement += m_OpposingForce * m_OpposingForceScale;
            movement = actualMovement;

            Vector3 originalPos = m_Position;
            Vector3 newPos = originalPos + actualMovement;

            bool onPavement = false;

            // Up to three tries: the direct step, then the same step from points shifted 3 units
            // to one side and then the other, which lets the ball slide past corners. The first
            // try that moves on either axis wins.
            for (int z = 0; z < 3; z++)
            {
                // Probes the leading edge, 12 ahead when moving +X and 6 behind otherwise; a
                // blocked axis only resets X, so the ball can still slide along Z.
                Vector3 collisionOffset = new Vector3(actualMovement.X > 0 ? m_Radius : -6f, 0, 0);
                if (WillCollide(heightMapInfo, newPos + collisionOffset))
                {
                    newPos.X = originalPos.X;
                }
                // The Z check probes three points across the ball's width (X offsets 0, +12 and
                // -6), and any grass among them cancels the Z movement.
                collisionOffset = new Vector3(0, 0, actualMovement.Z > 0 ? m_Radius : -9f);
                Vector3 collisionOffset2 = new Vector3(collisionOffset.X + m_Radius, collisionOffset.Y, collisionOffset.Z);
                Vector3 collisionOffset3 = new Vector3(collisionOffset.X - 6f, collisionOffset.Y, collisionOffset.Z);
                if (heightMapInfo.GetHeight(newPos + collisionOffset) != 0 ||
                    heightMapInfo.GetHeight(newPos + collisionOffset2) != 0 ||
                    heightMapInfo.GetHeight(newPos + collisionOffset3) != 0)
                {
                    newPos.Z = originalPos.Z;
                }

                if (newPos != originalPos)
                {
                    onPavement = true;

                    // For a sideways try, the step is re-aimed from the real position towards the
                    // found point and scaled back to the original step length, so sliding never
                    // makes the ball faster.
                    if (z > 0)
                    {
                        newPos = m_Position + actualMovement.Length() * Vector3.Normalize(newPos - m_Position);
                    }
                    break;
                }
                Vector3 perp = Vector3.Cross(actualMovement, Vector3.Up);
                // The perpendicular comes from Cross with Up; the second try (z == 0) uses +3 and
                // the third uses -3.
                originalPos = m_Position + (perp * (z == 0 ? 3f : -3f));
                newPos = originalPos + actualMovement;
            }

            if (!onPavement)
            {
                // When all three tries are blocked, the ball stays where it is.
                newPos = m_Position;
            }

            float distance = Vector3.Distance(m_Position, newPos);
            // Arc length over radius gives the roll in radians; for example, 4 units with radius
            // 12 gives about 0.33 rad.
            double rotation = distance / m_Radius;

            // Z movement rolls about Right and X movement about Forward, each signed by direction;
            // a diagonal step applies both, each with the full angle.
            if (movement.Z != 0)
            {
                int sign = movement.Z > 0 ? 1 : -1;
                m_NextRollMatrix *= Matrix.CreateFromAxisAngle(Vector3.Right, (float)rotation * sign);
            }
            if (movement.X != 0)
            {
                int sign = movement.X > 0 ? 1 : -1;
                m_NextRollMatrix *= Matrix.CreateFromAxisAngle(Vector3.Forward, (float)rotation * sign);
            }
            // Kept pending until ApplyMovement commits it, which lets Bounce() cancel this frame's
            // step.
            m_NextPosition = newPos;
        }
    }
}

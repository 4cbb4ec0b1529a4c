using Microsoft.Xna.Framework;

namespace HeightmapCollision
{
    /// <summary>
    /// A camera that follows a chased point from an offset, pulled toward its desired position by
    /// a damped spring. Reset snaps it there.
    /// </summary>
    public class ChaseCamera
    {
        public Vector3 ChasePosition { get; set; }
        public Vector3 ChaseDirection { get; set; } = Vector3.Forward;
        public Vector3 Up { get; set; } = Vector3.Up;

        /// <summary>
        /// Offsets in the chased object's space: Z runs against ChaseDirection, Y along Up.
        /// </summary>
        public Vector3 DesiredPositionOffset { get; set; } = new Vector3(0, 2, 2);
        public Vector3 LookAtOffset { get; set; } = new Vector3(0, 2.8f, 0);

        public float Stiffness { get; set; } = 1800f;
        public float Damping { get; set; } = 600f;
        public float Mass { get; set; } = 50f;

        public float AspectRatio { get; set; } = 4f / 3f;
        public float NearPlaneDistance { get; set; } = 1f;
        public float FarPlaneDistance { get; set; } = 10000f;

        public Vector3 Position { get; private set; }
        Vector3 velocity;
        public Matrix View { get; private set; }
        public Matrix Projection { get; private set; }

        Vector3 DesiredPosition
        {
            get { return ChasePosition + Vector3.TransformNormal(DesiredPositionOffset, ChaseTransform); }
        }

        Vector3 LookAt
        {
            get { return ChasePosition + Vector3.TransformNormal(LookAtOffset, ChaseTransform); }
        }

        Matrix ChaseTransform
        {
            get
            {
                Matrix transform = Matrix.Identity;
                transform.Forward = ChaseDirection;
                transform.Up = Up;
                transform.Right = Vector3.Cross(ChaseDirection, Up);
                return transform;
            }
        }

        /// <summary>
        /// Puts the camera at its desired position at rest.
        /// </summary>
        public void Reset()
        {
            Position = DesiredPosition;
            velocity = Vector3.Zero;
            UpdateMatrices();
        }

        /// <summary>
        /// Moves the camera one step along the spring toward its desired position.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Vector3 stretch = Position - DesiredPosition;
            Vector3 force = -Stiffness * stretch - Damping * velocity;
            velocity += force / Mass * elapsed;
            Position += velocity * elapsed;

            UpdateMatrices();
        }

        void UpdateMatrices()
        {
            View = Matrix.CreateLookAt(Position, LookAt, Up);
            Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, AspectRatio, NearPlaneDistance, FarPlaneDistance);
        }
    }
}

/*
 * Tests the game's rules directly, without a window or GameDriver. It covers text parsing in
 * Global, the player-to-pad mapping, controller buttons and sticks, terrain height lookup, the
 * ball's movement on a small synthetic heightmap, and the chase camera's spring. Terrain builds
 * one fixed grid, shared by the height, movement, wall and bounce tests. Step repeats the ball's
 * two phases, Move then ApplyMovement. Tests that change process-wide state, the current culture
 * and the static gamer mapping, restore it in finally blocks.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Xunit;
using EldaZa;
using HeightmapCollision;

namespace HeightmapCollision.Tests
{
    /// <summary>
    /// The rules under the game that need no window: parsing, the player mapping, the controller's
    /// button states, the heightmap, the ball's movement and collision, and the chase camera.
    /// </summary>
    public class LogicTests
    {
        [Fact]
        public void GlobalParsesSavedTextInTheInvariantCultureAndMapsNullToZero()
        {
            // Under de-DE the comma is the decimal separator, so reading "1.5" as 1.5 shows that
            // ParseFloat ignores the current culture. The old culture comes back in finally so
            // other code is unaffected.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(1.5f, Global.ParseFloat("1.5"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(-42, Global.ParseInt("-42"));
            Assert.True(Global.ParseBool("True"));
            Assert.False(Global.ParseBool("false"));
            // Null parses to the type's zero value instead of throwing.
            Assert.Equal(0f, Global.ParseFloat(null));
            Assert.Equal(0, Global.ParseInt(null));
            Assert.False(Global.ParseBool(null));
        }

        [Fact]
        public void GlobalRejectsMalformedText()
        {
            // Trailing text, a fraction given to ParseInt, and a word other than true or false
            // each throw FormatException.
            Assert.Throws<FormatException>(() => Global.ParseFloat("1,5x"));
            Assert.Throws<FormatException>(() => Global.ParseInt("1.5"));
            Assert.Throws<FormatException>(() => Global.ParseBool("yes"));
        }

        [Fact]
        public void LogicalGamerMapsPlayersToPadsUntilChanged()
        {
            // By default each logical gamer maps to the pad with the same number.
            Assert.Equal(PlayerIndex.Three, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Three));
            LogicalGamer.SetPlayerIndex(LogicalGamerIndex.Two, PlayerIndex.Four);
            try
            {
                Assert.Equal(PlayerIndex.Four, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two));
            }
            finally
            {
                // The default comes back in finally because the mapping is static and outlives
                // this test.
                LogicalGamer.SetPlayerIndex(LogicalGamerIndex.Two, PlayerIndex.Two);
            }
            // Index 4 lies past the four players and throws IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => LogicalGamer.GetPlayerIndex((LogicalGamerIndex)4));
        }

        [Fact]
        public void ButtonStatesTellAPressFromAHold()
        {
            Controller.Button button = new Controller.Button();
            Assert.True(button.IsUp());
            button.SetState(Controller.eState.Down);
            Assert.True(button.IsDown() && button.IsHeld() && !button.IsUp());
            button.SetState(Controller.eState.Held);
            Assert.True(!button.IsDown() && button.IsHeld());
            button.SetState(Controller.eState.NotHeld);
            // NotHeld reports neither down, held nor up, unlike a new button, so IsUp is a state
            // of its own rather than simply not held.
            Assert.False(button.IsDown() || button.IsHeld() || button.IsUp());
        }

        [Fact]
        public void SticksSnapSmallAxesToZeroAndNoticeATurn()
        {
            Controller.Stick stick = new Controller.Stick();
            // Both components are 0.2, inside the dead zone, so the stick reports no value.
            stick.SetVal(new Vector2(0.2f, -0.2f));
            Assert.False(stick.HasValue);
            // Each axis is snapped on its own: X 0.9 stays, and Y 0.2 becomes 0.
            stick.SetVal(new Vector2(0.9f, 0.2f));
            Assert.Equal(0.9f, stick.X);
            Assert.Equal(0f, stick.Y);
            // Pushed from the centre, the stick has turned.
            Assert.True(stick.ChangedDir);
            // (0.5, 0.1) snaps to (0.5, 0), the same direction as before, so there is no turn. (0,
            // 1) then points elsewhere and counts as a turn.
            stick.SetVal(new Vector2(0.5f, 0.1f));
            Assert.False(stick.ChangedDir);
            stick.SetVal(new Vector2(0, 1));
            Assert.True(stick.ChangedDir);
        }

        /// <summary>
        /// A 20 by 20 grid, 10 apart and centred on the origin, so X and Z run from -95 to 95:
        /// floor, but a wall of height 40 where X is 35 or more.
        /// </summary>
        static HeightMapInfo Terrain()
        {
            // heights[x, z] sits at world X = -95 + 10 * x, so x = 13 is X 35. Columns 13 to 19
            // form the wall, and column 12, at X 25, is the last floor column.
            float[,] heights = new float[20, 20];
            for (int x = 13; x < 20; x++)
                for (int z = 0; z < 20; z++)
                    heights[x, z] = 40;
            return new HeightMapInfo(heights, 10);
        }

        [Fact]
        public void HeightMapInfoBlendsTheSamplesAroundAPointAndClampsToItsEdge()
        {
            HeightMapInfo terrain = Terrain();
            Assert.Equal(0, terrain.GetHeight(new Vector3(0, 0, 0)));
            Assert.Equal(40, terrain.GetHeight(new Vector3(35, 0, -5)), 3);
            // (30, 0, 12) lies halfway between the floor column at X 25 and the wall column at X
            // 35, giving 20. Far outside the grid the lookup clamps to the nearest edge: 40 on the
            // wall side and 0 on the other.
            Assert.Equal(20, terrain.GetHeight(new Vector3(30, 0, 12)), 3);
            Assert.Equal(40, terrain.GetHeight(new Vector3(500, 0, 0)));
            Assert.Equal(0, terrain.GetHeight(new Vector3(-500, 0, -500)));
        }

        /// <summary>
        /// Runs Move and then ApplyMovement for the given number of steps, always passing false as
        /// the third argument to Move.
        /// </summary>
        static PlayerBall Step(PlayerBall ball, HeightMapInfo terrain, Vector3 movement, int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                ball.Move(terrain, movement, false);
                ball.ApplyMovement();
            }
            return ball;
        }

        [Fact]
        public void TheBallMovesBySpeedBoostAndCommitsNothingBeforeItsFirstMove()
        {
            HeightMapInfo terrain = Terrain();
            PlayerBall ball = new PlayerBall(null, null, null);
            ball.ApplyMovement();
            Step(ball, terrain, Vector3.Left, 1);
            // ApplyMovement before any Move leaves the ball in place. One step left then moves it
            // 4 units, from X 0 to -4, at height 5.
            Assert.Equal(new Vector3(-4, 5, 0), ball.Position);

            ball.SpeedBoostLevel = 3;
            Step(ball, terrain, Vector3.Left, 1);
            // At boost level 3, one step covers 6 units, from -4 to -10.
            Assert.Equal(new Vector3(-10, 5, 0), ball.Position);
            // Below the dead zone the ball stops.
            Step(ball, terrain, new Vector3(-0.05f, 0, 0), 1);
            Assert.Equal(new Vector3(-10, 5, 0), ball.Position);

            // Set as a matrix, the ball keeps its roll and place.
            Matrix rolled = Matrix.CreateRotationY(1) * Matrix.CreateTranslation(3, 5, 7);
            ball.MyMatrix = rolled;
            // Comparing where both matrices send the unit X axis, within 1e-4, checks the rotation
            // and the translation together.
            Assert.InRange(Vector3.Distance(Vector3.Transform(Vector3.UnitX, rolled), Vector3.Transform(Vector3.UnitX, ball.MyMatrix)), 0, 1e-4f);
        }

        [Fact]
        public void AWallStopsTheBallButItSlidesAlongIt()
        {
            HeightMapInfo terrain = Terrain();
            PlayerBall ball = Step(new PlayerBall(null, null, null), terrain, Vector3.Right, 30);
            float stop = ball.Position.X;
            // Thirty steps right at 4 units each would reach X 120, but the ball stops between X
            // 10 and 23, before the floor starts rising at X 25.
            Assert.InRange(stop, 10, 23);
            Step(ball, terrain, Vector3.Right, 5);
            Assert.Equal(stop, ball.Position.X);

            // Pushing diagonally into the wall keeps the move along it.
            Step(ball, terrain, Vector3.Normalize(new Vector3(1, 0, 1)), 5);
            Assert.Equal(stop, ball.Position.X);
            // X stays exactly at the stop while Z grows past 10, so only the part of the move that
            // runs into the wall is dropped.
            Assert.True(ball.Position.Z > 10, "slid: " + ball.Position);
        }

        [Fact]
        public void BouncingHoldsTheBallOneFrameOrPushesItBack()
        {
            HeightMapInfo terrain = Terrain();
            // Two steps along Forward, which is -Z in XNA, put the ball at Z -8.
            PlayerBall ball = Step(new PlayerBall(null, null, null), terrain, Vector3.Forward, 2);
            Vector3 before = ball.Position;
            ball.Move(terrain, Vector3.Forward, false);
            ball.Bounce();
            ball.ApplyMovement();
            // Bounce between Move and ApplyMovement cancels that frame's move, so the position is
            // unchanged.
            Assert.Equal(before, ball.Position);

            // A knockback of 8 pushes against the last direction and fades out.
            ball.Bounce(8);
            Step(ball, terrain, Vector3.Zero, 1);
            // The knockback reverses the last direction, Forward, so one idle step pushes the ball
            // 8 units toward +Z.
            Assert.Equal(before.Z + 8, ball.Position.Z, 3);
            ball.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
            Step(ball, terrain, Vector3.Zero, 1);
            // After a 0.5 s update the knockback has died out, so a further idle step leaves Z
            // where it was.
            Assert.Equal(before.Z + 8, ball.Position.Z, 3);
        }

        [Fact]
        public void TheChaseCameraSitsAtItsOffsetAndSpringsTowardIt()
        {
            ChaseCamera camera = new ChaseCamera();
            camera.DesiredPositionOffset = new Vector3(0, 900, 225);
            camera.LookAtOffset = new Vector3(0, 200, 60);
            camera.ChasePosition = new Vector3(10, 5, 0);
            camera.Stiffness = 6800;
            camera.Damping = 1600;
            camera.Mass = 50;
            camera.Reset();
            // Reset places the camera at ChasePosition plus DesiredPositionOffset: (10, 5, 0) +
            // (0, 900, 225) = (10, 905, 225).
            Assert.Equal(new Vector3(10, 905, 225), camera.Position);
            // The look-at point lies straight ahead, in the middle of the view.
            Vector3 lookAt = Vector3.Transform(new Vector3(10, 205, 60), camera.View);
            Assert.Equal(0, lookAt.X, 3);
            Assert.Equal(0, lookAt.Y, 3);
            Assert.True(lookAt.Z < 0);

            camera.ChasePosition = new Vector3(110, 5, 0);
            camera.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));
            // After one 1/60 s update, the spring has moved the camera part of the way toward X
            // 110, but not all of it.
            Assert.InRange(camera.Position.X, 10.5f, 109);
            for (int i = 0; i < 120; i++)
                camera.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));
            // Two more seconds of updates let the damped spring settle at X 110, checked to whole
            // units.
            Assert.Equal(110, camera.Position.X, 0);
        }
    }
}

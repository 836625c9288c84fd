/*
 * Drives the shared CameraManager through a full cycle: it adds two free cameras, switches between
 * them by id and by next, and updates two frames with the W key held during the second. Then it
 * removes both cameras. Everything runs inside the graphics fixture, because the manager is
 * initialized with the fixture's game.
 */
using System;
using Core.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Core.Tests
{
    [Collection("Graphics")]
    public class CameraTests
    {
        readonly GraphicsFixture _gfx;

        public CameraTests(GraphicsFixture gfx)
        {
            _gfx = gfx;
        }

        [Fact]
        public void FreeCameraLooksAndAdvancesTowardItsTarget()
        {
            _gfx.Run(() =>
            {
                CameraManager.Initialize(_gfx.Game, 0);
                CameraManager mgr = CameraManager.Instance();
                Vector3 target = new Vector3(10, 5, 10);
                FreeCameraControl cam = new FreeCameraControl(Vector3.Zero, target);
                mgr.AddGameControl(1, cam);
                FreeCameraControl other = new FreeCameraControl(Vector3.Zero, Vector3.UnitX);
                mgr.AddGameControl(2, other);
                mgr.SelectCamera(2);
                // With two cameras, next after camera 2 wraps round to camera 1.
                mgr.SelectNextCamera();
                Assert.Equal(1, mgr.Active);
                // An unknown id keeps the active camera, and its keys.
                mgr.SelectCamera(99);
                Assert.Equal(1, mgr.Active);

                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100));
                mgr.Update(frame);
                // The second update runs with W in InputTests.HeldKeys, and the key is taken out
                // again so that other tests see it released.
                InputTests.HeldKeys.Add(Keys.W);
                mgr.Update(frame);
                InputTests.HeldKeys.Remove(Keys.W);

                // In view space the target lies on the -Z axis, straight ahead of the camera. The
                // camera has also moved toward the target along that same direction.
                Vector3 seen = Vector3.Transform(target, mgr.GetMatrixView());
                Assert.True(Math.Abs(seen.X) < 1e-3f && Math.Abs(seen.Y) < 1e-3f && seen.Z < 0, seen.ToString());
                Assert.True(cam.Position.Length() > 0.1f);
                Assert.True(Vector3.Distance(Vector3.Normalize(cam.Position), Vector3.Normalize(target)) < 1e-3f, cam.Position.ToString());
                // Removing the active camera hands over to the one left.
                mgr.RemoveControl(1);
                Assert.Equal(2, mgr.Active);
                Assert.False(cam.IsEnabled);
                Assert.True(other.IsEnabled);
                // Leaves the shared manager with none of this test's cameras.
                mgr.RemoveControl(2);
            });
        }
    }
}

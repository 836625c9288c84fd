/*
 * Checks small core helpers against known answers: switching in the state machine, the element
 * pools, Variant, the text tokenizer, the math extensions, the PID controllers and the string and
 * path helpers. Each test builds its own objects, so no test shares state with another. Only the
 * tokenizer test touches the disk, through a temporary file that it deletes at the end.
 */
using System.IO;
using Core.Collections;
using Core.Dat;
using Core.MathEx;
using Core.States;
using Microsoft.Xna.Framework;
using Xunit;

namespace Core.Tests
{
    public class BasicsTests
    {
        /// <summary>
        /// Counts how often the initial state runs, so the test can see that Init followed by the
        /// first Run enters it once.
        /// </summary>
        class Machine : StateMachine
        {
            public int InitialRuns;
            public override void StateInitial() { InitialRuns++; }
        }

        /// <summary>
        /// The pool factory takes the class id from this static method, so
        /// RequestClassID&lt;Item&gt; returns 7.
        /// </summary>
        class Item
        {
            public static int GetClassID() { return 7; }
        }

        [Fact]
        public void StateMachine_StartsInitialState_ThenSwitchesOnRun()
        {
            Machine m = new Machine();
            Assert.True(m.Init());
            m.Run();
            Assert.Equal(1, m.InitialRuns);

            string log = "";
            StateTemplate<Machine> next = new StateTemplate<Machine>();
            // The begin, run and end actions append B, R and E to the log; 3 is the state's id.
            next.Set(m, () => log += "B", () => log += "R", () => log += "E", 3);
            m.SetState(next);
            Assert.Equal(3, m.GetNextState());
            // This Run switches to the queued state and calls its begin action and then its run
            // action in the same call. The end action is not called, so the log reads BR.
            m.Run();
            Assert.Equal("BR", log);
            Assert.Equal(3, m.GetState());
            Assert.True(m.IsState(next));
        }

        [Fact]
        public void Pools_GrowAndReuse()
        {
            // A pool of 2 asked for 3 elements grows once, so the realloc count is 1 and the
            // effective size is 3. After Reset it hands out the same elements again, starting with
            // the first.
            Pool<Item> pool = new Pool<Item>(2);
            Item a = pool.RequestElement();
            pool.RequestElement();
            Item c = pool.RequestElement();
            Assert.NotSame(a, c);
            Assert.Equal(1, ((IPool)pool).GetReallocCount());
            Assert.Equal(3, ((IPool)pool).GetEffectiveSize());
            ((IPool)pool).Reset();
            Assert.Same(a, pool.RequestElement());

            PoolFactory factory = new PoolFactory();
            // Before CreatePool the factory has no pool for Item, so it returns null.
            Assert.Null(factory.RequestElement<Item>());
            factory.CreatePool<Item>(1);
            Assert.Equal(7, factory.RequestClassID<Item>());
            Item f = factory.RequestElement<Item>();
            factory.Reset();
            Assert.Same(f, factory.RequestElement<Item>());

            SmartPool<string> smart = new SmartPool<string>(2);
            smart.AddObjects(new[] { "x", "y" });
            Assert.Equal("x", smart.GetObject());
            Assert.Equal("y", smart.GetObject());
            // With both objects taken, the smart pool returns null. A released object, even one
            // that was never added, is handed out next.
            Assert.Null(smart.GetObject());
            smart.ReleaseObject("z");
            Assert.Equal("z", smart.GetObject());
        }

        [Fact]
        public void Variant_KeepsValueAndChangeFlag()
        {
            Variant v = new Variant(new Vector3(1, 2, 3));
            Assert.Equal(new Vector3(1, 2, 3), v.GetValueVector3());
            // The flag is cleared here, so only the following SetValue can set it again.
            v.ValueAsChanged = false;
            v.SetValue(new Vector3(4, 5, 6));
            Assert.True(v.ValueAsChanged);
            Assert.Equal(new Vector3(4, 5, 6), v.GetValueVector3());
            Assert.Equal(2.5f, new Variant(2.5f).GetValueSingle());
            Assert.Equal("s", new Variant("s").GetValueString());
        }

        [Fact]
        public void Tokenizer_ReadsTokensAfterLeadingBlankLine_WithSingleSlashes()
        {
            string file = Path.GetTempFileName();
            // Two leading blank lines, slashes inside words and a trailing // comment that is not
            // skipped: // comes back as one token, and the rest of the line, with its leading
            // space, as the next.
            File.WriteAllText(file, "\n\nx/y z/w 3.5\n\nlast, 4 // note\n");
            Tokenizer t = new Tokenizer(file, true);
            Assert.Equal("x/y", t.Get());
            Assert.Equal("z/w", t.Get());
            Assert.Equal(3.5f, t.GetAsFloat());
            Assert.Equal("last", t.Get());
            Assert.Equal(",", t.Get());
            Assert.Equal(4, t.GetAsInt());
            Assert.Equal("//", t.Get());
            Assert.Equal(" note", t.Get());
            Assert.True(t.AtEnd);
            // Past the end, Get returns an empty string.
            Assert.Equal("", t.Get());
            t.Close();
            File.Delete(file);
        }

        [Fact]
        public void Math_KnownAnswers()
        {
            // Rotating UnitX by 0.5 rad about Y gives (cos 0.5, 0, -sin 0.5) = (0.8776, 0,
            // -0.4794).
            Vector3 r = Vector3Extension.RotateY(Vector3.UnitX, 0.5f);
            Assert.Equal(0.8776f, r.X, 3);
            Assert.Equal(-0.4794f, r.Z, 3);

            Vector3 dir = new Vector3(1, 0, 0);
            Assert.Equal(MathHelper.PiOver2, dir.GetAngleY(), 4);
            // From 0.1 to 6.0 the plain difference is 5.9; subtracting 2π gives the shorter way
            // round, -0.383.
            Assert.Equal(5.9f - MathHelper.TwoPi, 0.1f.GetNearestDiffAngle02PI(6.0f), 4);
            Assert.Equal(2f, 4f.SqrtAprox(), 1);
            Assert.Equal(4f, MathExtension.SqrtAprox(16), 1);
            // -π/2 is raised by 2π into [0, 2π), which gives 3π/2.
            Assert.Equal(3 * MathHelper.PiOver2, MathExtension.NormalizeRadian02Pi(-MathHelper.PiOver2), 4);

            float x, y, z;
            Matrix.CreateRotationY(0.3f).GetEulerAngles(out x, out y, out z);
            Assert.Equal(0.3f, y, 4);

            float yaw, pitch, roll;
            new Quaternion(1, 0, 0, 0).CalculateYawPitchRoll(out yaw, out pitch, out roll);
            Assert.Equal(0f, roll, 4);

            Vector3 pa, pb;
            float mua, mub;
            // These lines do not meet: one is the X axis and the other runs along Y at z = 1. The
            // call still returns true and gives the closest points, the origin and (0, 0, 1).
            Assert.True(Geometry.LineLineIntersect(new Vector3(-1, 0, 0), new Vector3(1, 0, 0),
                new Vector3(0, -1, 1), new Vector3(0, 1, 1), out pa, out pb, out mua, out mub));
            Assert.Equal(Vector3.Zero, pa);
            Assert.Equal(new Vector3(0, 0, 1), pb);
            Vector3 hit;
            // The segment from y = -2 to y = 2 crosses the plane with normal Up and distance 0 at
            // the origin.
            Assert.True(Geometry.Intersection_LinePLane(new Vector3(0, -2, 0), new Vector3(0, 2, 0), Vector3.Up, 0, out hit));
            Assert.Equal(Vector3.Zero, hit);

            // The ref overloads may write over their input.
            Matrix m = Matrix.CreateScale(2, 1, 4) * Matrix.CreateRotationY(0.3f), basis = Matrix.CreateRotationX(0.4f);
            Matrix inverse = m, converted = basis;
            MatrixExtension.Invert33(ref inverse, out inverse);
            Assert.Equal(MatrixExtension.Invert33(m), inverse);
            MatrixExtension.ConvertBasis33(ref m, ref converted, out converted);
            Assert.Equal(MatrixExtension.ConvertBasis33(m, basis), converted);

            // A solid cube of half extents 1 and mass 12 has inertia 8 about each axis.
            float mass = 12;
            Vector3 half = Vector3.One;
            // With half extents b and c across an axis, the value is m(b² + c²)/3 = 12 × 2 / 3 =
            // 8.
            Assert.Equal(8f, MatrixExtension.CreateSolidCuboidInertiaTensor(mass, half).M11, 4);
            MatrixExtension.CreateSolidCuboidInertiaTensor(ref mass, ref half, out m);
            Assert.Equal(8f, m.M33, 4);
        }

        [Fact]
        public void PID_IntegralTermFollowsTheErrorSinceStart()
        {
            // Two updates with a constant error of 1 give 1, not 2, so the value does not add the
            // error once per update.
            PIDFloat pid = new PIDFloat(0, 1, 0);
            pid.SetNowValue(0);
            pid.SetWantedValue(1);
            pid.Update();
            pid.Update();
            float value;
            Assert.True(pid.GetValue(out value));
            Assert.Equal(1f, value);

            PIDVector3 pid3 = new PIDVector3(0, 1, 0);
            pid3.SetNowValue(Vector3.Zero);
            pid3.SetWantedValue(Vector3.One);
            pid3.Update();
            pid3.Update();
            Vector3 v;
            Assert.True(pid3.GetValue(out v));
            Assert.Equal(new Vector3(1), v);
        }

        [Fact]
        public void StringAndPathHelpers()
        {
            // The flag makes the search case sensitive: without it, b matches B at index 1, and
            // with it nothing matches.
            Assert.Equal(1, StringEx.SearchString(new[] { "a", "B" }, "b", false));
            Assert.Equal(-1, StringEx.SearchString(new[] { "a", "B" }, "b", true));
            // The value after -map comes back without its quotes.
            Assert.Equal("my map", StringEx.GetParamCommandLine("-x 1 -map \"my map\" -y", "-map", true));
            Assert.Equal("a\nb\n", StringEx.PasteStrings("", new[] { "a", "b" }));
            Assert.Equal("c:\\dir", StringEx.PopDirectory("c:\\dir\\file"));
            Assert.Equal("c:\\dir", PathEx.PopDirectory("c:\\dir\\file"));
            // The comparison ignores case, and the relative path keeps its leading backslash.
            Assert.True(PathEx.IsPathRelativeToAbsolute("C:\\Game", "c:\\game\\art\\x"));
            Assert.Equal("\\art\\x", PathEx.RelativePathFromAbsolute("C:\\Game", "c:\\game\\art\\x"));
        }
    }
}

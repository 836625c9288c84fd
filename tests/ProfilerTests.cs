/*
 * Drives a profiler subclass through one frame of nested chunks, then checks its integrity flag,
 * the XML it prepares and the text it dumps to the console. The Probe subclass exposes the
 * protected integrity check. The private XML builder and its buffer are reached by reflection. The
 * console is redirected only around the dump call.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace Core.Tests
{
    [Collection("Graphics")]
    public class ProfilerTests
    {
        readonly GraphicsFixture _gfx;

        public ProfilerTests(GraphicsFixture gfx)
        {
            _gfx = gfx;
        }

        class Probe : Core.Profiler.Profiler
        {
            public bool Intact
            {
                get { return CheckIntegrity(); }
            }
        }

        [Fact]
        public void NestedChunksCloseWriteXmlAndDumpALineEach()
        {
            _gfx.EnsureEngine();
            Probe p = new Probe();
            p.Init(50);
            p.Begin();
            p.OpenChunk("Frame");
            p.OpenChunk("Physics");
            // Three opens against a single close leave the nesting unbalanced, so the integrity
            // check must fail until the second close of Physics.
            p.OpenChunk("physics");
            p.CloseChunk("Physics");
            Assert.False(p.Intact);
            p.CloseChunk("Physics");
            p.OpenChunk("Draw");
            p.CloseChunk("Draw");
            p.CloseChunk("Frame");
            p.End();
            Assert.True(p.Intact);

            typeof(Core.Profiler.Profiler).GetMethod("PrepareXMLInfo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(p, null);
            string xml = (string)typeof(Core.Profiler.Profiler).GetField("_szBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p);
            // Trailing '&' characters are trimmed before parsing. The root's first CHUNK is Frame,
            // whose direct children must be Physics and Draw alone, so the lowercase chunk is not
            // listed as a child of Frame.
            XElement frame = XDocument.Parse(xml.TrimEnd('&')).Root.Element("CHUNK");
            Func<XElement, float> time = e => float.Parse(e.Attribute("time").Value, System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal(new[] { "Physics", "Draw" }, frame.Elements("CHUNK").Select(e => e.Attribute("name").Value));
            // A parent's time must be at least the sum of its children's, with 1e-3 allowed for
            // float rounding. Times are parsed with the invariant culture, so a comma decimal
            // separator cannot break the parse.
            Assert.True(time(frame) + 1e-3f >= frame.Elements("CHUNK").Sum(time));

            TextWriter original = Console.Out;
            StringWriter console = new StringWriter();
            Console.SetOut(console);
            // The finally block restores Console.Out even if Dump throws, so later tests write to
            // the real console again.
            try
            {
                p.Dump();
            }
            finally
            {
                Console.SetOut(original);
            }
            string[] lines = console.ToString().Split(Environment.NewLine);
            Assert.Contains("PROFILER", lines);
            // The dump puts each name at the start of its line followed by a space, and indents
            // one nesting level by two spaces.
            Assert.Contains(lines, l => l.StartsWith("Frame "));
            Assert.Contains(lines, l => l.StartsWith("  Physics "));
            Assert.Contains(lines, l => l.StartsWith("  Draw "));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Build.Content
{
    /// <summary>
    /// The project's own content builder, since MonoGame's effect compiler cannot run here.
    /// Usage: ContentBuilder sourceFolder outputFolder. Under the source folder, by asset path:
    /// *.glsl effects become MGFX .xnb files for MonoGame's OpenGL EffectReader, *.font
    /// descriptions become Build.Assets.Grx.CustomFontTexture .xnb files over a plain glyph sheet,
    /// *.settings become objects read by MonoGame's ReflectiveReader, and *.png placeholder pictures
    /// are copied (ContentManager loads a picture when no .xnb exists).
    /// </summary>
    class ContentBuilder
    {
        #region Effect source format
        // Header lines: "param Name Type [Count]" (bool, float, float2, float3, float4, float4x4, texture)
        // and "technique Name" (several: each gets its own pass, built with "#define Name"); then
        // a "[vertex]" and/or a "[pixel]" section of GLSL. Numeric
        // parameters share one constant buffer (vs_uniforms_vec4 / ps_uniforms_vec4) and reach the
        // GLSL as macros (arrays as Name(i)); a matrix is used as "v * Matrix" (rows are XNA rows).
        // Textures are pixel-shader samplers, slots in declaration order. Vertex inputs are
        // declared "attribute vec4 name; // Usage Index", e.g. "// Position 0".
        #endregion

        static readonly string[] Usages = { "Position", "Color", "TextureCoordinate", "Normal", "Binormal", "Tangent", "BlendIndices", "BlendWeight" };

        const string EffectReader = "Microsoft.Xna.Framework.Content.EffectReader, Microsoft.Xna.Framework.Graphics";

        class Param
        {
            public string Name;
            public int Class, Type, Rows, Cols, Count, Register;
            /// <summary>
            /// Size is counted in vec4 registers: rows times the element count, or rows alone for a
            /// non-array. A texture has zero rows and takes none.
            /// </summary>
            public int Size { get { return Rows * Math.Max(Count, 1); } }
        }

        static int Main(string[] args)
        {
            // Both the source and the output folder arguments are required.
            string source = Path.GetFullPath(args[0]);
            string output = Path.GetFullPath(args[1]);
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(source, file);
                // Only bin and obj directly under the source folder are skipped.
                if (rel.StartsWith("bin" + Path.DirectorySeparatorChar) || rel.StartsWith("obj" + Path.DirectorySeparatorChar))
                    continue;
                string target = Path.Combine(output, rel);
                switch (Path.GetExtension(file))
                {
                    case ".png":
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(file, target, true);
                        break;
                    case ".glsl":
                        byte[] effect = BuildEffect(File.ReadAllText(file));
                        // EffectReader expects the byte count before the MGFX data.
                        WriteXnb(Path.ChangeExtension(target, ".xnb"), new[] { EffectReader }, w => { w.Write(effect.Length); w.Write(effect); });
                        break;
                    case ".font":
                        BuildFont(File.ReadAllLines(file), Path.ChangeExtension(target, ".xnb"));
                        break;
                    case ".settings":
                        BuildSettings(File.ReadAllLines(file), Path.ChangeExtension(target, ".xnb"));
                        break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes an uncompressed XNB for DesktopGL: the type readers, no shared resources, then
        /// the root object read by the first reader.
        /// </summary>
        static void WriteXnb(string path, string[] readers, Action<BinaryWriter> write)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                // 'd' marks the DesktopGL platform. Format version 5 and flags 0 (uncompressed)
                // follow.
                w.Write(Encoding.ASCII.GetBytes("XNBd"));
                w.Write((byte)5);
                w.Write((byte)0);
                // This is a placeholder for the total file size. It is filled in at offset 6,
                // after the 4 magic bytes and two single bytes, once everything is written.
                w.Write(0);
                w.Write7BitEncodedInt(readers.Length);
                foreach (string reader in readers)
                {
                    w.Write(reader);
                    // Reader version.
                    w.Write(0);
                }
                // There are no shared resources. Next comes the root object's 1-based reader
                // index, where 1 means the first reader.
                w.Write7BitEncodedInt(0);
                w.Write7BitEncodedInt(1);
                write(w);
                w.Seek(6, SeekOrigin.Begin);
                w.Write((int)ms.Length);
                File.WriteAllBytes(path, ms.ToArray());
            }
        }

        #region Effects
        static byte[] BuildEffect(string text)
        {
            List<Param> parameters = new List<Param>();
            Dictionary<string, string> stages = new Dictionary<string, string>();
            List<string> techniques = new List<string>();
            string stage = null;
            int registers = 0;
            foreach (string line in text.Split('\n'))
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // A line starting with '[' opens a stage section. Every later line belongs to a
                // section, so header lines must come before the first one.
                if (line.StartsWith("["))
                {
                    stage = line.Trim().Trim('[', ']');
                    stages[stage] = "";
                }
                else if (stage != null)
                    stages[stage] += line + "\n";
                else if (words.Length > 1 && words[0] == "technique")
                    techniques.Add(words[1]);
                else if (words.Length > 2 && words[0] == "param")
                {
                    // Type 3 with Class 0 is a float scalar by default; the switch below adjusts
                    // it.
                    Param p = new Param { Name = words[1], Count = words.Length > 3 ? int.Parse(words[3]) : 0, Type = 3, Rows = 1, Cols = 1 };
                    switch (words[2])
                    {
                        case "float": p.Class = 0; break;
                        case "bool": p.Class = 0; p.Type = 1; break;
                        case "float4x4": p.Class = 2; p.Rows = 4; p.Cols = 4; break;
                        case "texture": p.Class = 3; p.Type = 7; p.Rows = 0; p.Cols = 0; break;
                        // For floatN, the digit after "float" is the column count, so float3 gives
                        // 3.
                        default: p.Class = 1; p.Cols = words[2][5] - '0'; break;
                    }
                    // Registers are handed out in declaration order. float4x4 World, float3 Lights
                    // 8 and float Time start at 0, 4 and 12, taking 13 in all.
                    p.Register = registers;
                    registers += p.Size;
                    parameters.Add(p);
                }
            }

            if (techniques.Count == 0)
                techniques.Add("Technique1");

            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(Encoding.ASCII.GetBytes("MGFX"));
                // MGFX version 10 and profile 0 come first, then the cache key of the source text.
                w.Write((byte)10);
                w.Write((byte)0);
                w.Write(Hash(text));

                List<string> order = new List<string>(stages.Keys);
                // There is one buffer per stage, all with the same layout holding every numeric
                // parameter. There is none when nothing is numeric.
                w.Write(registers > 0 ? order.Count : 0);
                if (registers > 0)
                {
                    foreach (string s in order)
                    {
                        w.Write(s.Substring(0, 1) + "s_uniforms_vec4");
                        w.Write((short)(registers * 16));
                        List<Param> numeric = parameters.FindAll(p => p.Class != 3);
                        w.Write(numeric.Count);
                        foreach (Param p in numeric)
                        {
                            w.Write(parameters.IndexOf(p));
                            // Offsets are in bytes, 16 per vec4 register.
                            w.Write((ushort)(p.Register * 16));
                        }
                    }
                }

                // Shaders are written technique by technique, stages in section order, so
                // technique t's shader for stage s is at t * order.Count + s. The pass indexes
                // below use the same formula.
                w.Write(order.Count * techniques.Count);
                foreach (string t in techniques)
                    foreach (string s in order)
                        WriteShader(w, s == "vertex", "#define " + t + "\n" + stages[s], parameters, registers, order.IndexOf(s));

                w.Write(parameters.Count);
                foreach (Param p in parameters)
                    WriteParameter(w, p.Class, p.Type, p.Name, p.Rows, p.Cols, p.Count);

                w.Write(techniques.Count);
                for (int t = 0; t < techniques.Count; t++)
                {
                    w.Write(techniques[t]);
                    w.Write(0);
                    w.Write(1);
                    w.Write("Pass1");
                    w.Write(0);
                    w.Write(order.Contains("vertex") ? t * order.Count + order.IndexOf("vertex") : -1);
                    w.Write(order.Contains("pixel") ? t * order.Count + order.IndexOf("pixel") : -1);
                    // The pass has no blend, depth-stencil or rasterizer state.
                    w.Write(false);
                    w.Write(false);
                    w.Write(false);
                }
                w.Write(Encoding.ASCII.GetBytes("MGFX"));
                return ms.ToArray();
            }
        }

        static void WriteShader(BinaryWriter w, bool vertex, string body, List<Param> parameters, int registers, int cbuffer)
        {
            string prefix = vertex ? "vs" : "ps";
            string u = prefix + "_uniforms_vec4";
            StringBuilder code = new StringBuilder("#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n");
            if (registers > 0)
                code.AppendFormat("uniform vec4 {0}[{1}];\n", u, registers);
            List<Param> textures = parameters.FindAll(p => p.Class == 3);
            foreach (Param p in parameters)
            {
                // Array element i starts Rows registers after the previous one. float4x4 Bones 10
                // at register 4 gives Bones(i) reading registers 4+4*(i) to 4+4*(i)+3.
                string index = p.Count > 0 ? string.Format("{0}+{1}*(i)", p.Register, p.Rows) : p.Register.ToString();
                string value = p.Class == 2
                    ? string.Format("mat4({0}[{1}],{0}[{1}+1],{0}[{1}+2],{0}[{1}+3])", u, index)
                    : string.Format("{0}[{1}]{2}", u, index, p.Cols == 4 ? "" : "." + "xyz".Substring(0, p.Cols));
                if (p.Class != 3)
                    code.AppendFormat("#define {0}{1} {2}\n", p.Name, p.Count > 0 ? "(i)" : "", value);
                else if (!vertex)
                    code.AppendFormat("uniform sampler2D {0};\n", p.Name);
            }
            if (vertex)
                code.Append("uniform vec4 posFixup;\n#define main user_main\n").Append(body).Append("#undef main\nvoid main()\n{\n\tuser_main();\n" +
                    "\tgl_Position.y = gl_Position.y * posFixup.y;\n\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
                    "\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n");
            else
                code.Append(body);

            byte[] bytes = Encoding.ASCII.GetBytes(code.ToString());
            w.Write(vertex);
            w.Write(bytes.Length);
            w.Write(bytes);
            // Only pixel shaders list samplers. Texture and sampler slot are both i, in
            // declaration order, followed by the texture's parameter index.
            w.Write((byte)(vertex ? 0 : textures.Count));
            if (!vertex)
            {
                for (int i = 0; i < textures.Count; i++)
                {
                    w.Write((byte)0);
                    w.Write((byte)i);
                    w.Write((byte)i);
                    w.Write(false);
                    w.Write(textures[i].Name);
                    w.Write((byte)parameters.IndexOf(textures[i]));
                }
            }
            // Each shader uses one constant buffer, its own stage's.
            w.Write((byte)(registers > 0 ? 1 : 0));
            if (registers > 0)
                w.Write((byte)cbuffer);
            // Only vertex shaders have attributes. The comment after each one gives its usage name
            // and index.
            MatchCollection attributes = Regex.Matches(vertex ? body : "", @"attribute\s+\w+\s+(\w+)\s*;\s*//\s*(\w+)\s+(\d+)");
            w.Write((byte)attributes.Count);
            foreach (Match m in attributes)
            {
                w.Write(m.Groups[1].Value);
                w.Write((byte)Array.IndexOf(Usages, m.Groups[2].Value));
                w.Write(byte.Parse(m.Groups[3].Value));
                w.Write((short)0);
            }
        }

        static void WriteParameter(BinaryWriter w, int cls, int type, string name, int rows, int cols, int count)
        {
            w.Write((byte)cls);
            w.Write((byte)type);
            w.Write(name);
            // The semantic is empty, then no annotations follow.
            w.Write("");
            w.Write(0);
            w.Write((byte)rows);
            w.Write((byte)cols);
            w.Write(count);
            // Each array element is written as its own parameter with no elements.
            for (int i = 0; i < count; i++)
                WriteParameter(w, cls, type, "", rows, cols, 0);
            // No struct members.
            w.Write(0);
            // Zero default values are written only for non-array float and bool, 4 bytes per
            // component, so a float4x4 writes 64.
            if (count == 0 && (type == 3 || type == 1))
                w.Write(new byte[rows * cols * 4]);
        }

        /// <summary>
        /// MonoGame caches effects by this key, so each source needs its own stable value.
        /// </summary>
        static int Hash(string text)
        {
            // This is 32-bit FNV-1a over the UTF-16 characters, so the same text always gives the
            // same key.
            uint h = 2166136261;
            foreach (char c in text)
                h = (h ^ c) * 16777619;
            return (int)h;
        }
        #endregion

        #region Settings
        static readonly Dictionary<string, string> MemberReaders = new Dictionary<string, string>
        {
            { "string", "StringReader" }, { "float", "SingleReader" }, { "int", "Int32Reader" }, { "bool", "BooleanReader" }, { "Vector3", "Vector3Reader" },
        };

        /// <summary>
        /// "type Full.Name, Assembly", then one "Member type value" line per public field, in the
        /// order the class declares them.
        /// </summary>
        static void BuildSettings(string[] lines, string path)
        {
            List<string> readers = new List<string>();
            List<string[]> members = new List<string[]>();
            foreach (string line in lines)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Lines starting with // and lines with fewer than two words are skipped.
                if (line.StartsWith("//") || words.Length < 2)
                    continue;
                if (words[0] == "type")
                    readers.Insert(0, "Microsoft.Xna.Framework.Content.ReflectiveReader`1[[" + line.Substring(5).Trim() + "]], Microsoft.Xna.Framework");
                else
                {
                    // A member type missing from MemberReaders stops the build with an exception.
                    words[1] = "Microsoft.Xna.Framework.Content." + MemberReaders[words[1]] + ", Microsoft.Xna.Framework";
                    if (!readers.Contains(words[1]))
                        readers.Add(words[1]);
                    members.Add(words);
                }
            }
            WriteXnb(path, readers.ToArray(), w =>
            {
                foreach (string[] m in members)
                {
                    if (m[1].Contains("StringReader"))
                    {
                        // Strings are written as objects, led by their 1-based reader index. These
                        // indexes are taken here, after every reader is in the list. Ints, bools
                        // and floats go inline.
                        w.Write7BitEncodedInt(readers.IndexOf(m[1]) + 1);
                        w.Write(m[2]);
                    }
                    else if (m[1].Contains("Int32Reader"))
                        w.Write(int.Parse(m[2]));
                    else if (m[1].Contains("BooleanReader"))
                        w.Write(bool.Parse(m[2]));
                    else
                        for (int i = 2; i < m.Length; i++)
                            w.Write(float.Parse(m[i], CultureInfo.InvariantCulture));
                }
            });
        }
        #endregion

        #region Font
        /// <summary>
        /// A placeholder CustomFontTexture: a SpriteFont whose glyphs are plain cells of a white
        /// sheet (space left blank), and one Cropping entry per glyph.
        /// </summary>
        static void BuildFont(string[] lines, string path)
        {
            Dictionary<string, int> d = new Dictionary<string, int>();
            foreach (string line in lines)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && !line.StartsWith("//"))
                    d[words[0]] = int.Parse(words[1]);
            }
            // The keys first, last, advance, linespacing, width and height are all required. Cells
            // are advance by linespacing, 16 per row: first 32 and last 126 give 95 glyphs in 6
            // rows.
            int first = d["first"], count = d["last"] - first + 1, cellW = d["advance"], cellH = d["linespacing"];
            int glyphW = d["width"], glyphH = d["height"], columns = 16, rows = (count + columns - 1) / columns;
            int width = columns * cellW, height = rows * cellH;
            byte[] pixels = new byte[width * height * 4];
            // The loop starts at 1, so the first glyph's cell stays transparent. Each other glyph
            // is an opaque white width-by-height block at its cell's top left, which must fit
            // inside the cell.
            for (int c = 1; c < count; c++)
                for (int y = 0; y < glyphH; y++)
                    for (int x = 0; x < glyphW; x++)
                        for (int k = 0; k < 4; k++)
                            pixels[(((c / columns) * cellH + y) * width + (c % columns) * cellW + x) * 4 + k] = 255;

            string[] readers =
            {
                "Build.Assets.Grx.CustomFontTextureReader, BuildAssets",
                "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector2, Microsoft.Xna.Framework]], Microsoft.Xna.Framework",
                "Microsoft.Xna.Framework.Content.Vector2Reader, Microsoft.Xna.Framework",
                "Microsoft.Xna.Framework.Content.SpriteFontReader, Microsoft.Xna.Framework.Graphics",
                "Microsoft.Xna.Framework.Content.Texture2DReader, Microsoft.Xna.Framework.Graphics",
                "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework]], Microsoft.Xna.Framework",
                "Microsoft.Xna.Framework.Content.RectangleReader, Microsoft.Xna.Framework",
                "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, mscorlib]], Microsoft.Xna.Framework",
                "Microsoft.Xna.Framework.Content.CharReader, Microsoft.Xna.Framework",
                "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework]], Microsoft.Xna.Framework",
                "Microsoft.Xna.Framework.Content.Vector3Reader, Microsoft.Xna.Framework",
            };
            WriteXnb(path, readers, w =>
            {
                // Cropping
                w.Write7BitEncodedInt(2);
                w.Write(count);
                for (int c = 0; c < count; c++)
                {
                    w.Write(0f);
                    w.Write(0f);
                }
                // SpriteFont: texture, glyph bounds, cropping, characters, line spacing, spacing,
                // kerning, default character
                w.Write7BitEncodedInt(4);
                w.Write7BitEncodedInt(5);
                w.Write(0);
                w.Write(width);
                w.Write(height);
                w.Write(1);
                w.Write(pixels.Length);
                w.Write(pixels);
                for (int list = 0; list < 2; list++)
                {
                    // The first list holds cell rectangles on the sheet; the second holds
                    // cropping, with zero offset and the glyph size.
                    w.Write7BitEncodedInt(6);
                    w.Write(count);
                    for (int c = 0; c < count; c++)
                    {
                        w.Write(list == 0 ? (c % columns) * cellW : 0);
                        w.Write(list == 0 ? (c / columns) * cellH : 0);
                        w.Write(glyphW);
                        w.Write(glyphH);
                    }
                }
                w.Write7BitEncodedInt(8);
                w.Write(count);
                for (int c = 0; c < count; c++)
                    w.Write((byte)(first + c));
                w.Write(cellH);
                w.Write(0f);
                w.Write7BitEncodedInt(10);
                w.Write(count);
                for (int c = 0; c < count; c++)
                {
                    // Left bearing, width and right bearing add up to the advance: advance 10 and
                    // width 8 give 1, 8, 1.
                    w.Write((float)(cellW - glyphW) / 2);
                    w.Write((float)glyphW);
                    w.Write((float)(cellW - glyphW) / 2);
                }
                // A default character follows, '?'.
                w.Write(true);
                w.Write((byte)'?');
            });
        }
        #endregion
    }
}

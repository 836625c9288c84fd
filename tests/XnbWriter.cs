using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace Core.Tests
{
    /// <summary>
    /// Writes small uncompressed .xnb files (platform 'd', version 5) for the content readers.
    /// The reader list holds type names as MonoGame resolves them: Of&lt;T&gt;() for a public reader
    /// (ours, or MonoGame's ListReader/ArrayReader/EnumReader/ReflectiveReader), Mg("Int32Reader")
    /// for MonoGame's internal ones. A generic reader needs the reader of its element in the list.
    /// The first reader reads the root object; a nested object read with ReadObject is written as
    /// Obj(its reader's 1-based index, 0 for null) followed by its data; value types inside lists
    /// and arrays are written without an index.
    /// </summary>
    public static class XnbWriter
    {
        public static string Of<TReader>() { return typeof(TReader).AssemblyQualifiedName; }

        public static string Mg(string reader) { return "Microsoft.Xna.Framework.Content." + reader; }

        public static void Write(string path, string[] readers, Action<BinaryWriter> body)
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            w.Write7BitEncodedInt(readers.Length);
            foreach (string reader in readers)
            {
                w.Write(reader);
                w.Write(0);     // reader version
            }
            w.Write7BitEncodedInt(0);   // shared resources
            w.Obj(1);
            body(w);
            w.Flush();

            using (BinaryWriter file = new BinaryWriter(File.Create(path)))
            {
                file.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', 5, 0 });
                file.Write((int)data.Length + 10);
                file.Write(data.ToArray());
            }
        }

        public static void Obj(this BinaryWriter w, int reader) { w.Write7BitEncodedInt(reader); }

        /// <summary>A string read with ReadObject: the StringReader's index, then the string.</summary>
        public static void Str(this BinaryWriter w, int reader, string s) { w.Obj(reader); w.Write(s); }

        public static void Write(this BinaryWriter w, Vector2 v) { w.Write(v.X); w.Write(v.Y); }

        public static void Write(this BinaryWriter w, Vector3 v) { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); }

        public static void Write(this BinaryWriter w, Vector4 v) { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); w.Write(v.W); }

        public static void Write(this BinaryWriter w, Quaternion q) { w.Write(q.X); w.Write(q.Y); w.Write(q.Z); w.Write(q.W); }

        public static void Write(this BinaryWriter w, Matrix m)
        {
            for (int i = 0; i < 16; i++)
                w.Write(m[i]);
        }
    }
}

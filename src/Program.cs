/*
 * Extracts animation data from a binary file named by the first argument into an anim folder. A
 * header at byte 32 gives the count and offset of three tables. Names are read first and written
 * to anim/names.txt, because the import and export records refer to them by index. Each export
 * whose class resolves to the import named AnimSequence has its data block copied out.
 */
using System;
using System.IO;
using System.Text;

namespace IJ2Unpack
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 1) return;
            if (!Directory.Exists("anim"))
                Directory.CreateDirectory("anim");

            FileStream s = new FileStream(args[0], FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(s);

            // The three count/offset pairs follow in the order names, exports, imports.
            s.Position = 32;

            int nameCount = br.ReadInt32();
            long nameOff = br.ReadInt64();
            int exportCount = br.ReadInt32();
            long expOff = br.ReadInt64();
            int importCount = br.ReadInt32();
            long impOff = br.ReadInt64();

            StringBuilder txt = new StringBuilder();
            string[] names = new string[nameCount];
            s.Position = nameOff;
            for (int i = 0; i < nameCount; i++)
            {
                int strLen = br.ReadInt32();
                // Each name is a 32-bit length followed by that many bytes, so the 4 bytes "Foo\0"
                // become "Foo".
                string str = Encoding.Default.GetString(br.ReadBytes(strLen)).Trim('\0');
                txt.AppendLine(str);
                names[i] = str;
            }

            File.WriteAllText("anim/names.txt", txt.ToString());

            string[] imports = new string[importCount];
            s.Position = impOff;
            // Each import record is 28 bytes, and only the name index at byte 20 is kept.
            for (int i = 0; i < importCount; i++)
            {
                s.Position += 20;
                imports[i] = names[br.ReadInt32()];
                s.Position += 4;
            }

            s.Position = expOff;
            for (int i = 0; i < exportCount; i++)
            {
                // Class references are stored as negative numbers, so -1 maps to import slot 0 and
                // -3 to slot 2; a non-negative value gives a negative index and is passed over.
                int classIndex = -br.ReadInt32()-1;
                // Each export record spans 72 bytes, and only the class, name, size and data
                // offset are used.
                s.Position += 8;
                string name = names[br.ReadInt32()];
                s.Position += 36;
                int size = br.ReadInt32();
                long off = br.ReadInt64();
                s.Position += 8;
                // Marks the end of the record so the loop can resume there after seeking to the
                // data.
                long bm = s.Position;
                
                if (classIndex >= 0 && imports[classIndex].Equals("AnimSequence")) {
                    s.Position = off;
                    Console.WriteLine(name);
                    string outPath = "anim/" + name + "."+imports[classIndex];
                    if (IsInsideFolder(outPath, "anim"))
                        File.WriteAllBytes(outPath, br.ReadBytes(size));
                }
                s.Position = bm;
            }

            br.Close();

            Console.WriteLine("Finished exporting. Press any key to close...");
            Console.ReadKey();
        }

        private static bool IsInsideFolder(string path, string folder)
        {
            // Appending a separator stops a sibling folder such as "animx" from passing the prefix
            // test.
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}

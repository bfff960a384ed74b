/*
 * Reads a compiled CrossLang binary into memory and exposes its metadata for display. Load checks
 * an eight-character signature in an 18-byte header and takes the version from that header. It
 * then walks a counted series of chunks, each a four-byte name and a big-endian size, filling the
 * string, resource, dependency, function, class and chunk lists. Most text fields are stored as
 * indexes into the string table, so they resolve only after a STRS chunk has filled Strings.
 * GetIcon and GetPrettyName derive display values from what was loaded.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CrossLangDevStudio
{
    public class CrossLangFile
    {
        /// <summary>
        /// Compared byte by byte against the start of the header; only these eight ASCII characters
        /// are checked.
        /// </summary>
        private const string CROSSVM = "TCROSSVM";

        public CrossLangVersion Version { get; private set; }
        public string Name { get; private set; } = "";
        public string Info { get; private set; } = "";
        /// <summary>
        /// Parses the INFO JSON text on every access; when deserialization yields null, an empty
        /// object is returned instead.
        /// </summary>
        public CrossLangInfo InfoObject => JsonConvert.DeserializeObject<CrossLangInfo>(this.Info) ?? new CrossLangInfo();
        /// <summary>
        /// Index into Resources taken from the ICON chunk; -1 means no icon was read.
        /// </summary>
        public int Icon { get; private set; } = -1;

        /// <summary>
        /// String table filled by STRS chunks; other chunks refer to text by its position in this
        /// list.
        /// </summary>
        public List<string> Strings { get; } = new List<string>();

        public List<byte[]> Resources { get; } = new List<byte[]>();

        public List<CrossLangDependency> Dependencies { get; } = new List<CrossLangDependency>();

        public List<CrossLangFunction> Functions { get; } = new List<CrossLangFunction>();

        public List<CrossLangClass> Classes { get; } = new List<CrossLangClass>();

        /// <summary>
        /// Name parts of each CHKS record; the record bodies are skipped, not kept.
        /// </summary>
        public List<string[]> Chunks { get; } = new List<string[]>();

        /// <summary>
        /// Uses the resource at Icon when it is a valid index, otherwise the bundled crosslang.png
        /// asset, and decodes it at the requested height.
        /// </summary>
        public Bitmap GetIcon(int height = 128)
        {
            using Stream iconStream = (Icon > -1 && Icon < this.Resources.Count) ? new MemoryStream(this.Resources[Icon], false) :
                AssetLoader.Open(new Uri("avares://CrossLangDevStudio/Assets/crosslang.png"));
            return Bitmap.DecodeToHeight(iconStream, height, BitmapInterpolationMode.HighQuality);
        }

        /// <summary>
        /// Prefers the info's ShortNamePretty, then its ShortName, skipping blank values, and falls
        /// back to the NAME chunk text.
        /// </summary>
        internal string GetPrettyName()
        {
            CrossLangInfo info = this.InfoObject;
            if (info != null)
            {
                if (!string.IsNullOrWhiteSpace(info.ShortNamePretty))
                    return info.ShortNamePretty;

                if (!string.IsNullOrWhiteSpace(info.ShortName))
                    return info.ShortName;
            }

            return this.Name;
        }

        /// <summary>
        /// When the file doesn't exist, nothing happens and the object stays as it was.
        /// </summary>
        public void Load(string path)
        {
            if (File.Exists(path))
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    this.Load(fs);
                }
            }
        }

        /// <summary>
        /// The lists are appended to and never cleared, so loading twice into one object
        /// accumulates both inputs.
        /// </summary>
        public void Load(Stream strm)
        {
            byte[] header = new byte[18];
            // ReadExactly throws if fewer than 18 bytes remain.
            strm.ReadExactly(header);

            for (int i = 0; i < CrossLangFile.CROSSVM.Length; i++)
            {
                if (header[i] != (byte)CrossLangFile.CROSSVM[i])
                {
                    throw new Exception("Invalid signature");
                }
            }

            // The version is read from the header starting at byte 13.
            this.Version = new CrossLangVersion(header, 13);

            // From here on, the header array is reused as scratch space for every fixed-size read;
            // this first value is the number of chunks that follow.
            uint chunks = this.readUInt(strm, header);
            for (uint i = 0; i < chunks; i++)
            {
                string chunkName = this.readChunkName(strm, header);
                // Handled chunks consume as many bytes as their own fields describe; chunkSize
                // itself is used only by RESO, the DEPS size check and the default skip.
                uint chunkSize = this.readUInt(strm, header);
                switch (chunkName)
                {
                    // Each record is a part count, that many string indexes, then a value kept as
                    // the function's chunk id.
                    case "FUNS":
                        uint count = this.readUInt(strm, header);
                        for (uint j = 0; j < count; j++)
                        {
                            uint partCount = this.readUInt(strm, header);
                            string[] parts = this.readStrings(strm, header, partCount);

                            uint entry = this.readUInt(strm, header);
                            this.Functions.Add(new CrossLangFunction(parts, entry));
                        }
                        break;
                    // Each record is a part count, that many string indexes, and a byte count
                    // whose bytes are skipped, so only the name parts are kept.
                    case "CHKS":
                        uint chkCount = this.readUInt(strm, header);
                        for (uint j = 0; j < chkCount; j++)
                        {
                            uint partCount = this.readUInt(strm, header);
                            string[] parts = this.readStrings(strm, header, partCount);

                            uint chunkCount = this.readUInt(strm, header);
                            strm.Skip(chunkCount);
                            this.Chunks.Add(parts);
                        }
                        break;
                    case "NAME":
                        this.Name = this.readString(strm, header);
                        break;
                    case "INFO":
                        this.Info = this.readString(strm, header);
                        break;
                    case "ICON":
                        // Kept as an index into Resources, which GetIcon checks against the list
                        // bounds before use.
                        this.Icon = (int)this.readUInt(strm, header);
                        break;
                    case "RESO":
                        // The whole chunk body becomes one resource, so resource indexes follow
                        // the order of the RESO chunks.
                        this.Resources.Add(this.readBytes(strm, chunkSize));
                        break;
                    // Strings are appended in order across all STRS chunks, so index n in later
                    // records means the n-th string read.
                    case "STRS":
                        uint strCount = this.readUInt(strm, header);
                        for (uint j = 0; j < strCount; j++)
                        {
                            this.readStringNoUse(strm, header);
                        }
                        break;
                    case "DEPS":
                        // Only a nine-byte body is parsed: a four-byte string index followed by a
                        // five-byte version read into the start of the header array.
                        if (chunkSize == 9)
                        {
                            string name = this.readString(strm, header);
                            strm.ReadExactly(header, 0, 5);
                            CrossLangVersion ver = new CrossLangVersion(header, 0);

                            this.Dependencies.Add(new CrossLangDependency()
                            {
                                Name = name,
                                Version = ver
                            });
                        }
                        break;
                    case "CLSS":
                        // Each class record is a documentation index, name parts, inherited-name
                        // parts and a member list; the parts are joined with dots, so parts a and
                        // b give the name a.b.
                        uint clCount = this.readUInt(strm, header);
                        for (uint j = 0; j < clCount; j++)
                        {
                            string doc = this.readString(strm, header);

                            uint nameParts = this.readUInt(strm, header);
                            string[] pts = this.readStrings(strm, header, nameParts);
                            string nm = string.Join(".", pts);

                            uint inhParts = this.readUInt(strm, header);
                            string[] ipts = this.readStrings(strm, header, inhParts);
                            string inhNm = string.Join(".", ipts);

                            uint ents = this.readUInt(strm, header);
                            List<CrossLangClassEntry> entryList = new List<CrossLangClassEntry>();
                            for (uint k = 0; k < ents; k++)
                            {
                                // Flags byte layout: the 0x08 bit marks abstract, a clear 0x04 bit
                                // marks a function, and the low two bits hold the modifier.
                                int flags = strm.ReadByte();
                                // ReadByte returns -1 at the end of the stream.
                                if (flags == -1)
                                    throw new EndOfStreamException("Could not read flags byte");

                                // For example, flags 0x09 give an abstract function with modifier
                                // value 1, and flags 0x06 give a non-abstract non-function with
                                // modifier value 2.
                                bool isAbstract = (flags & 8) != 0;
                                bool isFunc = (flags & 4) == 0;
                                CrossLangClassEntryModifier modifier = (CrossLangClassEntryModifier)(flags & 3);

                                string entDoc = this.readString(strm, header);
                                string entName = this.readString(strm, header);

                                uint entArgs = this.readUInt(strm, header);
                                string[] args = this.readStrings(strm, header, entArgs);

                                uint id = this.readUInt(strm, header);

                                entryList.Add(new CrossLangClassEntry(isAbstract, isFunc,
                                    modifier, entDoc, entName, args, id));
                            }
                            this.Classes.Add(new CrossLangClass(doc, pts, nm,
                                ipts, inhNm, entryList.ToArray()));
                        }
                        break;
                    default:
                        // Chunk names not listed above are skipped by their declared size, so they
                        // don't stop the read.
                        strm.Skip(chunkSize);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads four bytes as a big-endian unsigned integer: on little-endian machines the bytes
        /// are reversed before conversion, so bytes 00 00 01 02 yield 258.
        /// </summary>
        private uint readUInt(Stream strm, byte[] temp)
        {
            strm.ReadExactly(temp, 0, 4);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp, 0, 4);
            return BitConverter.ToUInt32(temp, 0);
        }

        /// <summary>
        /// Reads a length-prefixed UTF-8 string and appends it to Strings instead of returning it.
        /// </summary>
        private void readStringNoUse(Stream strm, byte[] temp)
        {
            byte[] strData = this.readBytes(strm, this.readUInt(strm, temp));
            this.Strings.Add(Encoding.UTF8.GetString(strData));
        }

        /// <summary>
        /// Rejects lengths that can't fit an array, and on seekable streams lengths past the
        /// remaining bytes, before reading anything. It then copies in pieces of at most 81920
        /// bytes, because Read may return fewer bytes than asked, and throws if the stream ends
        /// early.
        /// </summary>
        private byte[] readBytes(Stream strm, uint length)
        {
            if (length > int.MaxValue)
                throw new InvalidDataException("Data length too large");
            if (strm.CanSeek && length > strm.Length - strm.Position)
                throw new EndOfStreamException("Data length exceeds stream");

            using MemoryStream ms = new MemoryStream();
            byte[] buffer = new byte[81920];
            long remaining = length;
            while (remaining > 0)
            {
                int read = strm.Read(buffer, 0, (int)Math.Min(remaining, buffer.Length));
                if (read == 0)
                    throw new EndOfStreamException("Could not read data");
                ms.Write(buffer, 0, read);
                remaining -= read;
            }
            return ms.ToArray();
        }

        private string[] readStrings(Stream strm, byte[] temp, uint count)
        {
            List<string> items = new List<string>();
            for (uint i = 0; i < count; i++)
            {
                items.Add(this.readString(strm, temp));
            }
            return items.ToArray();
        }

        /// <summary>
        /// Chunk names are exactly four bytes decoded as UTF-8 and matched against the tags in
        /// Load.
        /// </summary>
        private string readChunkName(Stream strm, byte[] temp)
        {
            strm.ReadExactly(temp, 0, 4);
            return Encoding.UTF8.GetString(temp, 0, 4);
        }

        /// <summary>
        /// Text in records is stored as a four-byte index into Strings rather than inline; an index
        /// at or past the end of the table throws.
        /// </summary>
        private string readString(Stream strm, byte[] temp)
        {
            uint index = this.readUInt(strm, temp);
            if (index >= (uint)this.Strings.Count)
                throw new InvalidDataException("String index out of range");
            return this.Strings[(int)index];
        }
    }
}

using Avalonia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;

namespace CrossLangDevStudio
{
    /// <summary>
    /// Applied to every CrossLangVersion that Newtonsoft serializes, through the JsonConverter
    /// attribute on the struct.
    /// </summary>
    public class CrossLangVersionConverter : JsonConverter<CrossLangVersion>
    {
        public override CrossLangVersion ReadJson(JsonReader reader, Type objectType, CrossLangVersion existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value is string str && !string.IsNullOrWhiteSpace(str) && CrossLangVersion.TryParse(str, out var version)) {
                return version;
            } else if (hasExistingValue) {
                return existingValue;
            }
            return new CrossLangVersion();
        }

        public override void WriteJson(JsonWriter writer, CrossLangVersion value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }

    [JsonConverter(typeof(CrossLangVersionConverter))]
    public struct CrossLangVersion : IComparable<CrossLangVersion>, IComparable
    {
        /// <summary>
        /// Copy from this instance into an byte array
        /// </summary>
        /// <param name="data">The array</param>
        /// <param name="offset">The offset</param>
        public void CopyTo(Byte[] data, int offset = 0)
        {
            // The write needs five bytes from offset: for an 8-byte array, offset 3 fits and
            // offset 4 throws.
            if ((offset + 5) > data.Length) {
                throw new IndexOutOfRangeException("Cannot write outside of array");
            }

            data[offset] = Major;
            data[offset + 1] = Minor;
            data[offset + 2] = Patch;
            // BuildAndStage is stored high byte first; for example, build 300 with a stage value
            // of 0 packs to 1200, 0x04B0, written as 0x04 then 0xB0.
            data[offset + 3] = (byte)(BuildAndStage >> 8);
            data[offset + 4] = (byte)(BuildAndStage & 0xFF);
        }

        /// <summary>
        /// Convert to array
        /// </summary>
        /// <returns>The array</returns>
        public Byte[] ToArray()
        {
            var array = new Byte[5];
            CopyTo(array);
            return array;
        }

        #region  Parsing Functions
        public static bool TryParse(string str, out CrossLangVersion version)
        {
            var split = str.Split(['-'], 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            Byte major = 1;
            Byte minor = 0;
            Byte patch = 0;
            UInt16 build = 0;
            CrossLangVersionStage stage = CrossLangVersionStage.Development;

            if (split.Length >= 1) {
                var version_numbers = split[0].Split(['.'], 4, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (version_numbers.Length >= 1) {
                    // Each part must fit its field: 0-255 for major, minor and patch, and 0-16383
                    // for build, the 14 bits that BuildAndStage leaves it.
                    if (!Byte.TryParse(version_numbers[0], out major)) {
                        version = new CrossLangVersion();
                        return false;
                    }
                    if (version_numbers.Length > 1 && !Byte.TryParse(version_numbers[1], out minor)) {
                        version = new CrossLangVersion();
                        return false;
                    }
                    if (version_numbers.Length > 2 && !Byte.TryParse(version_numbers[2], out patch)) {
                        version = new CrossLangVersion();
                        return false;
                    }
                    if (version_numbers.Length > 3 && (!UInt16.TryParse(version_numbers[3], out build) || build > 0x3FFF)) {
                        version = new CrossLangVersion();
                        return false;
                    }
                    if (split.Length == 2) {
                        // Stage names are matched exactly and case-sensitively; any other suffix,
                        // such as Beta or rc, fails the whole parse.
                        switch (split[1]) {
                            case "dev":
                                stage = CrossLangVersionStage.Development;
                                break;
                            case "alpha":
                                stage = CrossLangVersionStage.Alpha;
                                break;
                            case "beta":
                                stage = CrossLangVersionStage.Beta;
                                break;
                            case "prod":
                                stage = CrossLangVersionStage.Production;
                                break;
                            default:
                                version = new CrossLangVersion();
                                return false;
                        }
                    }
                    version = new CrossLangVersion(major, minor, patch, build, stage);
                    return true;
                }
            }
            // Reached when the split yields no parts, as for an empty or whitespace-only string.
            version = new CrossLangVersion();
            return false;
        }
        #endregion

        #region Constructors
        public CrossLangVersion()
        {

        }
        /// <summary>
        /// Build values above 16383 lose their top bits when packed by BuildAndStage; TryParse
        /// rejects such values before constructing.
        /// </summary>
        public CrossLangVersion(Byte major, Byte minor, Byte patch, UInt16 build, CrossLangVersionStage stage)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            Build = build;
            Stage = stage;
        }

        /// <summary>
        /// Construct from byte array
        /// </summary>
        /// <param name="data">The array</param>
        /// <param name="offset">The offset</param>
        public CrossLangVersion(Byte[] data, int offset = 0)
        {
            // Check if this method will fit
            if ((offset + 5) > data.Length) { return; }

            Major = data[offset];
            Minor = data[offset + 1];
            Patch = data[offset + 2];
            // Inverse of CopyTo: rejoins the two bytes, then takes the low two bits as the stage
            // and the upper 14 as the build.
            UInt16 buildAndStage = (UInt16)((data[offset + 3] << 8) | data[offset + 4]);
            Build = (UInt16)(buildAndStage >> 2);
            Stage = (CrossLangVersionStage)(buildAndStage & 0b11);
        }
        #endregion

        #region Properties
        [AllowNull]
        public Byte Major { get; set; } = 1;
        [AllowNull]
        public Byte Minor { get; set; } = 0;
        [AllowNull]
        public Byte Patch { get; set; } = 0;
        [AllowNull]
        public UInt16 Build { get; set; } = 0;
        /// <summary>
        /// Builds a new value on each access.
        /// </summary>
        public static CrossLangVersion OnePointZeroProd => new CrossLangVersion() { Major = 1, Minor = 0, Patch = 0, Build = 0, Stage = CrossLangVersionStage.Production };
        [AllowNull]
        public CrossLangVersionStage Stage { get; set; } = CrossLangVersionStage.Development;

        /// <summary>
        /// Build fills the high 14 bits and the stage value the low two; the stage value must fit
        /// in two bits for the fields not to overlap.
        /// </summary>
        public readonly UInt16 BuildAndStage => (UInt16)((Build << 2) | ((UInt16)Stage));

        /// <summary>
        /// Order as an integer
        /// </summary>
        public readonly UInt64 AsInteger => (ulong)Major << 32 | (ulong)Minor << 24 | (ulong)Patch << 16 | BuildAndStage;
        #endregion

        public readonly int CompareTo(CrossLangVersion other)
        {
            return AsInteger.CompareTo(other.AsInteger);
        }
        /// <summary>
        /// Anything that is not a CrossLangVersion, null included, sorts before this one.
        /// </summary>
        public readonly int CompareTo(object obj)
        {
            if (obj is CrossLangVersion ver) {
                return CompareTo(ver);
            }
            return 1;
        }

        /// <summary>
        /// Format into easily readable format
        /// </summary>
        /// <returns>The string</returns>
        public override readonly string ToString()
        {
            // A stage value outside the four named ones prints as dev.
            string Stage_s = "dev";
            switch (Stage) {
                case CrossLangVersionStage.Development:
                    Stage_s = "dev";
                    break;
                case CrossLangVersionStage.Alpha:
                    Stage_s = "alpha";
                    break;
                case CrossLangVersionStage.Beta:
                    Stage_s = "beta";
                    break;
                case CrossLangVersionStage.Production:
                    Stage_s = "prod";
                    break;
            }
            return $"{Major}.{Minor}.{Patch}.{Build}-{Stage_s}";
        }
    }
}

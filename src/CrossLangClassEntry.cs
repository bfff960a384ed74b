/*
 * Holds one member of a class read from a compiled file: whether it is abstract, whether it is a
 * function, its modifier, documentation, name, argument names and a chunk id. Every value is fixed
 * by the constructor and exposed through read-only properties.
 */
namespace CrossLangDevStudio
{
    public class CrossLangClassEntry
    {
        private bool _IsAbstract;
        public bool IsAbstract => _IsAbstract;

        /// <summary>
        /// True when the 0x04 bit of the flags byte is clear, so a set bit marks a non-function
        /// member.
        /// </summary>
        private bool _IsFunction;
        public bool IsFunction => _IsFunction;

        private CrossLangClassEntryModifier _Modifier;
        public CrossLangClassEntryModifier Modifier => _Modifier;

        private string _Documentation;
        public string Documentation => _Documentation;

        private string _Name;
        public string Name => _Name;

        private string[] _Args;
        public string[] Arguments => _Args;

        private uint _ChunkId;
        public uint ChunkId => _ChunkId;

        /// <summary>
        /// The loader decodes isAbstract, isFunction and modifier from a single flags byte before
        /// calling this, and passes args as an array that may be empty.
        /// </summary>
        public CrossLangClassEntry(bool isAbstract, bool isFunction,
            CrossLangClassEntryModifier modifier, string documentation, string name,
            string[] args, uint chunkId)
        {
            _IsAbstract = isAbstract;
            _IsFunction = isFunction;
            _Modifier = modifier;
            _Documentation = documentation;
            _Name = name;
            _Args = args;
            _ChunkId = chunkId;
        }
    }
}

/*
 * Pairs a function's name parts with the value that follows them in a FUNS record, both fixed at
 * construction.
 */
namespace CrossLangDevStudio
{
    public class CrossLangFunction
    {
        private string[] _NameParts;
        public string[] NameParts => _NameParts;

        private uint _ChunkId;
        public uint ChunkId => _ChunkId;

        public CrossLangFunction(string[] nameParts, uint chunkId)
        {
            _NameParts = nameParts;
            _ChunkId = chunkId;
        }
    }
}

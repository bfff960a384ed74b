/*
 * Holds one class read from a compiled file: its documentation, its name and inherited name both
 * as parts and as dot-joined text, and its member entries. All of these are set once by the
 * constructor and exposed read-only.
 */
namespace CrossLangDevStudio
{
    public class CrossLangClass
    {
        private string _Documentation;
        public string Documentation => _Documentation;

        private string[] _NameParts;
        public string[] NameParts => _NameParts;

        private string _Name;
        public string Name => _Name;

        private string[] _InheritParts;
        public string[] InheritParts => _InheritParts;

        private string _Inherit;
        public string Inherit => _Inherit;

        private CrossLangClassEntry[] _Entries;
        public CrossLangClassEntry[] Entries => _Entries;

        /// <summary>
        /// The arrays are stored by reference, so later changes a caller makes to them show through
        /// the properties.
        /// </summary>
        public CrossLangClass(string doc, string[] nameParts, string name,
            string[] inhParts, string inh, CrossLangClassEntry[] ents)
        {
            _Documentation = doc;
            _NameParts = nameParts;
            _Name = name;
            _InheritParts = inhParts;
            _Inherit = inh;
            _Entries = ents;
        }
    }
}

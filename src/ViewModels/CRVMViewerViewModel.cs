/*
 * Reads a CrossLangFile from disk and turns its top-level functions and classes into display
 * objects for a viewer that shows them as source-like declarations. The constructor loads the file
 * once, then adds one Function per function and one Class, with its ClassEntry items, per class,
 * to the collections the view binds to. Each display object holds only preformatted strings, and
 * the brush and punctuation properties let the view draw a member either as a call-like line or as
 * a field-like line.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CrossLangDevStudio.ViewModels;

public class CRVMViewerViewModel : ViewModelBase
{
    /// <summary>
    /// Holds the three strings exactly as the constructor below formats them; the properties only
    /// hand them back.
    /// </summary>
    public class Function : ObservableObject
    {
        private string docs;
        private string name;

        private string args;

        public Function(string docs, string name, string args)
        {
            this.docs = docs;
            this.name = name;
            this.args = args;
        }

        public string Name
        {
            get => name;
        }

        public string Documentation
        {
            get => docs;
        }

        public string Args
        {
            get => args;
        }
    }

    public class Class : ObservableObject
    {
        private string docs;
        private string name;

        private string inherits;

        private ObservableCollection<ClassEntry> entries;

        /// <summary>
        /// One member line inside a class, where isFunction picks the rendering: name(args) for
        /// functions and name; for fields.
        /// </summary>
        public class ClassEntry
        {
            private string docs;
            private string name;
            private string modifiers;

            private bool isFunction;

            private string args;

            public ClassEntry(string docs, string name, string modifiers, bool isFunction, string args)
            {
                this.docs = docs;
                this.name = name;
                this.modifiers = modifiers;
                this.isFunction = isFunction;
                this.args = args;
            }

            public string Documentation
            {
                get => docs;
            }

            public string Name
            {
                get => name;
            }

            public string Modifiers
            {
                get => modifiers;
            }

            /// <summary>
            /// Each read makes a new brush, with one fixed color for functions and another for
            /// fields.
            /// </summary>
            public IBrush NameColor
            {
                get => new SolidColorBrush(isFunction ? 0xFFDCDCAA : 0xFF9CDCFEu);
            }

            public IBrush LeftParenColor
            {
                get => new SolidColorBrush(isFunction ? 0xFFC586C0u : 0xFFCCCCCCu);
            }

            /// <summary>
            /// For a field the ';' takes the paren's slot, and RightParen and Args are empty, so
            /// the line ends like a declaration.
            /// </summary>
            public string LeftParen
            {
                get => isFunction ? "(" : ";";
            }

            public string RightParen
            {
                get => isFunction ? ")" : "";
            }

            public string Args
            {
                get => args;
            }
        }

        public Class(string docs, string name, string inherits, ObservableCollection<ClassEntry> entries)
        {
            this.docs = docs;
            this.name = name;
            this.inherits = inherits;
            this.entries = entries;
        }

        public string Documentation
        {
            get => docs;
        }

        public string Name
        {
            get => name;
        }

        /// <summary>
        /// A base of "ClassObject" is hidden because both Inherits and InheritsColon become empty,
        /// so the header shows only the name; any other base shows as "Name : Base".
        /// </summary>
        public string Inherits
        {
            get => inherits == "ClassObject" ? "" : inherits;
        }

        public string InheritsColon
        {
            get => inherits == "ClassObject" ? "" : " : ";
        }

        public ObservableCollection<ClassEntry> Entries
        {
            get => entries;
        }
    }

    public string FilePath { get; set; }

    public ObservableCollection<Function> Functions { get; set; } = [ ];
    public ObservableCollection<Class> Classes { get; set; } = [ ];

    public CRVMViewerViewModel(string path)
    {
        this.FilePath = path;

        // The stream is disposed once Load returns, and an unreadable path throws out of the
        // constructor.
        var crossFile = new CrossLangFile();
        using (var fs = File.OpenRead(path))
        {
            crossFile.Load(fs);
        }

        foreach (var func in crossFile.Functions)
        {
            // The first name part serves as the documentation and the rest form the dotted name,
            // e.g. parts [d, Math, sqrt] give "/^d^/" and "Math.sqrt"; the argument list comes
            // from the chunk at ChunkId.
            string docs = "/^" + func.NameParts[0] + "^/";
            string name = String.Join(".", func.NameParts.Skip(1));
            string args = String.Join(", ", crossFile.Chunks[(int)func.ChunkId]);

            Functions.Add(new Function(docs, name, args));
        }

        foreach (var cls in crossFile.Classes)
        {
            string docs = "/^" + cls.Documentation + "^/";

            var entries = new ObservableCollection<Class.ClassEntry>();

            foreach (var ent in cls.Entries)
            {
                string docsEnt = "\t/^" + ent.Documentation + "^/";

                // The modifier enum's name is lowercased, and "abstract" is added only to
                // functions.
                string modifiers = "\t" + ent.Modifier.ToString().ToLower() + " ";

                if (ent.IsFunction && ent.IsAbstract)
                {
                    modifiers += "abstract ";
                }

                bool isFunction = ent.IsFunction;
                string args = isFunction ? String.Join(", ", ent.Arguments) : "";

                entries.Add(new Class.ClassEntry(docsEnt, ent.Name, modifiers, isFunction, args));
            }

            Classes.Add(new Class(docs, cls.Name, cls.Inherit, entries));
        }
    }
}

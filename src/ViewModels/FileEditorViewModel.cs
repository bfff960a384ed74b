/*
 * Hosts a text editor for one file inside a tab, picks syntax highlighting from the file name, and
 * tracks unsaved changes in the tab header. The constructor loads the text before it subscribes to
 * TextChanged, so opening a file does not mark it modified; Save writes the text back and clears
 * the mark.
 */
using AvaloniaEdit;
using AvaloniaEdit.TextMate;
using TextMateSharp.Grammars;

namespace CrossLangDevStudio.ViewModels;

public class FileEditorViewModel : ViewModelBase, ISavable
{
    public string FilePath { get; }

    private TextEditor textEdit = new TextEditor();

    private TabItemViewModel tab;

    private bool _modified;

    /// <summary>
    /// Setting this rewrites the tab header and appends "*" while the file is modified.
    /// </summary>
    public bool Modified
    {
        get => _modified;
        set
        {
            _modified = value;
            if (value)
            {
                tab.Header = Path.GetFileName(FilePath) + "*";
            }
            else
            {
                tab.Header = Path.GetFileName(FilePath);
            }
        }
    }

    public TextEditor TextEditor
    {
        get => textEdit;
    }

    public FileEditorViewModel(string path, TabItemViewModel tab)
    {
        this.tab = tab;

        FilePath = path;

        textEdit.ShowLineNumbers = true;
        textEdit.FontSize = 24;

        // `.tcross` files are highlighted with the Go grammar.
        string ext = Path.GetExtension(FilePath);
        if (ext == ".tcross")
        {
            ext = ".go";
        }

        RegistryOptions options = new RegistryOptions(ThemeName.Dark);
        var installation = textEdit.InstallTextMate(options);

        try
        {
            // Dockerfile and makefile names are matched case-insensitively, while docker-compose
            // is matched case-sensitively and only with a .yml or .yaml extension.
            if (Path.GetFileNameWithoutExtension(path).ToLower() == "dockerfile")
            {
                installation.SetGrammarFile(options.GetScopeByLanguageId("dockerfile"));
            }
            if (Path.GetFileNameWithoutExtension(path).ToLower() == "makefile")
            {
                installation.SetGrammarFile(options.GetScopeByLanguageId("makefile"));
            } else if (Path.GetFileNameWithoutExtension(path) == "docker-compose" && (ext == ".yml" || ext == ".yaml" )) 
            {
                installation.SetGrammarFile(options.GetScopeByLanguageId("dockercompose"));
            }
            else
            {
                // Any exception from this lookup, such as an extension with no known language, is
                // swallowed, so the file still opens.
                installation.SetGrammar(options.GetScopeByLanguageId(options.GetLanguageByExtension(ext).Id));
            }
        } catch (Exception)
        {
            // ignored
        }

        textEdit.Text = File.ReadAllText(path);

        textEdit.TextChanged += (sender, e) =>
        {
            Modified = true;
        };
    }

    public void Save()
    {
        File.WriteAllText(FilePath, textEdit.Text);
        Modified = false;
    }

    /// <summary>
    /// Writes to another path without clearing Modified, so the tab keeps its "*".
    /// </summary>
    public void SaveRecovery(string path)
    {
        File.WriteAllText(path, textEdit.Text);
    }
}

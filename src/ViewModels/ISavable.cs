/*
 * Describes savable content: a read-only file path, a settable modified flag, and normal and
 * recovery saves.
 */
namespace CrossLangDevStudio.ViewModels;
interface ISavable
{
    string FilePath
    {
        get;
    }
    bool Modified
    {
        get;
        set;
    }
    void Save();
    void SaveRecovery(string path);
}

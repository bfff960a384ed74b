/*
 * Declares enumerations for class entry access modifiers and version release stages.
 */
namespace CrossLangDevStudio;
public enum CrossLangClassEntryModifier
{
    Private,
    Protected,
    Public,
    Static
}
public enum CrossLangVersionStage
{
    Development,
    Alpha,
    Beta,
    Production
}

/*
 * Lists the states an install-folder check can report.
 */
namespace CynoRa.Core;

public enum InstallFolderKind
{
    Empty,
    Managed,
    Interrupted,
    NotManaged,
    CorruptMetadata,
    ExeMissing,
    ExeMismatch,
    Adoptable,
    Rejected,
}

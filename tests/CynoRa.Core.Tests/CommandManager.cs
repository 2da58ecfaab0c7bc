/*
 * Test helper: the launcher's commands hand their CanExecuteChanged to WPF's CommandManager, which
 * does not run here; the view models the tests compile get this quiet one instead.
 */
namespace System.Windows.Input;

internal static class CommandManager
{
    public static event EventHandler? RequerySuggested { add { } remove { } }

    public static void InvalidateRequerySuggested() { }
}

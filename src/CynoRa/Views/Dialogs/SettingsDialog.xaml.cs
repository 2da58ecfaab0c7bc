/*
 * Code-behind for the settings panel; everything it shows is bound to SettingsViewModel.
 */
using System.Windows.Controls;

namespace CynoRa.Views.Dialogs;

public partial class SettingsDialog : UserControl
{
    public SettingsDialog()
    {
        InitializeComponent();
    }
}

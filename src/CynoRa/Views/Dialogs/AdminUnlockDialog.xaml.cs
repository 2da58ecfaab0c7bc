/*
 * Code-behind for the admin unlock panel. It keeps the typed password in the password box and
 * hands it to the view model only on submit. The box is cleared whenever the panel shows, hides,
 * is dismissed or submits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CynoRa.ViewModels;

namespace CynoRa.Views.Dialogs;

public partial class AdminUnlockDialog : UserControl
{
    public AdminUnlockDialog()
    {
        InitializeComponent();
    }

    private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            PbPassword.Clear();
            // Focus is deferred through the dispatcher so it runs after the current visibility
            // change finishes.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (TbAccount.IsVisible && TbAccount.IsEnabled)
                {
                    TbAccount.Focus();
                    TbAccount.SelectAll();
                }
            }));
        }
        else
        {
            PbPassword.Clear();
        }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            OnUnlockButtonClick(sender, e);
        }
        else if (e.Key == Key.Escape && DataContext is AdminUnlockViewModel vm)
        {
            e.Handled = true;
            PbPassword.Clear();
            vm.CloseCommand.Execute(null);
        }
    }

    private async void OnUnlockButtonClick(object sender, RoutedEventArgs e)
    {
        // IsBusy blocks a second submit, for example an Enter press while a request is still
        // running.
        if (DataContext is not AdminUnlockViewModel vm || vm.IsBusy)
        {
            return;
        }

        var password = PbPassword.Password;
        // The box is cleared before awaiting, so it is empty whatever SubmitAsync does.
        PbPassword.Clear();
        await vm.SubmitAsync(password);
    }
}

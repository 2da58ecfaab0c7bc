/*
 * Code-behind for the register panel. A password box cannot be bound, so each box copies its text
 * into the view model as it changes, and is emptied when the view model clears its password after
 * a successful registration.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CynoRa.ViewModels;

namespace CynoRa.Views.Dialogs;

public partial class RegisterDialog : UserControl
{
    public RegisterDialog()
    {
        InitializeComponent();
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is RegisterViewModel previousViewModel)
        {
            previousViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        if (e.NewValue is RegisterViewModel currentViewModel)
        {
            currentViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is RegisterViewModel vm)
        {
            vm.Password = PbPassword.Password;
            vm.SuperPassword = PbSuperPassword.Password;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The boxes always hold what the view model holds, so both values empty means the boxes
        // are empty already or the view model has just cleared them.
        if (sender is RegisterViewModel vm && vm.Password.Length == 0 && vm.SuperPassword.Length == 0)
        {
            PbPassword.Clear();
            PbSuperPassword.Clear();
        }
    }
}

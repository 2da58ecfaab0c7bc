/*
 * Code-behind for the main window. It follows whichever MainViewModel is its DataContext, hides
 * and shows itself when that model asks, and routes clicks and shortcuts to the model's commands.
 * It also handles dragging, minimizing and closing, and disposes the model once the window closes.
 */
using System.Windows;
using System.Windows.Input;
using CynoRa.Core;
using CynoRa.ViewModels;

namespace CynoRa.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    /// <summary>
    /// Unhooks the old model before hooking the new one. A replaced model then can no longer hide
    /// or show this window, and no event is handled twice.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is MainViewModel previousViewModel)
        {
            previousViewModel.RequestHide -= OnRequestHide;
            previousViewModel.RequestShow -= OnRequestShow;
        }

        if (e.NewValue is MainViewModel currentViewModel)
        {
            currentViewModel.RequestHide += OnRequestHide;
            currentViewModel.RequestShow += OnRequestShow;
        }
    }

    private void OnRequestHide(object? sender, EventArgs e)
    {
        Hide();
    }

    private void OnRequestShow(object? sender, EventArgs e)
    {
        // Show alone leaves a minimized window minimized, so the state is restored before Activate
        // brings the window to the front.
        Show();
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }
        Activate();
    }

    private void OnNewsRowClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is FrameworkElement element &&
            element.DataContext is NewsEntry entry &&
            entry.HasLink &&
            DataContext is MainViewModel vm)
        {
            vm.NewsBoard.OpenEntryCommand.Execute(entry);
        }
    }

    private void OnAnnouncementClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is MainViewModel vm &&
            vm.NewsBoard.Home.OpenAnnouncementCommand.CanExecute(null))
        {
            vm.NewsBoard.Home.OpenAnnouncementCommand.Execute(null);
        }
    }

    private void OnHeaderMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            // DragMove works only while the left button is down, hence the check.
            DragMove();
        }
    }

    private void OnMinimizeClick(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        if (DataContext is not MainViewModel vm)
        {
            return;
        }

        // The modifiers must be exactly Ctrl+Shift, so Ctrl+Shift+Alt+A does not open the unlock
        // modal.
        if (e.Key == Key.A && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
        {
            e.Handled = true;
            vm.OpenAdminUnlockCommand.Execute(null);
            return;
        }

        // Escape is swallowed only while a modal is open; otherwise it passes on.
        if (e.Key == Key.Escape && (vm.IsAdminUnlockModalOpen || vm.IsRegisterModalOpen || vm.IsSettingsModalOpen))
        {
            e.Handled = true;
            vm.CloseModalsCommand.Execute(null);
        }
    }

    private void OnBackdropMouseDown(object sender, MouseButtonEventArgs e)
    {
        // The source check limits this to clicks on the backdrop itself. Clicks inside a dialog
        // that bubble up here do not close it.
        if (ReferenceEquals(e.OriginalSource, sender) && DataContext is MainViewModel vm)
        {
            vm.IsRegisterModalOpen = false;
            vm.IsSettingsModalOpen = false;
            vm.IsAdminUnlockModalOpen = false;
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        if (DataContext is IDisposable d)
        {
            d.Dispose();
        }
    }
}

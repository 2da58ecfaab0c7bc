/*
 * Asks where the game is to be installed when the config has no usable folder. It shows the live
 * release's version and size from the loader it is given, and closes with OK only for a folder
 * that InstallRootPolicy.Validate accepts and InstallFolder.Inspect finds empty, managed,
 * interrupted or adoptable; otherwise the reason is shown and the dialog stays open.
 */
using System.IO;
using System.Windows;
using CynoRa.Core;
using Microsoft.Win32;

namespace CynoRa.Views.Dialogs;

public partial class InstallLocationDialog : Window
{
    private readonly Func<CancellationToken, Task<ReleaseManifest>> _releaseLoader;
    /// <summary>
    /// Cancelled when the dialog closes, so a slow release lookup does not outlive it.
    /// </summary>
    private readonly CancellationTokenSource _closing = new();

    public InstallLocationDialog(string? defaultPath, Func<CancellationToken, Task<ReleaseManifest>> releaseLoader)
    {
        InitializeComponent();
        _releaseLoader = releaseLoader;
        TbFolder.Text = defaultPath ?? InstallRootPolicy.DefaultPath;
    }

    /// <summary>
    /// The validated full path, set only when the dialog closes with OK.
    /// </summary>
    public string InstallRoot { get; private set; } = "";

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var manifest = await _releaseLoader(_closing.Token);
            // Example: files of 1,073,741,824 bytes in total read as 1.00 GiB.
            long total = manifest.Files.Sum(f => f.Size);
            TxtRelease.Text = $"Bản phát hành: {manifest.Version} — dung lượng cài đặt {total / 1_073_741_824.0:F2} GiB ({manifest.Files.Count} tệp)";
        }
        catch (OperationCanceledException) when (_closing.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            // The folder can still be chosen; the first update reports the server problem again.
            StartupDiagnostics.Current.Failure("install-release-load-failed", ex);
            TxtRelease.Text = $"Không lấy được thông tin bản phát hành: {ex.Message}";
        }
    }

    private void OnBrowseClick(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog { Title = Title };
        if (Directory.Exists(TbFolder.Text))
        {
            dialog.InitialDirectory = TbFolder.Text;
        }
        if (dialog.ShowDialog(this) == true)
        {
            TbFolder.Text = dialog.FolderName;
        }
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        string? problem;
        try
        {
            var fullPath = InstallRootPolicy.Validate(TbFolder.Text);
            var inspection = InstallFolder.Inspect(fullPath);
            problem = inspection.Problem;
            if (inspection.Accepted)
            {
                InstallRoot = fullPath;
                DialogResult = true;
                return;
            }
        }
        catch (Exception ex) when (ex is InvalidDataException or ArgumentException or IOException or UnauthorizedAccessException)
        {
            problem = ex.Message;
        }
        TxtProblem.Text = problem;
        TxtProblem.Visibility = Visibility.Visible;
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        _closing.Cancel();
    }
}

/*
 * The base class for view models that raise property-change events. SetProperty stores and
 * notifies only when the value differs under the type's default equality, and it returns whether
 * it did.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CynoRa.ViewModels.Common;

public abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
    {
        // Returns false without raising anything when the value is unchanged, and callers use that
        // to skip dependent notifications.
        if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
        storage = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}

using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CyriLio.ViewModels.Items;

/// <summary>
/// Base of the bindable items (trial view models, trial answers and prompts).
/// </summary>
public abstract class BaseItem : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

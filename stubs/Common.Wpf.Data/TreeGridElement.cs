// Stand-in for the third-party WPF tree grid data model (Common.Wpf.Data.TreeGridElement), which can't be had.
// Only the members the program uses: a row with child rows, an expanded state and change notification.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Common.Wpf.Data;

public class TreeGridElement : INotifyPropertyChanged
{
    private bool _hasChildren;
    private bool _isExpanded;

    public event PropertyChangedEventHandler? PropertyChanged;

    public ObservableCollection<TreeGridElement> Children { get; } = new();

    public bool HasChildren
    {
        get => _hasChildren;
        set => SetField(ref _hasChildren, value);
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetField(ref _isExpanded, value);
    }

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    private void SetField(ref bool field, bool value, [CallerMemberName] string? propertyName = null)
    {
        if (field == value)
            return;

        field = value;
        OnPropertyChanged(propertyName);
    }
}

// Stand-in for the Syncfusion.DataSource.Portable package (not served here): only what CyriLio's XAML sets.
// The grouping description that SfListView (stand-in) groups its items by, and the group it hands to headers.
using System.Collections;
using System.Collections.ObjectModel;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        /// <summary>Group levels, outermost first.</summary>
        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();
    }

    public class GroupDescriptor
    {
        /// <summary>Name of the item property whose value is the group key.</summary>
        public string PropertyName { get; set; }
    }

    /// <summary>One group: its key and the items in it. The binding context of a group header.</summary>
    public class GroupResult
    {
        public GroupResult(object key, IEnumerable items)
        {
            Key = key;
            Items = items;
        }

        public object Key { get; }
        public IEnumerable Items { get; }
    }
}

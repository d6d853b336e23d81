using System.Collections;
using System.ComponentModel;

namespace EnCore
{
    /// <summary>
    /// Holds the items a list shows.
    /// </summary>
    public interface IDataSourceProvider : INotifyPropertyChanged
    {
        IEnumerable DataSource { get; }
    }
}

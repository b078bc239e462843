/*
 * An ObservableCollection of T that is itself one group, carrying a Header of type S; GroupItems
 * returns the collection itself, so bindings can reach the items through a property.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyleRia.Extensions
{
    public class GroupedObservableCollection<S, T> : ObservableCollection<T>
    {
        public S Header { get; set; }

        public ObservableCollection<T> GroupItems
        {
            get { return this; }
        }

        public GroupedObservableCollection()
        {
        }

        public GroupedObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        public GroupedObservableCollection(S key, IEnumerable<T> items) : base(items)
        {
            this.Header = key;
        }
    }
}

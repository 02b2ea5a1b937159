using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TelroZa.Core.Helpers
{
    /// <summary>
    /// One entry per property name, marked when the property needs to be raised again.
    /// </summary>
    public class ComponentUpdate
    {
        public string Name { get; set; }
        public bool NeedsUpdate { get; set; }
    }

    /// <summary>
    /// The names PropertyChangeNotifier has marked for its next batch. Enumeration works on a
    /// copy, so names may be marked from another thread meanwhile.
    /// </summary>
    public class ComponentUpdateList : IEnumerable<ComponentUpdate>
    {
        private readonly List<ComponentUpdate> items = new List<ComponentUpdate>();

        /// <summary>
        /// Marks the name, adding an entry for it the first time.
        /// </summary>
        public void NeedsUpdate(string name)
        {
            lock (items)
            {
                var item = items.FirstOrDefault(i => i.Name == name);
                if (item == null)
                {
                    item = new ComponentUpdate { Name = name };
                    items.Add(item);
                }
                item.NeedsUpdate = true;
            }
        }

        public IEnumerator<ComponentUpdate> GetEnumerator()
        {
            List<ComponentUpdate> copy;
            lock (items)
            {
                copy = items.ToList();
            }
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

// Stand-in for VBA.Collection of the VB6 runtime (the 1-based collection the background engine
// hands back): the members DbCaptureLib and that engine's stand-in call, handed on to Microsoft.VisualBasic.Collection.
using System.Collections;

namespace VBA
{
    public class Collection : IEnumerable
    {
        private readonly Microsoft.VisualBasic.Collection m_items = new Microsoft.VisualBasic.Collection();

        /// <summary>
        /// Appends an item (the background processor stand-in fills the collections it hands back).
        /// </summary>
        public void Add(object item)
        {
            m_items.Add(item);
        }

        public int Count()
        {
            return m_items.Count;
        }

        /// <summary>
        /// Removes the item at a 1-based index.
        /// </summary>
        public void Remove(ref object index)
        {
            m_items.Remove(System.Convert.ToInt32(index));
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }
}

using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// Keeps the last n flags added; when it is full, adding a flag drops the oldest one.
    /// </summary>
    public class FIFUBoolStack
    {
        private readonly int size;
        private readonly Queue<bool> items;

        public FIFUBoolStack(int n)
        {
            size = n;
            items = new Queue<bool>(n);
        }

        public void Add(bool value)
        {
            items.Enqueue(value);
            while (items.Count > size)
            {
                items.Dequeue();
            }
        }
    }
}

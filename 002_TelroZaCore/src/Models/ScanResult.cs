using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using TelroZa.Core.ViewModels;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// One groove of a handheld scan. A groove starts selected; the user deselects grooves the
    /// scanner misread so that they do not count towards the minimum.
    /// </summary>
    public class ScanValue : NotifyPropertyBaseClass, IComparable<ScanValue>
    {
        /// <summary>
        /// The value the scanner side puts in a groove field that holds no groove; it is used the
        /// same way for a groove the user deselected.
        /// </summary>
        internal const double UnusedDepth = 777.7;

        private double depth;
        private bool isSelected = true;

        public ScanValue(double depth)
        {
            this.depth = depth;
        }

        public double Depth
        {
            get => depth;
            set => SetProperty(ref depth, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            private set => SetProperty(ref isSelected, value);
        }

        public void ToggleSelection()
        {
            IsSelected = !IsSelected;
        }

        /// <summary>
        /// Orders by depth, so Min() gives the shallowest groove.
        /// </summary>
        public int CompareTo(ScanValue other)
        {
            return other == null ? 1 : Depth.CompareTo(other.Depth);
        }

        internal static bool IsUnused(double depth)
        {
            return Math.Abs(depth - UnusedDepth) < 0.05;
        }
    }

    /// <summary>
    /// The grooves of one scan, as they came from the scanner.
    /// </summary>
    public class ScanResultList : List<ScanValue>
    {
        /// <summary>
        /// A groove depth is valid when it is a finite number above zero; the scanner gives zero or
        /// less for a groove it could not measure.
        /// </summary>
        public bool AllValuesAreValid()
        {
            return this.All(v => !double.IsNaN(v.Depth) && !double.IsInfinity(v.Depth) && v.Depth > 0);
        }
    }

    /// <summary>
    /// The grooves shown on the scan page. ItemPropertyChanged passes on a change of any groove,
    /// such as a selection toggled by the user.
    /// </summary>
    public class ScanResult : ObservableCollection<ScanValue>
    {
        public event PropertyChangedEventHandler ItemPropertyChanged;

        /// <summary>
        /// Replaces the shown grooves with those of the list; null leaves the page empty.
        /// </summary>
        public void Load(ScanResultList list)
        {
            Clear();
            if (list == null)
                return;

            foreach (var value in list)
            {
                Add(value);
            }
        }

        /// <summary>
        /// 0 when no groove is selected, which reads as no reading.
        /// </summary>
        public double MinSelectedDepth()
        {
            var selected = this.Where(v => v.IsSelected).ToList();
            return selected.Any() ? selected.Min(v => v.Depth) : 0.0;
        }

        public bool HasMinOneSelected()
        {
            return this.Any(v => v.IsSelected);
        }

        public bool IsAGroveUnselected()
        {
            return this.Any(v => !v.IsSelected);
        }

        /// <summary>
        /// Every groove in order as an 8-byte double; a deselected groove is sent as the unused
        /// value, as the scanner side marks a field without a groove.
        /// </summary>
        public byte[] DepthsAsByteArray()
        {
            return this.SelectMany(v => BitConverter.GetBytes(v.IsSelected ? v.Depth : ScanValue.UnusedDepth)).ToArray();
        }

        protected override void InsertItem(int index, ScanValue item)
        {
            base.InsertItem(index, item);
            if (item != null)
                item.PropertyChanged += OnItemPropertyChanged;
        }

        protected override void SetItem(int index, ScanValue item)
        {
            if (this[index] != null)
                this[index].PropertyChanged -= OnItemPropertyChanged;
            base.SetItem(index, item);
            if (item != null)
                item.PropertyChanged += OnItemPropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] != null)
                this[index].PropertyChanged -= OnItemPropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                if (item != null)
                    item.PropertyChanged -= OnItemPropertyChanged;
            }
            base.ClearItems();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(sender, e);
        }
    }
}

/*
 * Adapts a LocationItem record to the element tree, exposing its own ID, its location group ID and
 * its name.
 */
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using Xamarin.Essentials;

namespace TelroZa.Core.VisualInspection {
    public class VisualInspectionLocationItem : VisualInspectionElement {
        private LocationItem itemBehind;

        public VisualInspectionLocationItem(LocationItem locationItem) {
            itemBehind = locationItem;
        }
        public override int ID => itemBehind.LocationItemId;
        public int LocationGroupId => itemBehind.LocationGroupId;
        /// <summary>
        /// Gives an empty name when the item was built with a null record.
        /// </summary>
        public override string Name => itemBehind == null ? string.Empty : itemBehind.Name;
    }
}

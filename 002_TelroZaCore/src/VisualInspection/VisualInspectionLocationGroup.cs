/*
 * Adapts a Location record to the element tree, reading the ID from UNIQUEID and the name from
 * DESCRIPTION.
 */
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;

namespace TelroZa.Core.VisualInspection {
    public class VisualInspectionLocationGroup : VisualInspectionElement 
    {
        private Location itemBehind;

        public VisualInspectionLocationGroup(Location locationGroup) {
            itemBehind = locationGroup;
        }

        public override int ID => itemBehind.UNIQUEID;

        public override string Name => itemBehind.DESCRIPTION;
    }
}

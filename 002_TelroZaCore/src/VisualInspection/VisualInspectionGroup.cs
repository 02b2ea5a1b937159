using TelroZa.Core.Models;

namespace TelroZa.Core.VisualInspection {
    /// <summary>
    /// View item for showing a category (like electical)
    /// </summary>
    public class VisualInspectionGroup : VisualInspectionElement {
        /// <summary>
        /// Copies the group row once; later changes to the TESTGROUP are not reflected.
        /// </summary>
        public VisualInspectionGroup(TESTGROUP grp) {
            ID = grp.GROUPID;
            Name = grp.DESCRIPTION;
            Place = grp.PLACE;
            // EXISTSINGROUP becomes the GroupID, linking this group to its parent category.
            GroupID = grp.EXISTSINGROUP;
        }
    }
}

/*
 * Plain data holder for one guide entry, with public fields and an empty constructor.
 */
namespace TelroZa.Core.VisualInspection {
    public class VIGuideItem {
        public string DataType;
        public string FieldID;
        public int ImageIndex;
        public string Line1;
        public int Tag;

        public VIGuideItem() {
        }
    }
}

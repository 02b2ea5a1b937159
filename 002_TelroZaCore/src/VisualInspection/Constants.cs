/*
 * View modes for visual tests and fault grading levels.
 */
namespace TelroZa.Core.VisualInspection
{
    public enum VisualTestViewMode { Normal, Results }
    public enum FaultLevel
    {
        /// <summary>
        /// Values are None 0, Passed 2, PassedWithDefects 3 and NotPassed 4; no member has the
        /// value 1.
        /// </summary>
        None, Passed = 2, PassedWithDefects, NotPassed
    }
}

/*
 * Plain holder for a wizard page's image, title, subtitle and an untyped owner.
 */
namespace TelroZa.Core.Models
{
    public class WizardModel
    {
        public object ImagePath { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public object Owner { get; set; }
    }
}

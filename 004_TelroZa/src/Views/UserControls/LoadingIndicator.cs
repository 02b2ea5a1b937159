using Xamarin.Forms;

namespace TelroZa.Views.UserControls
{
    /// <summary>
    /// The busy spinner of RennonorEntry; Start switches it on or off.
    /// </summary>
    public class LoadingIndicator : ActivityIndicator
    {
        public void Start(bool start)
        {
            IsRunning = start;
        }
    }
}

// Stands in for Android.OS.AsyncTask: work run on a background thread, its result handed back on
// the main loop.
using System.Threading.Tasks;

namespace Android.OS
{
    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        protected abstract TResult RunInBackground(params TParams[] @params);

        protected virtual void OnPreExecute()
        {
        }

        protected virtual void OnPostExecute(TResult result)
        {
        }

        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            OnPreExecute();
            Task.Run(() =>
            {
                TResult result = RunInBackground(@params);
                MainLoop.Post(() => OnPostExecute(result));
            });
            return this;
        }
    }
}

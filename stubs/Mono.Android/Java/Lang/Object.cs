// Stands in for Java.Lang.Object, the base of every Java-side object in Mono.Android.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}

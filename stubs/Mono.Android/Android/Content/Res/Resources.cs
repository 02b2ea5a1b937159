// Stands in for Android.Content.Res.Resources and its Configuration: the screen's metrics, the
// night mode (always day here) and resource ids looked up by name.
using System;
using System.Reflection;
using Android.App;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public DisplayMetrics DisplayMetrics
        {
            get { return new DisplayMetrics(HostSettings.IsTablet ? 1600 : 1080); }
        }

        public Configuration Configuration { get; } = new Configuration();

        /// <summary>
        /// The id of resource NAME of kind defType, read from the app's generated Resource class
        /// (Resource.Style.MainDarkTheme for "MainDarkTheme", "style"); 0 when there is none.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            string kind = char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type == null || type.Name != "Resource")
                    {
                        continue;
                    }
                    FieldInfo field = type.GetNestedType(kind)?.GetField(name, BindingFlags.Public | BindingFlags.Static);
                    if (field != null && field.FieldType == typeof(int))
                    {
                        return (int)field.GetValue(null);
                    }
                }
            }
            return 0;
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public UiMode UiMode { get; } = UiMode.TypeNormal | UiMode.NightNo;
    }

    [Flags]
    public enum UiMode
    {
        TypeNormal = 1,
        NightNo = 16,
        NightYes = 32
    }
}

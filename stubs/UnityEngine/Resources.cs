// Stand-in for Unity's UnityEngine.Resources: serves what Engine.RegisterResource registered.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Resources
    {
        private static readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();

        static Resources()
        {
            EngineHooks.Reset += assets.Clear;
        }

        /// <summary>Everything of type T registered at path or anywhere under the folder path ("" is all).</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Normalize(path);
            var found = new List<T>();
            foreach (var entry in assets)
            {
                bool inside = folder.Length == 0 || entry.Key == folder || entry.Key.StartsWith(folder + "/");
                if (inside && entry.Value is T asset)
                    found.Add(asset);
            }
            return found.ToArray();
        }

        internal static void Register(string path, Object asset)
        {
            assets.Add(new KeyValuePair<string, Object>(Normalize(path), asset));
        }

        private static string Normalize(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim('/');
        }
    }
}

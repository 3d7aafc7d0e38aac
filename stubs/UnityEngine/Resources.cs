// Stand-in for Unity's UnityEngine.Resources: the build here holds no Resources folder, so nothing is found there.
using System;

namespace UnityEngine
{
    public static partial class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object => Array.Empty<T>();
    }
}

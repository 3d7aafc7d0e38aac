// Stand-in for Unity's UnityEngine.Application.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Application
    {
        private static string dataPath;

        /// <summary>
        /// Always true here; Unity gives false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>A folder under the temp dir unless Engine.SetPersistentDataPath points it elsewhere.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    string folder = Path.Combine(Path.GetTempPath(), "UnityStandIns", "persistent-" + Environment.ProcessId);
                    SetPersistentDataPath(folder);
                }
                return dataPath;
            }
        }

        internal static void SetPersistentDataPath(string path)
        {
            Directory.CreateDirectory(path);
            dataPath = path;
        }
    }
}

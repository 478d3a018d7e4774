// Stand-in for the engine's Application (UnityEngine): a writable data folder the host may move, and the playing flag.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string dataPath = Path.Combine(Path.GetTempPath(), "GameStandIn", "persistent");

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; }
        }
    }
}

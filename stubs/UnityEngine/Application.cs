// Part of the Unity engine stand-in: Application. Levels are the scenes the host registers with
// EngineLoop.RegisterScene; a load happens at the end of the frame (see EngineLoop.LoadPending).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = "";
        public static int loadedLevel { get; internal set; } = -1;

        public static void LoadLevel(string name) => EngineLoop.RequestLevel(EngineLoop.SceneIndex(name), name, null);
        public static void LoadLevel(int index) => EngineLoop.RequestLevel(index, index.ToString(), null);
        public static AsyncOperation LoadLevelAsync(string name)
        {
            var op = new AsyncOperation();
            EngineLoop.RequestLevel(EngineLoop.SceneIndex(name), name, op);
            return op;
        }

        public static void Quit() => EngineLoop.QuitRequested = true;
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        // The folder holding the built game's Resources folder, as the editor's Assets folder does.
        public static string dataPath => Path.GetDirectoryName(Path.GetFullPath(EngineLoop.ResourcesPath).TrimEnd('/', '\\'));
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string persistentDataPath { get { Directory.CreateDirectory(EngineLoop.PersistentDataPath); return EngineLoop.PersistentDataPath; } }

        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        // The game's servers are reached over loopback, which a desktop always has.
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
    }
}

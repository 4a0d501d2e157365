// Part of the Unity engine stand-in: the device and platform side (system info, asset cache, profiler,
// immediate-mode GUI, particle emitter, Android bridge). Plain: real figures where .NET has them, no
// GPU, nothing cached, no GUI input, and Java calls that reach no Java and return default values.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string deviceModel => "PC";
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
        public static int graphicsMemorySize => 0;
        public static int maxTextureSize => 0;
    }

    public static class Caching
    {
        public static bool ready => true;
        public static long spaceOccupied => 0;
        public static bool CleanCache() => true;
    }

    public static class Profiler
    {
        public static long GetTotalAllocatedMemory() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemory() => GC.GetGCMemoryInfo().HeapSizeBytes;
    }

    public static class GUI
    {
        public static bool Button(Rect position, string text) => false;
    }

    public class ParticleEmitter : Component
    {
        public float minEmission, maxEmission;
    }

    public class AndroidJavaObject
    {
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public T Get<T>(string fieldName) => default;
        public T GetStatic<T>(string fieldName) => default;
        public T CallStatic<T>(string methodName, params object[] args) => default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}

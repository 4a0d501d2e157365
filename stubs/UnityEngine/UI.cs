// Part of the Unity engine stand-in: the namespaces that src/ names in using lines but takes no type from
// (UnityEngine.UI in a few screens, UnityEditor in the editor script BuildUtil).
namespace UnityEngine.UI { }
namespace UnityEditor { }

// Part of the Unity engine stand-in: navigation. Plain: every point is on the mesh and a path is the
// straight line from start to end.
namespace UnityEngine
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public class NavMeshPath
    {
        Vector3[] points = new Vector3[0];
        // As in Unity, each read gives a fresh copy.
        public Vector3[] corners => (Vector3[])points.Clone();
        internal void Set(params Vector3[] p) => points = p;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.Set(sourcePosition, targetPosition);
            return true;
        }
    }
}

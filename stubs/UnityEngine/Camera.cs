// Part of the Unity engine stand-in: Camera and Screen. Plain: a camera renders nothing; its point
// conversions compute with the camera's transform and a simple perspective or orthographic projection.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public static class Screen
    {
        public static int width = 1280, height = 720;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
        public bool orthographic;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }

        // The first enabled camera tagged MainCamera (of those on active objects), or null.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public void Render() { }

        // The size of what the camera draws to: its target texture, or else the screen.
        bool toTexture => targetTexture != null && targetTexture.width > 0 && targetTexture.height > 0;
        float targetWidth => toTexture ? targetTexture.width : Screen.width;
        float targetHeight => toTexture ? targetTexture.height : Screen.height;
        float aspect => rect.height > 0f ? targetWidth * rect.width / (targetHeight * rect.height) : 1f;
        float halfHeight => orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 ScreenToViewportPoint(Vector3 p) =>
            new Vector3((p.x / targetWidth - rect.x) / rect.width, (p.y / targetHeight - rect.y) / rect.height, p.z);

        // The point at viewport (x, y) that lies p.z in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float hh = halfHeight, hw = hh * aspect, scale = orthographic ? 1f : p.z;
            Vector3 local = new Vector3((p.x * 2f - 1f) * hw * scale, (p.y * 2f - 1f) * hh * scale, p.z);
            return transform.position + transform.rotation * local;
        }

        // Viewport x, y of a world point, and its distance in front of the camera as z.
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float hh = halfHeight, hw = hh * aspect, scale = orthographic || local.z == 0f ? 1f : local.z;
            return new Vector3((local.x / (hw * scale) + 1f) * 0.5f, (local.y / (hh * scale) + 1f) * 0.5f, local.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 v = ScreenToViewportPoint(p);
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.rotation * Vector3.forward : near - transform.position;
            return new Ray(near, dir);
        }
    }
}

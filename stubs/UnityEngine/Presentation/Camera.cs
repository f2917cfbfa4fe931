// Stand-in for UnityEngine.Camera and GeometryUtility: the projection math from the camera's transform (perspective or orthographic,
// viewport (0,0) at the bottom left, z = distance along the view direction); Render draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float mFieldOfView = 60f;
        private float mNearClipPlane = 0.3f;
        private float mFarClipPlane = 1000f;
        private bool mOrthographic;
        private float mOrthographicSize = 5f;
        private float mAspect = -1f;
        private float mDepth;
        private int mCullingMask = -1;
        private Color mBackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        private Rect mRect = new Rect(0f, 0f, 1f, 1f);
        private RenderTexture mTargetTexture;

        public static Camera main
        {
            get
            {
                foreach (Camera c in Player.FindAll<Camera>(false))
                {
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public static Camera current
        {
            // Always null in this stub, while Unity gives the camera that is rendering during
            // render callbacks.
            get { return null; }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> cameras = new List<Camera>();
                foreach (Camera c in Player.FindAll<Camera>(false))
                {
                    if (c.isActiveAndEnabled)
                    {
                        cameras.Add(c);
                    }
                }
                return cameras.ToArray();
            }
        }

        public static int allCamerasCount
        {
            get { return allCameras.Length; }
        }

        public float fieldOfView
        {
            get { return mFieldOfView; }
            set { mFieldOfView = value; }
        }

        public float nearClipPlane
        {
            get { return mNearClipPlane; }
            set { mNearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return mFarClipPlane; }
            set { mFarClipPlane = value; }
        }

        public bool orthographic
        {
            get { return mOrthographic; }
            set { mOrthographic = value; }
        }

        public float orthographicSize
        {
            get { return mOrthographicSize; }
            set { mOrthographicSize = value; }
        }

        // Width over height of the pixel rect, unless set.
        public float aspect
        {
            get
            {
                if (mAspect > 0f)
                {
                    return mAspect;
                }
                return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
            }
            set { mAspect = value; }
        }

        public void ResetAspect()
        {
            mAspect = -1f;
        }

        public float depth
        {
            get { return mDepth; }
            set { mDepth = value; }
        }

        public int cullingMask
        {
            get { return mCullingMask; }
            set { mCullingMask = value; }
        }

        public Color backgroundColor
        {
            get { return mBackgroundColor; }
            set { mBackgroundColor = value; }
        }

        public RenderTexture targetTexture
        {
            get { return mTargetTexture; }
            set { mTargetTexture = value; }
        }

        // Normalized viewport rect on the render target.
        public Rect rect
        {
            get { return mRect; }
            set { mRect = value; }
        }

        private float TargetWidth
        {
            get { return mTargetTexture != null ? mTargetTexture.width : Screen.width; }
        }

        private float TargetHeight
        {
            get { return mTargetTexture != null ? mTargetTexture.height : Screen.height; }
        }

        public Rect pixelRect
        {
            get { return new Rect(mRect.x * TargetWidth, mRect.y * TargetHeight, mRect.width * TargetWidth, mRect.height * TargetHeight); }
        }

        public int pixelWidth
        {
            get { return (int)Math.Round(mRect.width * TargetWidth); }
        }

        public int pixelHeight
        {
            get { return (int)Math.Round(mRect.height * TargetHeight); }
        }

        public Vector3 velocity
        {
            // Always zero in this stub, while Unity reports how fast the camera moved in world
            // space.
            get { return Vector3.zero; }
        }

        /// <summary>
        /// Nothing is drawn, so a target texture keeps its contents, while Unity renders the
        /// camera's view into its target.
        /// </summary>
        public void Render()
        {
        }

        // Half the size of the view at distance z: (half width, half height).
        private Vector2 HalfExtents(float z)
        {
            float halfHeight = mOrthographic ? mOrthographicSize : (float)Math.Tan(mFieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        private Vector3 ToCameraSpace(Vector3 world)
        {
            Transform t = transform;
            return Quaternion.Inverse(t.rotation) * (world - t.position);
        }

        private Vector3 ToWorldSpace(Vector3 local)
        {
            Transform t = transform;
            return t.position + t.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = ToCameraSpace(position);
            Vector2 half = HalfExtents(mOrthographic ? 1f : local.z);
            return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return ToWorldSpace(local);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            float w = r.width != 0f ? r.width : 1f;
            float h = r.height != 0f ? r.height : 1f;
            return new Vector3((position.x - r.x) / w, (position.y - r.y) / h, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        // The ray starts on the near plane and goes through the given point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, mNearClipPlane));
            Vector3 direction = mOrthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // Corners of the view at distance z: bottom left, top left, top right, bottom right.
        internal Vector3[] CornersAt(float z)
        {
            return new[]
            {
                ViewportToWorldPoint(new Vector3(0f, 0f, z)),
                ViewportToWorldPoint(new Vector3(0f, 1f, z)),
                ViewportToWorldPoint(new Vector3(1f, 1f, z)),
                ViewportToWorldPoint(new Vector3(1f, 0f, z))
            };
        }
    }

    public static class GeometryUtility
    {
        // Planes in Unity's order (left, right, bottom, top, near, far), normals pointing into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Plane[] planes = new Plane[6];
            CalculateFrustumPlanes(camera, planes);
            return planes;
        }

        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            // A null camera, a null array or an array shorter than six leaves the array untouched
            // and reports nothing in this stub, while Unity throws an argument exception.
            if (camera == null || planes == null || planes.Length < 6)
            {
                return;
            }
            Vector3[] n = camera.CornersAt(camera.nearClipPlane);
            Vector3[] f = camera.CornersAt(camera.farClipPlane);
            Vector3 inside = Vector3.zero;
            for (int i = 0; i < 4; i++)
            {
                inside += n[i] + f[i];
            }
            inside /= 8f;
            planes[0] = Inward(n[0], n[1], f[1], inside);
            planes[1] = Inward(n[3], n[2], f[2], inside);
            planes[2] = Inward(n[0], n[3], f[3], inside);
            planes[3] = Inward(n[1], n[2], f[2], inside);
            planes[4] = Inward(n[0], n[1], n[2], inside);
            planes[5] = Inward(f[0], f[1], f[2], inside);
        }

        private static Plane Inward(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
        {
            Plane p = new Plane(a, b, c);
            if (p.GetDistanceToPoint(inside) < 0f)
            {
                p = new Plane(-p.normal, -p.distance);
            }
            return p;
        }

        // True when the box is inside or crosses every plane (the corner furthest along each normal is not behind it).
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            if (planes == null)
            {
                return true;
            }
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                Vector3 far = new Vector3(n.x >= 0f ? max.x : min.x, n.y >= 0f ? max.y : min.y, n.z >= 0f ? max.z : min.z);
                if (p.GetDistanceToPoint(far) < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

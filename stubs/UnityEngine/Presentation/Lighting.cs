// Stand-in for UnityEngine.Light, RenderSettings, Skybox and Gizmos: lighting settings as plain state; gizmos draw nothing.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        private Color mColor = Color.white;
        private float mIntensity = 1f;
        private float mShadowStrength = 1f;
        private float mRange = 10f;
        private float mSpotAngle = 30f;
        private float mBounceIntensity = 1f;

        public Color color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public float intensity
        {
            get { return mIntensity; }
            set { mIntensity = value; }
        }

        public float shadowStrength
        {
            get { return mShadowStrength; }
            set { mShadowStrength = value; }
        }

        public float range
        {
            get { return mRange; }
            set { mRange = value; }
        }

        public float spotAngle
        {
            get { return mSpotAngle; }
            set { mSpotAngle = value; }
        }

        public float bounceIntensity
        {
            get { return mBounceIntensity; }
            set { mBounceIntensity = value; }
        }
    }

    public sealed class RenderSettings : Object
    {
        private RenderSettings()
        {
        }

        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);

        public static float ambientIntensity { get; set; } = 1f;

        public static bool fog { get; set; }

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);

        public static float fogDensity { get; set; } = 0.01f;

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; } = 300f;

        public static Material skybox { get; set; }

        public static Light sun { get; set; }
    }

    public sealed class Skybox : Behaviour
    {
        private Material mMaterial;

        public Material material
        {
            get { return mMaterial; }
            set { mMaterial = value; }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>
        /// All the Draw methods have empty bodies, so nothing is drawn, while Unity draws gizmos in
        /// the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawRay(Ray r)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawIcon(Vector3 center, string name)
        {
        }
    }
}

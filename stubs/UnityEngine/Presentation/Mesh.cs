// Stand-in for UnityEngine.Mesh and MeshFilter: geometry arrays, bounds and named blend shapes kept as plain data.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] mVertices = new Vector3[0];
        private Vector3[] mNormals = new Vector3[0];
        private Vector2[] mUv = new Vector2[0];
        private int[] mTriangles = new int[0];
        private Bounds mBounds;
        private List<string> mBlendShapeNames = new List<string>();

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])mVertices.Clone(); }
            set { mVertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])mNormals.Clone(); }
            set { mNormals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])mUv.Clone(); }
            set { mUv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public int[] triangles
        {
            get { return (int[])mTriangles.Clone(); }
            // Indices are stored without checks, and the bounds are left as they were. Unity
            // rejects indices past the vertex count and recalculates the bounds when triangles are
            // assigned, so here RecalculateBounds must be called by hand.
            set { mTriangles = value != null ? (int[])value.Clone() : new int[0]; }
        }

        public int vertexCount
        {
            get { return mVertices.Length; }
        }

        public Bounds bounds
        {
            get { return mBounds; }
            set { mBounds = value; }
        }

        public int blendShapeCount
        {
            get { return mBlendShapeNames.Count; }
        }

        public int GetBlendShapeIndex(string blendShapeName)
        {
            return mBlendShapeNames.IndexOf(blendShapeName);
        }

        public string GetBlendShapeName(int shapeIndex)
        {
            return shapeIndex >= 0 && shapeIndex < mBlendShapeNames.Count ? mBlendShapeNames[shapeIndex] : "";
        }

        // Only the shape's name is kept (the host uses this to give a mesh the blend shapes the game looks up by name).
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (shapeName != null && !mBlendShapeNames.Contains(shapeName))
            {
                mBlendShapeNames.Add(shapeName);
            }
        }

        public void ClearBlendShapes()
        {
            mBlendShapeNames.Clear();
        }

        public void RecalculateBounds()
        {
            if (mVertices.Length == 0)
            {
                mBounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(mVertices[0], Vector3.zero);
            foreach (Vector3 v in mVertices)
            {
                b.Encapsulate(v);
            }
            mBounds = b;
        }

        /// <summary>
        /// Leaves the normals untouched in this stub, while Unity works them out from the triangles
        /// and vertices.
        /// </summary>
        public void RecalculateNormals()
        {
        }

        public void Clear()
        {
            mVertices = new Vector3[0];
            mNormals = new Vector3[0];
            mUv = new Vector2[0];
            mTriangles = new int[0];
            mBounds = new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh mSharedMesh;

        public Mesh sharedMesh
        {
            get { return mSharedMesh; }
            set { mSharedMesh = value; }
        }

        public Mesh mesh
        {
            // Gives the shared mesh itself, or a new empty one when there is none, so changes
            // reach every user of that mesh. Unity instead makes a private copy of the shared mesh
            // on first use.
            get { return mSharedMesh ??= new Mesh(); }
            set { mSharedMesh = value; }
        }
    }
}

// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, LineRenderer): material slots, property blocks and settings kept as plain state.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool mEnabled = true;
        private Material[] mMaterials = new Material[0];
        private ShadowCastingMode mShadowCastingMode = ShadowCastingMode.On;
        private bool mReceiveShadows = true;
        private int mSortingOrder;
        private string mSortingLayerName = "Default";
        [NonSerialized]
        private HashSet<Material> mOwned;
        [NonSerialized]
        private MaterialPropertyBlock mPropertyBlock;

        public bool enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        public bool isVisible
        {
            // Always false here, since nothing is drawn, whereas Unity reports true while any
            // camera sees the renderer.
            get { return false; }
        }

        public ShadowCastingMode shadowCastingMode
        {
            get { return mShadowCastingMode; }
            set { mShadowCastingMode = value; }
        }

        public bool receiveShadows
        {
            get { return mReceiveShadows; }
            set { mReceiveShadows = value; }
        }

        public int sortingOrder
        {
            get { return mSortingOrder; }
            set { mSortingOrder = value; }
        }

        public string sortingLayerName
        {
            get { return mSortingLayerName; }
            set { mSortingLayerName = value ?? "Default"; }
        }

        // Like Unity: the first read of material/materials swaps the shared materials for copies this renderer owns.
        private HashSet<Material> Owned
        {
            get { return mOwned ??= new HashSet<Material>(ReferenceEqualityComparer.Instance); }
        }

        private Material OwnedCopy(int slot)
        {
            Material m = mMaterials[slot];
            if (m == null || Owned.Contains(m))
            {
                return m;
            }
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            mMaterials[slot] = copy;
            Owned.Add(copy);
            return copy;
        }

        public Material sharedMaterial
        {
            get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
            set
            {
                if (mMaterials.Length == 0)
                {
                    mMaterials = new Material[1];
                }
                mMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mMaterials.Clone(); }
            set { mMaterials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material material
        {
            get
            {
                if (mMaterials.Length == 0 || mMaterials[0] == null)
                {
                    sharedMaterial = new Material((Shader)null);
                    Owned.Add(mMaterials[0]);
                    return mMaterials[0];
                }
                return OwnedCopy(0);
            }
            set
            {
                sharedMaterial = value;
                if (value != null)
                {
                    Owned.Add(value);
                }
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mMaterials.Length; i++)
                {
                    OwnedCopy(i);
                }
                return (Material[])mMaterials.Clone();
            }
            set
            {
                sharedMaterials = value;
                foreach (Material m in mMaterials)
                {
                    if (m != null)
                    {
                        Owned.Add(m);
                    }
                }
            }
        }

        public bool HasPropertyBlock()
        {
            return mPropertyBlock != null && !mPropertyBlock.isEmpty;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                return;
            }
            properties.Clear();
            if (mPropertyBlock != null)
            {
                properties.CopyFrom(mPropertyBlock);
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                mPropertyBlock = null;
                return;
            }
            mPropertyBlock ??= new MaterialPropertyBlock();
            mPropertyBlock.Clear();
            mPropertyBlock.CopyFrom(properties);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private Mesh mSharedMesh;
        private Transform[] mBones = new Transform[0];
        private Transform mRootBone;
        private List<float> mBlendShapeWeights = new List<float>();
        private bool mUpdateWhenOffscreen;

        // A renderer without a mesh answers for an empty one, so blend shape look-ups find nothing instead of failing.
        public Mesh sharedMesh
        {
            // Unlike Unity, where an unassigned sharedMesh reads as null, this stub creates and
            // keeps an empty Mesh on the first read.
            get { return mSharedMesh ??= new Mesh(); }
            set { mSharedMesh = value; }
        }

        public Transform[] bones
        {
            get { return (Transform[])mBones.Clone(); }
            set { mBones = value != null ? (Transform[])value.Clone() : new Transform[0]; }
        }

        public Transform rootBone
        {
            get { return mRootBone; }
            set { mRootBone = value; }
        }

        public bool updateWhenOffscreen
        {
            get { return mUpdateWhenOffscreen; }
            set { mUpdateWhenOffscreen = value; }
        }

        public float GetBlendShapeWeight(int index)
        {
            return index >= 0 && index < mBlendShapeWeights.Count ? mBlendShapeWeights[index] : 0f;
        }

        public void SetBlendShapeWeight(int index, float value)
        {
            if (index < 0)
            {
                return;
            }
            while (mBlendShapeWeights.Count <= index)
            {
                mBlendShapeWeights.Add(0f);
            }
            mBlendShapeWeights[index] = value;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        private Sprite mSprite;
        private Color mColor = Color.white;
        private Vector2 mSize = Vector2.one;
        private bool mFlipX;
        private bool mFlipY;

        public Sprite sprite
        {
            get { return mSprite; }
            set { mSprite = value; }
        }

        public Color color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public Vector2 size
        {
            get { return mSize; }
            set { mSize = value; }
        }

        public bool flipX
        {
            get { return mFlipX; }
            set { mFlipX = value; }
        }

        public bool flipY
        {
            get { return mFlipY; }
            set { mFlipY = value; }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] mPositions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        private float mWidthMultiplier = 1f;
        private float mStartWidth = 1f;
        private float mEndWidth = 1f;
        private Color mStartColor = Color.white;
        private Color mEndColor = Color.white;
        private bool mUseWorldSpace = true;
        private bool mLoop;

        public int positionCount
        {
            get { return mPositions.Length; }
            set
            {
                Vector3[] resized = new Vector3[Math.Max(0, value)];
                Array.Copy(mPositions, resized, Math.Min(mPositions.Length, resized.Length));
                mPositions = resized;
            }
        }

        public float widthMultiplier
        {
            get { return mWidthMultiplier; }
            set { mWidthMultiplier = value; }
        }

        public float startWidth
        {
            get { return mStartWidth; }
            set { mStartWidth = value; }
        }

        public float endWidth
        {
            get { return mEndWidth; }
            set { mEndWidth = value; }
        }

        public Color startColor
        {
            get { return mStartColor; }
            set { mStartColor = value; }
        }

        public Color endColor
        {
            get { return mEndColor; }
            set { mEndColor = value; }
        }

        public bool useWorldSpace
        {
            get { return mUseWorldSpace; }
            set { mUseWorldSpace = value; }
        }

        public bool loop
        {
            get { return mLoop; }
            set { mLoop = value; }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < mPositions.Length)
            {
                mPositions[index] = position;
            }
        }

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < mPositions.Length ? mPositions[index] : Vector3.zero;
        }

        public int GetPositions(Vector3[] positions)
        {
            if (positions == null)
            {
                return 0;
            }
            int n = Math.Min(positions.Length, mPositions.Length);
            Array.Copy(mPositions, positions, n);
            return n;
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null)
            {
                return;
            }
            Array.Copy(positions, mPositions, Math.Min(positions.Length, mPositions.Length));
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

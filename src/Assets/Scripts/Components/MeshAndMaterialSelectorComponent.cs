/*
 * Picks one mesh and one material from inspector arrays for this object's MeshFilter, its Renderer
 * and an optional MeshCollider. The chosen indices are persisted and serialized, so a restored
 * object keeps its look. Start first replaces any out-of-range index (the default is -1) with a
 * random one, then applies the mesh and the material. Context menu entries re-apply or re-roll the
 * selection in the editor.
 */
using UnityEngine;
using Assets.Scripts.Service.Persistence;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	public class MeshAndMaterialSelectorComponent : MonoBehaviour, IPersistable
	{
		public MeshFilter TargetMesh;
		public MeshCollider TargetCollider;
		public Mesh[] PossibleMeshes;
		public Material[] PossibleMaterials;
        public Mesh[] MeshColliderOverrides;

        [ContextMenu("Update Mesh")]
		public void ForceUpdateMesh()
		{
			SelectMesh();
		}
		[ContextMenu("Update Material")]
		public void ForceUpdateMaterial()
		{
			SelectMaterial();
		}
		/// <summary>
		/// Rolls both indices anew. Random.Range with int bounds excludes the maximum, so with 3
		/// meshes the index is 0, 1 or 2.
		/// </summary>
		[ContextMenu("Randomize")]
		public void Randomize()
		{
            mSelectedMeshIndex = UnityEngine.Random.Range(0, PossibleMeshes.Length);
            mSelectedMaterialIndex = UnityEngine.Random.Range(0, PossibleMaterials.Length);
			SelectMesh();
            SelectMaterial();
		}

		/// <summary>
		/// Falls back to the MeshFilter on this GameObject when none is assigned. The Renderer used
		/// for materials is looked up on that filter's object.
		/// </summary>
		void CalculateTargetMesh()
		{
			if (TargetMesh == null)
			{
				TargetMesh = gameObject.GetComponent<MeshFilter>();
			}
		}

        void SelectMaterial()
        {
            if (PossibleMaterials is null || PossibleMaterials.Length == 0)
                return;

            CalculateTargetMesh();
            var material = PossibleMaterials[mSelectedMaterialIndex];
            TargetMesh.GetComponent<Renderer>().sharedMaterial = material;
        }

		void SelectMesh()
		{
            if (PossibleMeshes is null || PossibleMeshes.Length == 0)
                return;

            CalculateTargetMesh();
            Mesh mesh = PossibleMeshes[mSelectedMeshIndex];
			TargetMesh.sharedMesh = mesh;
			if (TargetCollider != null)
			{
                // Overrides are indexed by the mesh index, so the collider gets the entry paired
                // with the visual mesh. Without overrides, the collider uses the visual mesh.
                if (MeshColliderOverrides != null && MeshColliderOverrides.Length > 0)
                {
                    mesh = MeshColliderOverrides[mSelectedMeshIndex];
                }

                TargetCollider.sharedMesh = mesh;
            }
		}

        void Start()
        {
            SetSelectedMeshIndexIfNecessary();
            SelectMesh();
            SelectMaterial();
        }

		/// <summary>
		/// Returns true when either index was replaced. An index already in range is kept, so a
		/// persisted 2 with 4 meshes stays 2.
		/// </summary>
		bool SetSelectedMeshIndexIfNecessary()
		{
			bool updated = false;
			if(mSelectedMeshIndex < 0 || mSelectedMeshIndex >= PossibleMeshes.Length)
			{
				int previous = mSelectedMeshIndex;
				mSelectedMeshIndex = UnityEngine.Random.Range( 0, PossibleMeshes.Length );
                Debug.Log("updating selected mesh index from " + previous + " to " + mSelectedMeshIndex + " for " + name, this.gameObject );
				updated = true;
			}
            
			if(mSelectedMaterialIndex < 0 || mSelectedMaterialIndex >= PossibleMaterials.Length)
			{
				int previous = mSelectedMaterialIndex;
				mSelectedMaterialIndex = UnityEngine.Random.Range( 0, PossibleMaterials.Length );
                Debug.Log("updating selected material index from " + previous + " to " + mSelectedMaterialIndex + " for " + name, this.gameObject );
				updated = true;
			}

			return updated;
		}

        [PersistedField, SerializeField]
		int mSelectedMeshIndex = -1;

        [PersistedField, SerializeField]
		int mSelectedMaterialIndex = -1;
	}
}

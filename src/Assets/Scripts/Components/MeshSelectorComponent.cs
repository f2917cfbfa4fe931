/*
 * Copies the mesh, material, collider mesh and local scale of one template GameObject onto this
 * object's MeshFilter, choosing the template by a persisted index. It also runs in edit mode, so
 * Start can apply a choice inside the editor.
 */
using UnityEngine;
using Assets.Scripts.Service.Persistence;

namespace Assets.Scripts.Components
{
	[ExecuteInEditMode]
	public class MeshSelectorComponent : MonoBehaviour, IPersistable
	{
		public MeshFilter TargetMesh;
		public GameObject[] PossibleMeshes;

		[ContextMenu("Update Mesh")]
		public void ForceUpdateMesh()
		{
			SelectMesh();
		}

        [PersistedField]
        public int SelectedIndex = -1;

        void CalculateTargetMesh()
		{
			if (TargetMesh == null)
			{
				TargetMesh = gameObject.GetComponent<MeshFilter>();
			}
		}

        public void Clear()
        {
            CalculateTargetMesh();
            TargetMesh.sharedMesh = null;
            MeshCollider coll = TargetMesh.GetComponent<MeshCollider>();
            if (coll != null)
            {
                coll.sharedMesh = null;
            }
            TargetMesh.transform.localScale = Vector3.one;
        }

		void SelectMesh()
		{
            if (PossibleMeshes.Length > 0)
            {
                // An index outside the array, including the default -1, is replaced by a random
                // valid one and stored back in SelectedIndex.
                if (SelectedIndex < 0 || SelectedIndex >= PossibleMeshes.Length)
                {
                    SelectedIndex = UnityEngine.Random.Range(0, PossibleMeshes.Length);
                }

                CalculateTargetMesh();
                GameObject meshObject = PossibleMeshes[SelectedIndex];
                TargetMesh.sharedMesh = meshObject.GetComponent<MeshFilter>().sharedMesh;
                TargetMesh.GetComponent<Renderer>().sharedMaterial = meshObject.GetComponent<Renderer>().sharedMaterial;

                // initialize collider if it exists
                MeshCollider coll = TargetMesh.GetComponent<MeshCollider>();
                if (coll != null)
                {
                    coll.sharedMesh = meshObject.GetComponent<MeshFilter>().sharedMesh;
                }

                // Scale is copied too, which is why Clear resets it to one along with emptying the
                // meshes.
                TargetMesh.transform.localScale = meshObject.transform.localScale;
            }
		}

        void Start()
        {
            // Only the unchosen value -1 triggers selection here. Any other stored index leaves
            // the current mesh as it is.
            if (PossibleMeshes != null && SelectedIndex == -1)
            {
                SelectMesh();
            }
        }
	}
}

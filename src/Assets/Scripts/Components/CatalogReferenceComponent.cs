/*
 * Gives a scene object catalog-driven interactions at startup: when its CatalogInfo allows picking
 * up or gathering, the matching interaction from the global tuning data is added to the object's
 * interaction provider. In the editor it also logs an error when the object sits active in a
 * scene, is not a prefab asset, and lacks an ObjectIdComponent.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components
{
    [DisallowMultipleComponent]
    public class CatalogReferenceComponent : MonoBehaviour 
    {
        public CatalogInfo CatalogInfo;

        private void Start()
        {
            // Without CatalogInfo nothing can be decided, so the object gets no interactions at
            // all.
            if (CatalogInfo == null)
            {
                Debug.LogError("{0} doesn't have a catalog info set in its CatalogReferenceComponent".Fmt(name), gameObject);
                return;
            }

            if (CatalogInfo.CanBePickedUp)
            {
                // GetOrAddComponent lets both checks share one provider, so an item that can be
                // picked up and gathered gets both interactions on the same component.
                gameObject.GetOrAddComponent<InteractionProviderComponent>().AddInteraction(GlobalGameData.Tuning.PickUpInteraction2);
            }

            if (CatalogInfo.IsGatherable)
            {
                gameObject.GetOrAddComponent<InteractionProviderComponent>().AddInteraction(GlobalGameData.Tuning.GatherItemInteraction2);
            }
        }

        private void OnValidate()
        {
            // Prefab assets are exempt because only scene instances are checked here for the id
            // component.
            if(gameObject.activeInHierarchy && 
                PrefabHelper.IsPrefabAsset(this.gameObject) == false && 
                gameObject.GetComponent<ObjectIdComponent>() == null)
            {
                Debug.LogError($"Game Object {name} has a catalog reference but doesn't have an ObjectIdComponent while statically present in a scene. This will lead to errors.", gameObject);
            }
        }
    }
}

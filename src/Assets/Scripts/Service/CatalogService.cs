/*
 * Looks up the CatalogInfo attached to a game object through its CatalogReferenceComponent.
 * GetCatalogNoCache queries the component each time. GetCatalog memoizes the result per instance
 * ID, including null results. GetCatalogFromPath resolves a prefab path through ResourceDB tuning
 * instead.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Service
{
  [DisallowMultipleComponent]
  public class CatalogService : MonoBehaviour, IService
  {
    public void ServiceInit()
    {

    }

    public void ServiceStart()
    {

    }

    /// <summary>
    /// Null results are cached too, so an object whose component is added later keeps returning
    /// null. Entries are never removed.
    /// </summary>
    private Dictionary<int, CatalogInfo> mCatalogCache = new Dictionary<int, CatalogInfo>();

    public static CatalogInfo GetCatalogNoCache(GameObject obj)
    {
      var catalogReference = obj.GetComponent<CatalogReferenceComponent>();
      if (catalogReference != null)
      {
        return catalogReference.CatalogInfo;
      }

      return null;
    }

    public CatalogInfo GetCatalog(GameObject obj)
    {
      if (obj == null)
      {
        return null;
      }

      CatalogInfo ret = null;
      int id = obj.GetInstanceID();
      if (!mCatalogCache.TryGetValue(id, out ret))
      {
        var catalogReference = obj.GetComponent<CatalogReferenceComponent>();
        if (catalogReference != null)
        {
          ret = catalogReference.CatalogInfo;
        }

        mCatalogCache[id] = ret;
      }

      return ret;
    }

    public static CatalogInfo GetCatalogFromPath(string catalogPrefabPath)
    {
      // The path is first mapped to a ResourceDB name; a missing tuning or one that is not a
      // CatalogInfo both return null after the warning.
      var tuning = ResourceDB.GetTuning(ResourceDB.GetResourceDBName(catalogPrefabPath));
      var catalogInfo = tuning as CatalogInfo;
      if (catalogInfo == null)
      {
        // We have prefabs that are missing because of an asset modifcation issue.
        Debug.LogWarning("Unable to back convert to find catalog object for path " + catalogPrefabPath);
        return null;
      }

      return catalogInfo;
    }
  }
}

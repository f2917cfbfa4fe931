/*
 * Describes one object a test spawns: Spawn creates it from Catalog at Position, with Rotation
 * read as Euler degrees, and renames it DesiredName, the key BaseTest stores it under.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.AutoTest
{
  [System.Serializable]
  public class TestSetUpObject
  {
    public string DesiredName;
    public CatalogInfo Catalog;
    public Vector3 Position;
    public Vector3 Rotation;

    public GameObject Spawn()
    {
      GameObject gameObject = this.Catalog.CreateNewObject((Transform) null, this.Position, Quaternion.Euler(this.Rotation), true, true);
      gameObject.name = this.DesiredName;
      return gameObject;
    }
  }
}

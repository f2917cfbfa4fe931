/*
 * Passes once, for every index, the inventory count of ObjectCatalogs[i] equals ExpectedCounts[i];
 * ExpectedCounts must be at least as long, and an empty ObjectCatalogs passes on the first update.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;

namespace Assets.Scripts.AutoTest.Tests
{
  public class ObjectAddedToInventoryTest : BaseTest
  {
    public CatalogInfo[] ObjectCatalogs;
    public int[] ExpectedCounts;
    private Interaction mPushedInteraction;

    public override void OnUpdate()
    {
      bool flag = true;
      for (int index = 0; index < this.ObjectCatalogs.Length; ++index)
      {
        if (Services.InventoryManager.GetCount(this.ObjectCatalogs[index]) != this.ExpectedCounts[index])
        {
          flag = false;
          break;
        }
      }
      if (!flag)
        return;
      this.SetSuccess(true, "Added all objects");
    }

    public override void OnRunStart()
    {
    }
  }
}

namespace Assets.Scripts.Interactions
{
    using Components.Catalog;
    using UnityEngine;

    /// <summary>
    /// Inteactions that use this interface can show up, 
    /// selected ones that can be used in an inventory are in that Context Menu
    /// </summary>
    public interface IInventoryInteraction
    {
        /// Test to make sure actor can use interaction on Catalog items in their inventory
        InteractionTestResult InventoryTest(GameObject actor, CatalogInfo catalog);
    }
}

/*
 * Inventory categories with explicit values 0 to 13; UNCATEGORIZED is 0, so an unset field reads
 * as uncategorized.
 */
namespace Assets.Scripts.Components
{
    public enum InventoryItemType
    {
        UNCATEGORIZED = 0,
        WOOD = 1,
        STONE = 2,
        METAL = 3,
        FOOD = 4,
        GOLD = 5,
        EQUIPMENT = 6,
        ARMOR = 7,
        PLACEABLE_FURNITURE = 8,
        OTHER = 9,
        CRAFTING_MATERIAL = 10,
        RECIPE = 11,
        QUEST = 12,
        CONSUMABLE = 13,
    }
}

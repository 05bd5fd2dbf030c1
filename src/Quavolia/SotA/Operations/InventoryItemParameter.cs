/*
 * Abbreviated keys for an inventory item's hit points, quantity, archetype name and the bag
 * holding it.
 */
namespace Quavolia.SotA.Operations {

    // Constant class; treat like enum values
    internal static class InventoryItemParameter {
        public const string HitPoints       = "hp";
        public const string Quantity        = "qn";
        public const string ArchetypeName   = "an";
        public const string BagId           = "bag";
    }
}

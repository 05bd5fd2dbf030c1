/*
 * Keys for placing an item in a container: the item, X/Y/depth position, slot, and auto-arrange
 * flag.
 */
namespace Quavolia.SotA.Operations {
    // Constant class; treat like enum values
    internal static class ContainerItemInstanceParameter {

        /// <summary>
        /// These are static fields, not const, so they cannot be used as switch case labels.
        /// </summary>
        public static string InventoryItemInstance  = "in";
        public static string X                      = "X";
        public static string Y                      = "Y";
        public static string Depth                  = "Z";
        public static string Slot                   = "S";
        public static string AutoArrange            = "aa";
    }
}

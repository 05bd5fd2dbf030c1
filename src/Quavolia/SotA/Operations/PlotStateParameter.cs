namespace Quavolia.SotA.Operations {

    // Constant class; treat like enum values
    internal static class PlotStateParameter {
        /// <summary>
        /// Short keys for a plot's house name and its owning character's name.
        /// </summary>
        public const string HouseName           = "hn";
        public const string OwningCharacterName = "ocn";
    }
}

namespace Quavolia.SotA.Operations {

    // Constant class; treat like enum values
    internal static class ActorParameter {
        /// <summary>
        /// The wire key equals the constant name, so renaming the string changes the key.
        /// </summary>
        public const string AccessFlags = "AccessFlags";
    }
}

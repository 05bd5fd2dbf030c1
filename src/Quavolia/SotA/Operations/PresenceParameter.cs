namespace Quavolia.SotA.Operations {

    // Constant class; treat like enum values
    internal static class PresenceParameter {
        /// <summary>
        /// Same value as PartyMemberParameter.RoomProperties, so changing only one splits the key.
        /// </summary>
        public const string RoomProperties  = "rprp";
    }
}

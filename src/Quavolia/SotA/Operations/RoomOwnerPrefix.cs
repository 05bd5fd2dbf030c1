namespace Quavolia.SotA.Operations {

    // Constant class; treat like enum values
    /// <summary>
    /// Use as a prefix to the owner parameter property of a game.
    /// NOTE: The strings are application specific, but may also be used by non-application clients to
    ///  derive information about a game room.
    /// </summary>
    internal static class RoomOwnerPrefix {
        /// <summary>
        /// Both end with a colon. An owner value can be tested against these with StartsWith.
        /// </summary>
        public const string kSinglePlayerOnline     = "SPO:";
        public const string kPrivate                = "Private:";
    }
}

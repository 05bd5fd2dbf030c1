namespace Quavolia.SotA.Operations {

    // Constant class; treat like enum values
    internal static class GameParameter {
        /// <summary>
        /// Several values differ from their constant names: RoomName is "GameId", SceneName is
        /// "Scene", SceneChecksum is "ChkSum", SceneTag is "Tag". Match wire data by value, not by
        /// name.
        /// </summary>
        public const string MaxPlayers                  = "MaxPlayers";
        public const string IsVisible                   = "IsVisible";
        public const string IsOpen                      = "IsOpen";
        public const string PlayerCount                 = "PlayerCount";
        public const string Removed                     = "Removed";
        public const string PropsListedInLobby          = "PropsListedInLobby"; // used when custom game props must be listed in lobby
        public const string CleanupCacheOnLeave         = "CleanupCacheOnLeave"; // informs the server of the expected behavior when clients leave
        public const string SceneName                   = "Scene";              // must be turned into a non list and colide with the string used for the fixed property "Scene"
        /// <summary>
        /// The owner value may begin with a RoomOwnerPrefix such as "SPO:" or "Private:".
        /// </summary>
        public const string Owner                       = "Owner";              // must be turned into a non list and colide with the string used for the fixed property "MasterClientId"
        public const string Loading                     = "Loading";            // transmit that this game is being loaded between scene transitions
        public const string SceneChecksum               = "ChkSum";             // Checksum of generated scene parameters
        public const string RoomName                    = "GameId";             // Game ID and Photon Room/Game Name
        public const string SceneTag                    = "Tag";                // Game Tag is retrieved from the NetworkTag field of a map in the config spreedsheet. Valid game tags are "Public", "Private", and "Single Player". Games are public by default. 
    }
}

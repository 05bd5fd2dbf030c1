/*
 * Keys describing a party member: room properties, name, online flag, user id, health and focus
 * pairs, effects, kicked flag and overworld map location.
 */
namespace Quavolia.SotA.Operations {

    // Constant class; treat like enum values
    internal static class PartyMemberParameter {
        /// <summary>
        /// The values rprp, ol and uid equal keys in PresenceParameter and SocialListParameter.
        /// </summary>
        public const string RoomProperties          = "rprp";
        public const string PlayerName              = "PlayerName";
        public const string Online                  = "ol";
        public const string UserId                  = "uid";
        public const string MaxHealth               = "maxh";
        public const string CurrentHealth           = "curh";
        public const string MaxFocus                = "maxf";
        public const string CurrentFocus            = "curf";
        public const string CharacterEffects        = "efct";
        public const string Kicked                  = "kick";
        public const string OverworldMapLocation    = "ovco";
    }
}

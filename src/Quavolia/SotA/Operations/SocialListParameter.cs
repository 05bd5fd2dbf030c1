/*
 * Keys for a social-list entry: user id, first and last name, status, online flag, acknowledgement
 * status and presence; uid and ol match PartyMemberParameter.
 */
namespace Quavolia.SotA.Operations {

    // Constant class; treat like enum values
    internal static class SocialListParameter {
        public const string UserId      = "uid";
        public const string FirstName   = "fn";
        public const string LastName    = "ln";
        public const string Status      = "st";
        public const string Online      = "ol";
        public const string AckStatus   = "ack";
        public const string Presence    = "pse";
    }
}

namespace Quavolia.SotA.Operations {

    // Constant class; treat like enum values
    internal static class AuthParameter {
        /// <summary>
        /// Keep the marker comments around PatchVersion intact, because a tool relies on them.
        /// </summary>
        public const string PrevPatchVersion                        = "SawSilks";
// BEGIN COMMENT NEEDED BY PACKAGETAG.PY
        public const string PatchVersion                            = "SawSilks";
// END COMMENT NEEDED BY PACKAGETAG.PY
    }
}

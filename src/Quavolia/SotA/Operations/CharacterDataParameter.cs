/*
 * Short key strings for a character's saved data fields: version, adventurer and producer
 * experience, the three attributes, gold and skills.
 */
namespace Quavolia.SotA.Operations {

    // Constant class; treat like enum values
    internal static class CharacterDataParameter {
        /// <summary>
        /// Changing any value stops data written under the old key from being read.
        /// </summary>
        public const string Version                 = "Ver";
        public const string AdventurerExperience        = "AdvExp";
        public const string ProducerExperience          = "ProExp";
        public const string Strength                    = "Str";
        public const string Dexterity                   = "Dex";
        public const string Intelligence                = "Int";
        public const string Gold                        = "Gold";
        public const string Skills                      = "Skills";
    }
}

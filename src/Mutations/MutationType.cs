/*
 * Declares the mutation kinds, with None first so it is value zero and the default, plus four
 * mutation categories.
 */
namespace EliteLevels.Mutations
{
    internal enum MutationType
    {
        None,
        Berserk,
        Piercing,
        Smash,
        Armored,
        Undying,
        Regeneration,
        Stealth,
        Swift,
        Golden
    }

    internal enum MutationCategory
    {
        Offensive,
        Defensive,
        Movement,
        Special
    }
}

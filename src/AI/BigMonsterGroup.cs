/*
 * Lists ten big monster groups with explicit values from 0 to 9.
 */
namespace EliteLevels.AI
{
    internal enum BigMonsterGroup
    {
        Troll = 0,
        TrollFrost = 1,
        Bear = 2,
        Abomination = 3,
        Golem = 4,
        Cultist = 5,
        Brute = 6,
        Lox = 7,
        SeekerBrute = 8,
        Serpent = 9
    }
}

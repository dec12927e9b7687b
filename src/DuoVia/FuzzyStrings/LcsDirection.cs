/*
 * Defines four direction values: none, north, west and north-west.
 */
namespace DuoVia.FuzzyStrings
{
    internal enum LcsDirection
    {
        None,
        North,
        West,
        NorthWest
    }
}

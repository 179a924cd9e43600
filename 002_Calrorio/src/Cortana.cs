/*
 * Declares an empty internal class with no members.
 */
namespace Calrorio
{
    internal class Cortana
    {
    }
}

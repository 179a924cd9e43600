/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace TelmeTo
{
    class SSWorkSpace
    {
        public SSWorkSpace()
        {

        }
    }
}

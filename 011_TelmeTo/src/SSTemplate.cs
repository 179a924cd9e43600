/*
 * Declares an empty public class with only a parameterless constructor.
 */
namespace TelmeTo
{
   public class SSTemplate
    {
        public SSTemplate()
        {

        }
    }
}

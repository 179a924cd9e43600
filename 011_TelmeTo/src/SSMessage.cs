/*
 * Declares an empty message class that has only a parameterless constructor.
 */
using System.Net.Mail;

namespace TelmeTo
{
    class SSMessage
    {

        public SSMessage()
        {

        }
    }
}

/*
 * Provides a static Beep that sounds the console beep on a pool thread, ignoring any failure.
 */
using System;
using System.Threading.Tasks;

namespace TelmeTo
{
    class SSUtils
    {
        public static void Beep()
        {
            Task.Run(() =>
            {
               try {
                    System.Console.Beep();
                }
                catch  {

                }
            });
        }
        public SSUtils()
        {
        }


    }
}

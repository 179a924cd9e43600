/*
 * Declares an empty internal class that has only a default constructor.
 */
using Microsoft.Win32;
using TelmeTo.S3;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace TelmeTo
{
    class SSPushNotification
    {

        public SSPushNotification()
        {
        }

    }
}

/*
 * Holds a meeting's URL field. The constructor only substitutes the current local time for an
 * unset start time.
 */
using System;
using System.Collections.Generic;

namespace TelmeTo
{
    public class SSMeeting
    {
        public string CreateMeetingUrl;

        public SSMeeting(String hostEmail, List<string> recipientEmails, string topic, string agenda, DateTime startTime = new DateTime(), int duration = 5)
        {
            // A default DateTime marks the start time as not supplied.
            if (startTime == new DateTime())
            {
                startTime = DateTime.Now;
            }

        }
    }
}

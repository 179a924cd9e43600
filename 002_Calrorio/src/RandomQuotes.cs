/*
 * Hands out a numbered quotation picked at random from a fixed list, stamped with the local time.
 * The counter, the generator and the array are static, so every caller shares them. Each call to
 * GetRandomQuote advances the counter and draws one index from the shared generator.
 */
using System;
using System.Linq;

namespace Calrorio
{
    class RandomQuotes
    {

       /// <summary>
       /// Starts at 0 and is pre-incremented on each call, so the first quote returned is numbered
       /// 1, the second 2, and so on for the life of the process. It counts calls, not distinct
       /// quotes, so a repeated quote still gets a new number.
       /// </summary>
       static int QuoteCounter = 0;
       

       /// <summary>
       /// A single generator is created once and reused, so successive calls draw from one
       /// sequence.
       /// </summary>
       static Random rnd = new Random();
       /// <summary>
       /// Some entries embed carriage-return/line-feed pairs so the attribution appears on its own
       /// line when displayed.
       /// </summary>
       static string[] quotes = new string[] { "“A human being is a part of the whole called by us universe, a part limited in time and space.He experiences himself, his thoughts and feeling as something separated from the rest, a kind of optical delusion of his consciousness.This delusion is a kind of prison for us, restricting us to our personal desires and to affection for a few persons nearest to us. Our task must be to free ourselves from this prison by widening our circle of compassion to embrace all living creatures and the whole of nature in its beauty.” \r\n― Albert Einstein", 
            "To have a great idea, have a lot of them. Thomas A. Edison",
            "Some day, following the example of the United States of America, there will be a United States of Europe. George Washington",
            "Some people see the cup as half empty. Some people see the cup as half full. I see the cup as too large.\r\n- George Carlin ",
            "Any people anywhere, being inclined and having the power, have the right to rise up and shake off the existing government and form a new one. This is a most valuable and sacred right - a right which we hope and believe is to liberate the world.\r\n- Abraham Lincoln",
            "Damn! That hurts!\r\n- Thomas Edison, junior engineer",
            "Oh shit, I need another one \r\n-Alexander Graham Bell, junior engineer",
            "Research shows that there is only half as much variation in student achievement between schools as there is among classrooms in the same school. If you want your child to get the best education possible, it is actually more important to get him assigned to a great teacher than to a great school. \r\n-Bill Gates",
            "I want to put a ding in the universe.\r\nInnovation distinguishes between a leader and a follower.\r\nDesign is not just what it looks like and feels like. Design is how it works.\r\n- Steve Jobs",
            "The first step toward success is taken when you refuse to be a captive of the environment in which you first find yourself.”\r\n-Mark Caine ",
            "“Great minds discuss ideas; average minds discuss events; small minds discuss people.”\r\n-Eleanor Roosevelt",
            "“Challenges are what make life interesting and overcoming them is what makes life meaningful.”\r\n-Joshua J. Marine",
            "“Those who dare to fail miserably can achieve greatly.”\r\n-John F. Kennedy"
       };

       /// <summary>
       /// The third call at 14:05:09 that picks index 1 returns "3 To have a great idea, have a lot
       /// of them. Thomas A. Edison 14:05:09".
       /// </summary>
       public static string GetRandomQuote()
       {
            int quoteCount = quotes.Length;
            // Next(n) returns 0 to n-1, so index is always in range. With 13 quotes that is 0 to
            // 12. The array must not be empty.
            int index = rnd.Next(quoteCount);
            // The time uses the 24-hour clock with seconds and carries no date.
            return ++QuoteCounter + " " + quotes[index] + " " + DateTime.Now.ToString("HH:mm:ss") ;
       }

    }
}

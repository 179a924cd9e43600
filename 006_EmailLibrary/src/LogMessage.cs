using System;

namespace EmailLibrary
{
    /// <summary>
    /// One line of the AIModelsResults log tab.
    /// </summary>
    public class LogMessage
    {
        public string Content { get; set; }
        public string ModelName { get; set; }
        public bool IsUser { get; set; }
        public bool IsError { get; set; }
        public DateTime Timestamp { get; set; }
    }
}

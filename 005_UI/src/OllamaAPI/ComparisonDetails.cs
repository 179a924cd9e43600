using System;
using System.Collections.ObjectModel;

namespace OllamaAPI
{
    /// <summary>
    /// One prompt of the conversations and the answers that the models gave to it.
    /// </summary>
    public class ComparisonDetails
    {
        public string Prompt { get; set; }
        public DateTime Timestamp { get; set; }
        public ObservableCollection<ComparisonResponse> Responses { get; } = new ObservableCollection<ComparisonResponse>();
    }

    public class ComparisonResponse
    {
        public string ModelName { get; set; }
        public string Content { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Seconds from the prompt to this answer.
        /// </summary>
        public double ResponseTime { get; set; }
    }
}

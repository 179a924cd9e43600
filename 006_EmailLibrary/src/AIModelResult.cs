/*
 * Holds one model's result for an email analysis and tells bound views about each change. Every
 * property setter stores the value and then raises PropertyChanged, even when the new value equals
 * the old one. The event is raised on whichever thread sets the property.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EmailLibrary
{
    /// <summary>
    /// One model's row in AIModelsResults: its status, timing, raw answer and parsed analysis.
    /// </summary>
    public class AIModelResult : INotifyPropertyChanged
    {
        private string _modelName;
        private string _status;
        private TimeSpan _elapsedTime;
        private string _errorMessage;
        private string _rawResponse;
        private EmailAnalysisModel _results;

        public string ModelName { get => _modelName; set { _modelName = value; OnPropertyChanged(); } }
        public string Status { get => _status; set { _status = value; OnPropertyChanged(); } }
        public TimeSpan ElapsedTime { get => _elapsedTime; set { _elapsedTime = value; OnPropertyChanged(); } }
        public string ErrorMessage { get => _errorMessage; set { _errorMessage = value; OnPropertyChanged(); } }
        public string RawResponse { get => _rawResponse; set { _rawResponse = value; OnPropertyChanged(); } }
        public EmailAnalysisModel Results { get => _results; set { _results = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the name of the calling setter's property, so
        /// the setters pass nothing and renaming a property keeps its notification correct.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

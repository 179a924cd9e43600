/*
 * Bindable state for one row of the model list: every settable property goes through SetProperty,
 * which stores the value and raises PropertyChanged with that property's name only when it
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace OllamaAPI.UI
{
    public class ModelListItem : INotifyPropertyChanged
    {
        private string _name;
        private string _description;
        private bool _isInstalled;
        private bool _showInstallButton;
        private bool _isInstalling;
        private double _installProgress;
        private string _statusMessage;
        /// <summary>
        /// New items are installable unless told otherwise.
        /// </summary>
        private bool _canInstall = true;
        private DateTime? _lastUpdated;
        private string[] _tags;
        private string _modelFamily;
        private string _parameterSize;
        private string _quantizationLevel;

        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public string Description { get => _description; set => SetProperty(ref _description, value); }
        public bool IsInstalled { get => _isInstalled; set => SetProperty(ref _isInstalled, value); }
        public bool ShowInstallButton { get => _showInstallButton; set => SetProperty(ref _showInstallButton, value); }
        public bool IsInstalling { get => _isInstalling; set => SetProperty(ref _isInstalling, value); }
        public double InstallProgress { get => _installProgress; set => SetProperty(ref _installProgress, value); }
        public string StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }
        public bool CanInstall { get => _canInstall; set => SetProperty(ref _canInstall, value); }
        public DateTime? LastUpdated { get => _lastUpdated; set => SetProperty(ref _lastUpdated, value); }
        public string[] Tags { get => _tags; set => SetProperty(ref _tags, value); }
        public string ModelFamily { get => _modelFamily; set => SetProperty(ref _modelFamily, value); }
        public string ParameterSize { get => _parameterSize; set => SetProperty(ref _parameterSize, value); }
        public string QuantizationLevel { get => _quantizationLevel; set => SetProperty(ref _quantizationLevel, value); }

        /// <summary>
        /// Joins the tags with ", ", and null tags give an empty string; it is computed on each
        /// read and raises no change notification of its own.
        /// </summary>
        public string TagsDisplay => Tags != null ? string.Join(", ", Tags) : string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when none is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the old by the type's default
        /// comparer. For Tags that is reference equality, so a new array with the same contents
        /// still counts as a change. Otherwise it returns true after storing and notifying.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}

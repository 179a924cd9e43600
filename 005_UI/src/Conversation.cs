/*
 * Holds one chat's state for data binding: the model name, the message list and an optional list
 * of context token ids, raising PropertyChanged when a property is replaced.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

public class Conversation : INotifyPropertyChanged
{
    private string _modelName;
    public string ModelName
    {
        get => _modelName;
        set
        {
            // Raises the notification only when the name actually changes, so setting the same
            // value is silent.
            if (_modelName != value)
            {
                _modelName = value;
                OnPropertyChanged(nameof(ModelName));
            }
        }
    }

    private ObservableCollection<Message> _messages;
    public ObservableCollection<Message> Messages
    {
        get => _messages;
        set
        {
            if (_messages != value)
            {
                _messages = value;
                OnPropertyChanged(nameof(Messages));
            }
        }
    }

    private List<int> _contextTokens;
    public List<int> ContextTokens
    {
        get => _contextTokens;
        // Unlike the other setters, this one notifies on every assignment, even of the same list
        // or null.
        set
        {
            _contextTokens = value;
            OnPropertyChanged(nameof(ContextTokens));
        }
    }

    public Conversation()
    {
        Messages = new ObservableCollection<Message>();
        ContextTokens = null;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

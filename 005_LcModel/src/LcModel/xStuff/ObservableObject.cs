using System.ComponentModel;

namespace LcModel
{
    /// <summary>
    /// Base class for the model objects that notify property changes.
    /// Has no public properties, so the XmlSerializer writes nothing for it.
    /// </summary>
    [Serializable]
    public class ObservableObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged; a null or empty name means all properties changed.</summary>
        protected virtual void RaisePropertyChanged(string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

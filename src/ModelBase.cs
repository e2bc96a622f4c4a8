using System.ComponentModel;

namespace IxneLio.Model
{
    /// <summary>
    /// Base of the models the window binds to; raises PropertyChanged so bindings follow changes.
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

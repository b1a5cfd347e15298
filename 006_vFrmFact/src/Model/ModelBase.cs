using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace vFrmFact.Model
{
    /// <summary>
    /// Base of the bindable model classes: raises PropertyChanged for the view.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string Propiedad)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }

        /// <summary>
        /// Stores the value and notifies only when it differs from the current one.
        /// </summary>
        protected void Asignar<T>(ref T Campo, T Valor, [CallerMemberName] string Propiedad = null)
        {
            if (EqualityComparer<T>.Default.Equals(Campo, Valor)) return;
            Campo = Valor;
            OnPropertyChanged(Propiedad);
        }
    }
}

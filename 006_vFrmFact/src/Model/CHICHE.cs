/*
 * Holds a bindable screen model and a collection that can be updated in place. Each CHICHE setter
 * stores its value and calls OnPropertyChanged with the property name, and most of them do so only
 * when the new value differs from the old one. Renglon counts as changed only when Troquel
 * differs, and TotalesDerecha only when its ToString() result differs. VendidasEnAno always
 * notifies and then stamps DepuracionVendidas with the time of the assignment.
 * ObservableCollectionFix replaces elements by index through SetItem, so listeners see item
 * replacements instead of a rebuilt list.
 */
using System;
using System.Collections.Generic;

namespace vFrmFact.Model
{
    public class CHICHE : ModelBase
    {
        private CHICHERenglon _renglon;
        private CHICHETotalesDerecha _totalesDerecha;
        private decimal _precio;
        private decimal _cobertura;
        /// <summary>
        /// Stays null until VendidasEnAno is assigned, because the constructor does not create it.
        /// </summary>
        private ObservableCollectionFix _vendidas;
        private string _depuracionVendidas;

        private string _mensajeIzq;
        private string _mensajeIzqCUIDADO;
        private string _mensajeDer;
        private string _mensajeCentral;

        /// <summary>
        /// Both objects are created here because the Renglon and TotalesDerecha setters read the
        /// current value before comparing, so they need a non-null starting object.
        /// </summary>
        public CHICHE()
        {
            _renglon = new CHICHERenglon();
            _totalesDerecha = new CHICHETotalesDerecha();
        }

        public CHICHERenglon Renglon
        {
            get { return _renglon; }
            set 
            {
                // A new renglon with the same Troquel is dropped even if its other fields differ.
                // A null value throws here when Troquel is read.
                if (_renglon.Troquel != value.Troquel)
                {
                    _renglon = value;
                    OnPropertyChanged("Renglon");
                }
            }
        }

        public CHICHETotalesDerecha TotalesDerecha
        {
            get { return _totalesDerecha; }
            set 
            {
                // Equality is decided by the string form, so two different objects that format the
                // same are treated as unchanged.
                if (_totalesDerecha.ToString() != value.ToString())
                {
                    _totalesDerecha = value;
                    OnPropertyChanged("TotalesDerecha");
                }
            }
        }

        public decimal Precio
        {
            get { return _precio; }
            set
            {
                if (_precio != value)
                {
                    _precio = value;
                    OnPropertyChanged("Precio");
                }
            }
        }

        public decimal Cobertura
        {
            get { return _cobertura; }
            set
            {
                if (_cobertura != value)
                {
                    _cobertura = value;
                    OnPropertyChanged("Cobertura");
                }
            }
        }
        
        public ObservableCollectionFix VendidasEnAno
        {
            get { return _vendidas; }
            // There is no equality check, so assigning the same collection again still raises a
            // notification.
            set
            {
                _vendidas = value;
                OnPropertyChanged("VendidasEnAno");
                // The stamp has one-second resolution. Two assignments within the same second give
                // the same string, so the second one raises no DepuracionVendidas notification.
                DepuracionVendidas = DateTime.Now.ToString("HH:mm:ss");
            }
        }

        public string DepuracionVendidas
        {
            get { return _depuracionVendidas; }
            set
            {
                if (_depuracionVendidas != value)
                {
                    _depuracionVendidas = value;
                    OnPropertyChanged("DepuracionVendidas");
                }
            }
        }

        public string MensajeIzq
        {
            get { return _mensajeIzq; }
            set
            {
                if (_mensajeIzq != value)
                {
                    _mensajeIzq = value;
                    OnPropertyChanged("MensajeIzq");
                }
            }
        }

        public string MensajeIzqCUIDADO
        {
            get { return _mensajeIzqCUIDADO; }
            set
            {
                if (_mensajeIzqCUIDADO != value)
                {
                    _mensajeIzqCUIDADO = value;
                    OnPropertyChanged("MensajeIzqCUIDADO");
                }
            }
        }

        public string MensajeDer
        {
            get { return _mensajeDer; }
            set
            {
                if (_mensajeDer != value)
                {
                    _mensajeDer = value;
                    OnPropertyChanged("MensajeDer");
                }
            }
        }

        public string MensajeCentral
        {
            get { return _mensajeCentral; }
            set
            {
                if (_mensajeCentral != value)
                {
                    _mensajeCentral = value;
                    OnPropertyChanged("MensajeCentral");
                }
            }
        }

    
    }

    public class ObservableCollectionFix : System.Collections.ObjectModel.ObservableCollection<KeyValuePair<string, double>>
    {
        public void SetElemento(int indice, KeyValuePair<string, double> item)
        {
            this.SetItem(indice, item);
        }

        /// <summary>
        /// Nothing is done when datos is null or its length differs from Count. Only Value is
        /// compared: with [(a,1),(b,2)] and datos [(a,1),(c,3)], only index 1 is replaced. A pair
        /// whose key changes but whose value stays the same is not applied.
        /// </summary>
        public void setNuevosValores(KeyValuePair<string, double>[] datos)
        {
            if (datos != null && this.Count == datos.Length)
            {
                for (int d = 0; d < datos.Length; d++)
                {
                    if (this[d].Value != datos[d].Value)
                        this.SetElemento(d, datos[d]);
                }
            }
        }
    }

}

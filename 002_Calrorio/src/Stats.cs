/*
 * Holds nine package and contact counters for data binding. Each property stores an int that
 * starts at zero and raises PropertyChanged, carrying the property's own name, only when an
 * assigned value differs from the stored one. Bound views therefore refresh only on real changes,
 * and the event fires on whichever thread sets the value.
 */
using System.Windows.Controls;

namespace Calrorio
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand, with the backing field, comparison and event
    /// raise written out for each property.
    /// </summary>
    public class Stats : System.ComponentModel.INotifyPropertyChanged
    {
        // Declare a PropertyChanged event.
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // Create a method that invokes the PropertyChanged event.
        protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // With no subscribers the event field is null and the raise is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        private int m_nNewPackageCount = 0;
        public int NewPackageCount
        {
            get
            {
                return m_nNewPackageCount;
            }
            set
            {
                // Assigning the current value again, such as 5 over 5, sends no notification.
                if (m_nNewPackageCount != value)
                {
                    m_nNewPackageCount = value;
                    // The name string must match the property name exactly, or bindings listening
                    // for that property will not refresh.
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("NewPackageCount"));
                }
            }
        }

        private int m_nFollowUpPackageCount = 0;
        public int FollowUpPackageCount
        {
            get
            {
                return m_nFollowUpPackageCount;
            }
            set
            {
                if (m_nFollowUpPackageCount != value)
                {
                    m_nFollowUpPackageCount = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("FollowUpPackageCount"));
                }
            }
        }

        private int m_nPersonalItemCount = 0;
        public int PersonalItemCount
        {
            get
            {
                return m_nPersonalItemCount;
            }
            set
            {
                if (m_nPersonalItemCount != value)
                {
                    m_nPersonalItemCount = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("PersonalItemCount"));
                }
            }
        }

        private int m_nUnarchivedPackageCount = 0;
        public int UnarchivedPackageCount
        {
            get
            {
                return m_nUnarchivedPackageCount;
            }
            set
            {
                if (m_nUnarchivedPackageCount != value)
                {
                    m_nUnarchivedPackageCount = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("UnarchivedPackageCount"));
                }
            }
        }

        /// <summary>
        /// Stored separately from the other counters; nothing here keeps it equal to any sum of
        /// them.
        /// </summary>
        private int m_nTotalPackageCount = 0;
        public int TotalPackageCount
        {
            get
            {
                return m_nTotalPackageCount;
            }
            set
            {
                if (m_nTotalPackageCount != value)
                {
                    m_nTotalPackageCount = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("TotalPackageCount"));
                }
            }
        }

        private int m_nQueuedPackageCount = 0;
        public int QueuedPackageCount
        {
            get
            {
                return m_nQueuedPackageCount;
            }
            set
            {
                if (m_nQueuedPackageCount != value)
                {
                    m_nQueuedPackageCount = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("QueuedPackageCount"));
                }
            }
        }

        private int m_nLocalPackageCount = 0;
        public int LocalPackageCount
        {
            get
            {
                return m_nLocalPackageCount;
            }
            set
            {
                if (m_nLocalPackageCount != value)
                {
                    m_nLocalPackageCount = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("LocalPackageCount"));
                }
            }
        }

        /// <summary>
        /// Kept independently like the rest; setting one counter never raises a change event for
        /// another.
        /// </summary>
        private int m_nTotalOnlinePackageCount = 0;
        public int TotalOnlinePackageCount
        {
            get
            {
                return m_nTotalOnlinePackageCount;
            }
            set
            {
                if (m_nTotalOnlinePackageCount != value)
                {
                    m_nTotalOnlinePackageCount = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("TotalOnlinePackageCount"));
                }
            }
        }

        private int m_nContactCount = 0;
        public int ContactCount
        {
            get
            {
                return m_nContactCount;
            }
            set
            {
                if (m_nContactCount != value)
                {
                    m_nContactCount = value;
                    // As with every counter, the event carries only this property's name, so
                    // listeners refresh just this value.
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("ContactCount"));
                }
            }
        }

    }
}

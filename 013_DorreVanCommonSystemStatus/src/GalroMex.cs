using System;
using System.ComponentModel;
using DorreVan.Common.Content;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.SystemStatus
{
    /// <summary>
    /// The gadget behind the PC Tune-Up page: the tune-up tasks of TuneUpStates.xml.
    /// </summary>
    public class GalroMex : INotifyPropertyChanged
    {
        /// <summary>
        /// the tune-up content, loaded on demand.
        /// </summary>
        private CategoryCollection m_col = null;

        private bool readyToBind = false;

        // INotifyPropertyChanged notification
        public event PropertyChangedEventHandler PropertyChanged;

        public GalroMex()
        {
            ReadyToBind = true;
        }

        public bool ReadyToBind
        {
            get { return readyToBind; }
            set
            {
                if (readyToBind != value)
                {
                    readyToBind = value;
                    NotifyPropertyChanged("ReadyToBind");
                }
            }
        }

        /// <summary>
        /// This method gets the tune-up content: the gadget has one state, the first category of TuneUpStates.xml.
        /// </summary>
        /// <returns>the content, null when there is none.</returns>
        public ContentCategory GetAssociatedContent()
        {
            if (m_col == null)
            {
                try
                {
                    m_col = CategoryCollection.Load("TuneUpStates.xml");
                }
                catch (Exception e)
                {
                    if (Log.HandleException(e, GetType()))
                        throw;
                    return null;
                }
            }
            return CategoryCollection.GetCategoryFromColl(m_col, 0);
        }

        // handle notifying the bindings in the UI that we have changed.
        private void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}

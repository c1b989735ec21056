/*
 * Holds a primary and an alternate URI string as a plain pair. The constructor sets both to empty
 * strings, so neither property reads as null until assigned.
 */
using DorreVan.Common.Utility;

namespace DorreVan.EC.ECLibrary
{
    internal class ECFeedPair
    {
        #region members
        private string _priURI;
        private string _altURI;
        #endregion


        public ECFeedPair()
        {
            _priURI = "";
            _altURI = "";
        }

        #region properties
        public string PriURI
        {
            get { return _priURI; }
            set { _priURI = value; }
        }

        public string AltURI
        {
            get { return _altURI; }
            set { _altURI = value; }
        }
        #endregion
    }
}

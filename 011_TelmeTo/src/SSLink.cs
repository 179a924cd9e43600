/*
 * Wraps a single URL string, set once through the constructor and kept in a private property.
 */
using System.Xml.Serialization;

namespace TelmeTo
{
    class SSLink
    {
        string _m_strURL;
        string URL
        {
            get { return _m_strURL; }
            set { _m_strURL = value; }
        }

        public SSLink(string strURL)
        {
            URL = strURL;
        }
    }
}

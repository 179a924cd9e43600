/*
 * Wraps one XmlNode and treats its direct child elements as named fields, which are read as text,
 * numbers, booleans or dates and written back by name. A node comes from the caller or is
 * deep-cloned from an XML file's root element. Single-value setters overwrite the first child with
 * a matching name. List setters add one child per distinct value, and GetElementValueAsArrayList
 * reads such repeated names back.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

namespace TelmeTo
{
    public class SSNode
    {
        /// <summary>
        /// Only the wrapping constructor can leave this null, and the setters assume it is not.
        /// </summary>
        protected XmlNode m_node;

        public XmlNode RootNode
        {
            get { return m_node; }
        }

        // Wraps an existing node
        public SSNode(XmlNode node)
        {
            m_node = node;
        }

        //  Gets the wrapped node
        public XmlNode GetNode()
        {
            return m_node;
        }

        // Loads the node from an XML file
        public SSNode(string strXMLFilePath)
        {
            // A missing file or any load failure leaves an empty SSNode element owned by this
            // document, so setters can still add children to it.
            XmlDocument xmlDoc = new System.Xml.XmlDocument();
            try
            {
                // Ensure XML doc exists before reading it.
                if (System.IO.File.Exists(strXMLFilePath))
                {
                    xmlDoc.Load(strXMLFilePath);
                    // Clone the root element, whether or not an XML declaration precedes it.
                    m_node = xmlDoc.DocumentElement.Clone();
                }
                else
                    m_node = xmlDoc.CreateElement("SSNode");
            }
            catch (Exception)
            {
                m_node = xmlDoc.CreateElement("SSNode");
            }
        }

        public bool IsNull()
        {
            if (m_node == null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns null rather than an empty wrapper when no direct child matches.
        /// </summary>
        public SSNode GetSSNode(string strElement)
        {
            XmlNode node = GetElementNode(strElement);
            if (node != null)
                return new SSNode(node);

            return null;
        }

        public XmlNode GetElementNode(string strElement)
        {
            if (m_node == null)
                return null;

            // Only direct children are searched, and the first exact match on the qualified name
            // wins.
            for (int i = 0; i < m_node.ChildNodes.Count; i++)
            {
                if (m_node.ChildNodes.Item(i).Name == strElement)
                {
                    return m_node.ChildNodes.Item(i);

                }
            }
            return null;
        }

        public ArrayList GetElementValueAsArrayList(string strElement)
        {
            ArrayList values = new ArrayList();
            if (m_node == null)
                return values;

            // Matching children contribute their text in document order. For example, children
            // tag=a, x=1 and tag=b yield [a, b].
            for (int i = 0; i < m_node.ChildNodes.Count; i++)
            {
                if (m_node.ChildNodes.Item(i).Name == strElement)
                {
                    values.Add(m_node.ChildNodes.Item(i).InnerText);

                }
            }
            return values;
        }

        public string GetElementValue(string strElement)
        {
            if (m_node == null)
                return "";

            for (int i = 0; i < m_node.ChildNodes.Count; i++)
            {
                XmlNode x = m_node.ChildNodes.Item(i);

                if (x != null && x.Name == strElement)
                {
                    return x.InnerText;
                }
            }
            // A missing element and an element with no text both return an empty string, which the
            // typed getters map to their defaults.
            return "";
        }

        public long GetElementValueAsLong(string strElement)
        {
            // Any parse failure, including overflow, is swallowed and reported as 0.
            try
            {
                string strValue = GetElementValue(strElement);
                if (strValue.Length == 0)
                    return 0;
                return long.Parse(strValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public int GetElementValueAsInt(string strElement)
        {
            string strValue = GetElementValue(strElement);
            if (strValue.Length == 0)
                return 0;
            // Unlike the long variant, malformed text throws here. Only an absent or empty element
            // yields 0.
            return int.Parse(strValue);
        }

        public bool GetElementValueAsBool(string strElement)
        {
            string strValue = GetElementValue(strElement);
            if (strValue.Length == 0)
                return false;
            return bool.Parse(strValue);
        }

        public double GetElementValueAsDouble(string strElement)
        {
            string strValue = GetElementValue(strElement);
            if (strValue.Length == 0)
                return 0;
            // Parsing follows the current culture, so text such as 1,5 reads differently across
            // locales.
            return double.Parse(strValue);
        }

        public DateTime GetElementValueAsDate(string strElement)
        {
            string strValue = GetElementValue(strElement);
            DateTime dt = new DateTime();
            if (strValue.Length == 0)
                return dt;
            // Uses the invariant culture. A failed TryParse sets dt to DateTime.MinValue, the same
            // value returned for a missing element.
            DateTime.TryParse(strValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
            return dt;
        }

        public void SetElementValue(string strElement, object objValue)
        {
            if (objValue == null)
                return;

            // Check if element already exists.
            for (int i = 0; i < m_node.ChildNodes.Count; i++)
            {
                // Assigning InnerText replaces any child elements the match had with plain text.
                if (m_node.ChildNodes.Item(i).Name == strElement)
                {
                    // Alter the existing value
                    m_node.ChildNodes.Item(i).InnerText = objValue.ToString();
                    return;
                }
            }

            // Element doesn't exist, so make it
            XmlNode n = m_node.OwnerDocument.CreateElement(strElement);
            n.InnerText = objValue.ToString();
            // With no children, Item(-1) is null, so InsertAfter inserts at the start and the new
            // element still ends up last.
            m_node.InsertAfter(n, m_node.ChildNodes.Item(m_node.ChildNodes.Count - 1));
        }

        public void SetElementValue(string strElement, ArrayList List)
        {
            // The foreach casts each item, so every entry must be a string.
            foreach (string str in List)
            {
                SetArrayListElementValue(strElement, str);
            }
        }

        public void SetArrayListElementValue(string strElement, object objValue)
        {
            // Check if element already exists.
            for (int i = 0; i < m_node.ChildNodes.Count; i++)
            {
                // Deduplicates on name plus text. With a child tag=a, adding a changes nothing,
                // while adding b appends a second tag element.
                if (m_node.ChildNodes.Item(i).Name == strElement && m_node.ChildNodes.Item(i).InnerText == objValue.ToString())
                {
                    // Metadata already exists.
                    return;
                }
            }

            // Element doesn't exist, so make it
            XmlNode n = m_node.OwnerDocument.CreateElement(strElement);
            n.InnerText = objValue.ToString();
            m_node.InsertAfter(n, m_node.ChildNodes.Item(m_node.ChildNodes.Count - 1));
        }

        public void WriteTo(XmlWriter writer)
        {
            m_node.WriteTo(writer);
        }

        public void ReadFrom(XmlReader reader)
        {
            // The reader's current element becomes this node's only content, so reading back a
            // root written by WriteTo nests it one level deeper.
            m_node.InnerXml = reader.ReadOuterXml();
        }
    }
}

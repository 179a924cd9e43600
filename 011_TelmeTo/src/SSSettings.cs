/*
 * Keeps one XDocument per file in memory. Every read and write goes through that tree under one
 * lock, and Save writes the whole tree back. SaveSetting creates missing groups and settings and
 * stores values as invariant-culture text. The typed getters parse that text back and return the
 * caller's default when the text is missing or cannot be parsed, except GetSettingDate, which
 * returns DateTime.MinValue. With auto-save on, SaveSetting and RemoveGroup rewrite the file after
 * each change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TelmeTo
{
    /// <summary>
    /// Settings kept in an XML file, in named groups (an installation, a user's e-mail, ...):
    /// &lt;Settings ID="..."&gt;&lt;Group Name="g"&gt;&lt;Setting Name="s"&gt;value&lt;/Setting&gt;&lt;/Group&gt;&lt;/Settings&gt;.
    /// Every change is written to the file at once. A file that is missing or cannot be read starts
    /// empty with a new ID, and NewID tells the caller so.
    /// </summary>
    public class SSSettings
    {
        /// <summary>
        /// Target of every Save; it is not written until the first save, even when the constructor
        /// starts a new document.
        /// </summary>
        private readonly string m_strFilePath;
        private readonly bool m_bAutoSave;
        /// <summary>
        /// Always holds a root with a non-empty ID attribute once the constructor returns.
        /// </summary>
        private readonly XDocument m_doc;
        private readonly object lockobject = new object();

        /// <summary>
        /// An unreadable or malformed file is swallowed by the catch and treated the same as a
        /// missing one.
        /// </summary>
        public SSSettings(string strFilePath, string strRootName, bool bAutoSave)
        {
            m_strFilePath = strFilePath;
            m_bAutoSave = bAutoSave;
            try
            {
                if (File.Exists(strFilePath))
                    m_doc = XDocument.Load(strFilePath);
            }
            catch (Exception)
            {
                m_doc = null;
            }
            // A loaded file is discarded when its root name differs, e.g. root "Config" when
            // "Settings" is asked for, or when its ID is missing or empty. Its groups are lost
            // once the new document is saved over it.
            if (m_doc == null || m_doc.Root == null || m_doc.Root.Name.LocalName != strRootName || string.IsNullOrEmpty((string)m_doc.Root.Attribute("ID")))
            {
                m_doc = new XDocument(new XElement(strRootName, new XAttribute("ID", Guid.NewGuid().ToString())));
                NewID = true;
            }
        }

        /// <summary>True when the file did not hold settings, so they started empty under a new ID.</summary>
        public bool NewID { get; private set; }

        public string ID
        {
            get { return (string)m_doc.Root.Attribute("ID"); }
        }

        private XElement FindGroup(string strGroup)
        {
            return m_doc.Root.Elements("Group").FirstOrDefault(g => (string)g.Attribute("Name") == strGroup);
        }

        private XElement FindSetting(string strGroup, string strSetting)
        {
            XElement group = FindGroup(strGroup);
            return group == null ? null : group.Elements("Setting").FirstOrDefault(s => (string)s.Attribute("Name") == strSetting);
        }

        public void SaveSetting(string strGroup, string strSetting, object objValue)
        {
            lock (lockobject)
            {
                // Conversion uses the invariant culture, so 1.5 is stored as "1.5" on any machine,
                // and true as "True"; null is stored as "".
                string strValue = objValue == null ? "" : Convert.ToString(objValue, CultureInfo.InvariantCulture);
                // DateTime values use the round-trip "o" format, which keeps the Kind that
                // GetSettingDate restores with RoundtripKind.
                if (objValue is DateTime) strValue = ((DateTime)objValue).ToString("o", CultureInfo.InvariantCulture);
                XElement group = FindGroup(strGroup);
                // A group is created the first time one of its settings is saved.
                if (group == null)
                {
                    group = new XElement("Group", new XAttribute("Name", strGroup));
                    m_doc.Root.Add(group);
                }
                // Only the first setting with this name is updated; any later duplicates in the
                // file stay as they are.
                XElement setting = group.Elements("Setting").FirstOrDefault(s => (string)s.Attribute("Name") == strSetting);
                if (setting == null)
                {
                    setting = new XElement("Setting", new XAttribute("Name", strSetting));
                    group.Add(setting);
                }
                setting.Value = strValue;
                if (m_bAutoSave) Save();
            }
        }

        public string GetSetting(string strGroup, string strSetting, string strDefault)
        {
            lock (lockobject)
            {
                XElement setting = FindSetting(strGroup, strSetting);
                // A missing setting gives strDefault, while a setting that is present but empty
                // gives "".
                return setting == null ? strDefault : setting.Value;
            }
        }

        public bool GetSettingBool(string strGroup, string strSetting, bool bDefault = false)
        {
            bool bValue;
            // A missing setting arrives as null and fails TryParse, like any text other than
            // "true" or "false" in any letter case, so bDefault is returned.
            return bool.TryParse(GetSetting(strGroup, strSetting, null), out bValue) ? bValue : bDefault;
        }

        public int GetSettingInt(string strGroup, string strSetting, int nDefault)
        {
            int nValue;
            // NumberStyles.Integer allows only sign and surrounding white space, so "12" gives 12
            // while "1,000" gives nDefault.
            return int.TryParse(GetSetting(strGroup, strSetting, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue) ? nValue : nDefault;
        }

        public long GetSettingLong(string strGroup, string strSetting, long nDefault)
        {
            long nValue;
            return long.TryParse(GetSetting(strGroup, strSetting, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue) ? nValue : nDefault;
        }

        public double GetSettingDouble(string strGroup, string strSetting, double dDefault)
        {
            double dValue;
            // NumberStyles.Float accepts a decimal point and an exponent, so "1e3" gives 1000, but
            // thousands separators give dDefault.
            return double.TryParse(GetSetting(strGroup, strSetting, null), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) ? dValue : dDefault;
        }

        /// <summary>DateTime.MinValue when the setting is missing or not a date.</summary>
        public DateTime GetSettingDate(string strGroup, string strSetting)
        {
            DateTime dt;
            return DateTime.TryParse(GetSetting(strGroup, strSetting, null), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dt) ? dt : DateTime.MinValue;
        }

        public List<string> GetGroups()
        {
            lock (lockobject)
            {
                // A group without a Name attribute shows up as a null entry.
                return m_doc.Root.Elements("Group").Select(g => (string)g.Attribute("Name")).ToList();
            }
        }

        public void RemoveGroup(string strGroup)
        {
            lock (lockobject)
            {
                XElement group = FindGroup(strGroup);
                // A missing group changes nothing and triggers no save.
                if (group == null) return;
                group.Remove();
                if (m_bAutoSave) Save();
            }
        }

        public void Save()
        {
            lock (lockobject)
            {
                string strDir = Path.GetDirectoryName(m_strFilePath);
                // The folder is created when needed; a bare file name with no directory part skips
                // this step.
                if (!string.IsNullOrEmpty(strDir)) Directory.CreateDirectory(strDir);
                // The whole file is overwritten with the current tree.
                m_doc.Save(m_strFilePath);
            }
        }
    }
}

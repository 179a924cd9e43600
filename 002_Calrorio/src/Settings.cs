using System;
using System.Xml;
using System.Security.Cryptography; 
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Automation;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;

/// <summary>
/// Keeps one XML settings document in memory and writes it back to its file after each change.
/// Every public call holds a named system-wide mutex, so processes using the same file name take
/// turns.
/// </summary>
public class Settings
{
    private XmlDocument m_xmlDocument;
    private string m_strXMLFileName;
    /// <summary>
    /// The global mutex prefix for Mitaren
    /// </summary>
    private const string m_sMutexName = "ES_SETTINGS_XML_MUTEX_";
    /// <summary>
    /// The name of this particular settings file (derived from file name).
    /// </summary>
    private string m_sFileTitle;
    /// <summary>
    /// Our mutex
    /// </summary>
    Mutex settingsMutex = null;
    /// <summary>
    /// The number of times to try a save or load if an IO error occurs due to another
    /// application using file.
    /// </summary>
    const int MAX_IO_FAILURE_RETRY = 5;

    public Settings( string strXMLFileName ) 
    {
        m_xmlDocument = new XmlDocument();
        m_strXMLFileName = strXMLFileName;
        m_sFileTitle = System.IO.Path.GetFileName( strXMLFileName ).ToUpper();
        // The mutex is not owned at creation; each method takes it with WaitForMutex and releases
        // it in finally. A thread that already owns it can wait again, which the nested calls
        // GetSettingBool -> GetSetting -> SaveSetting rely on, with one release per wait.
        settingsMutex = new Mutex(false, m_sMutexName + m_sFileTitle);
        LoadXMLFile( strXMLFileName );
    }

    private void LoadXMLFile( string strXMLFileName )
    {
        WaitForMutex( settingsMutex );

        try
        {
            // Iterate load more than once because another process may be saving while this instance is loading.
            int nRetryCount = MAX_IO_FAILURE_RETRY;
            bool bNeedToCreateFile = true;
            // A missing file stops at once. An IOException is retried after 50 ms, and any other
            // failure, such as unparsable XML, also stops. Only a successful load skips creating
            // the file.
            while( true )
            {
                try
                {
                    m_xmlDocument.Load( strXMLFileName );
                    bNeedToCreateFile = false;
                    break;
                }
                catch( System.IO.FileNotFoundException )
                {
                    break;
                }
                catch( System.IO.IOException )
                {
                    // The count starts at 5, so there are six load attempts and five 50 ms pauses
                    // before giving up.
                    if( nRetryCount-- > 0 )
                        System.Threading.Thread.Sleep( 50 );
                    else
                        break;
                }
                catch
                {
                    break;
                }
            }

            // Reached when the file was missing or could not be loaded. An empty Settings root is
            // saved so later loads find a file.
            if( bNeedToCreateFile )
            {
                // Create a docuement
                XmlNode root = m_xmlDocument.CreateElement( "Settings" );
                m_xmlDocument.AppendChild( root );
                m_xmlDocument.Save( m_strXMLFileName );
            }
        }
        catch
        {
            throw;
        }
        finally
        {
            settingsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Removes a setting from the document.
    /// </summary>
    /// <param name="strSetting">The name of the setting to remove (i.e. "PageTitle").</param>
    /// <param name="strGroup">The parent name to search for to remove the setting from 
    /// (i.e. "General" or "TestControl/Column").</param>
    public bool RemoveSetting( string strGroup, string strSetting )
    {
        WaitForMutex( settingsMutex );

        try
        {
            // strGroup is an XPath relative to the root, e.g. "TestControl/Column". An invalid
            // expression throws, and finally still releases the mutex.
            XmlNode groupNode = m_xmlDocument.DocumentElement.SelectSingleNode( strGroup );
            if( groupNode == null )
                return false;

            foreach( XmlNode settingNode in groupNode.ChildNodes )
            {
                // Names match case-insensitively and only the first match is removed. Returning
                // straight after RemoveChild keeps the loop from going on over a changed child
                // list.
                if( settingNode.Name.ToLower() == strSetting.ToLower() )
                {
                    groupNode.RemoveChild( settingNode );
                    SaveWithRetry();
                    return true;
                }
            }
            return false;
        }
        catch
        {
            throw;
        }
        finally
        {
            settingsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Gets the value of the setting at the given index.
    /// </summary>
    /// <param name="strSetting">The name of the setting to retrieve value.</param>
    /// <param name="nIndex">The zero-based node position.</param>
    public void GetSetting( string strGroup, int nIndex, ref string strSetting, ref string strValue )
    {
        WaitForMutex( settingsMutex );

        try
        {
            XmlNode parentNode = m_xmlDocument.DocumentElement.SelectSingleNode( strGroup );
            if( parentNode == null )
                return;

            // An index outside 0..count-1 gives a null node, so the next line throws. If the group
            // is missing, both ref values are left as passed in.
            XmlNode node = parentNode.ChildNodes[ nIndex ];
            strSetting = node.Name;
            strValue = node.InnerText;
        }
        catch
        {
            throw;
        }
        finally
        {
            settingsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// The the number of child nodes a particular section (strGroup).
    /// </summary>
    /// <param name="strGroup">The group of settings.</param>
    public int GetSettingCount( string strGroup )
    {
        WaitForMutex( settingsMutex );

        try
        {
            XmlNode parentNode = m_xmlDocument.DocumentElement.SelectSingleNode( strGroup );
            if( parentNode == null )
                return 0;

            // Counts all child nodes, including comments or text, not only elements.
            return parentNode.ChildNodes.Count;
        }
        catch
        {
            throw;
        }
        finally
        {
            settingsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Retrieves a setting from the XML document as a string.
    /// </summary>
    /// <param name="strSetting">The name of the setting to retrieve (ie "PageTitle").</param>
    /// <param name="strGroup">The parent node (ie "CMNSiteOptions/General").</param>
    /// <param name="strDefault">The value to save and return if the setting was not found.</param>
    /// <returns>The setting value as a string.</returns>
    public string GetSetting( string strGroup, string strSetting, string strDefault )
    {
        WaitForMutex( settingsMutex );

        try
        {
            XmlNode parentNode = m_xmlDocument.DocumentElement.SelectSingleNode( strGroup );
            if( parentNode == null )
                return strDefault;

            foreach( XmlNode childNode in parentNode.ChildNodes )
            {
                if( childNode.Name.ToLower() == strSetting.ToLower() )
                {
                    return childNode.InnerText;
                }
            }

            // A missing setting is written with the default, so the first read adds it to the
            // file.
            SaveSetting( strGroup, strSetting, strDefault );
            return strDefault;
        }
        catch
        {
            throw;
        }
        finally
        {
            settingsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Saves a setting to the document.
    /// </summary>
    /// <param name="strSetting">The name of the setting to store [Any format].</param>
    /// <param name="strGroup">The parent name to store the setting to.</param>
    public void SaveSetting( string strGroup, string strSetting, object objValue )
    {
        WaitForMutex( settingsMutex );

        try
        {
            XmlElement documentElement = m_xmlDocument.DocumentElement;

            XmlNode parentNode = documentElement.SelectSingleNode( strGroup );
            if( parentNode == null )
            {
                // Only a single-level group can be created here. A path such as "A/B" is not a
                // valid element name, and CreateElement throws.
                XmlElement parentElement = m_xmlDocument.CreateElement( strGroup );
                parentNode = documentElement.AppendChild( parentElement );
            }

            XmlNode node = null;
            try
            {
                // This XPath lookup is case-sensitive, while the reads compare case-insensitively,
                // so a name that differs only in case gets a second element. A name that fails to
                // parse is treated as not found.
                node = parentNode.SelectSingleNode( strSetting );
            }
            catch 
            {
                // supress xPath parse exception - a '_' in a node name makes it crash!!
            }

            if( node != null ) // Was found above
            {
                // Convert.ToString writes null as empty text.
                node.InnerText = Convert.ToString( objValue );
            }
            else
            {
                XmlElement e = m_xmlDocument.CreateElement( strSetting );
                // A new element calls ToString on the value, so it must not be null here.
                e.InnerText = objValue.ToString();
                parentNode.AppendChild( e );
            }

            // Save setting to document
            System.IO.File.SetAttributes( m_strXMLFileName, System.IO.FileAttributes.Normal ); // Remove read only attribute.
            // The read-only attribute is cleared before saving so a read-only file does not fail
            // every retry.
            SaveWithRetry();

        }
        catch
        {
            throw;
        }
        finally
        {
            settingsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Retrieves a setting from the XML document as a boolean.
    /// </summary>
    /// <param name="strSetting">The name of the setting to retrieve (ie "PageTitle").</param>
    /// <param name="strGroup">The parent node (ie "CMNSiteOptions/General").</param>
    /// <param name="bDefault">The value to save and return if the setting was not found.</param>
    /// <returns>The setting value as a boolean.</returns>
    public bool GetSettingBool( string strGroup, string strSetting )
    {
        return GetSettingBool( strGroup, strSetting, false );
    }
    public bool GetSettingBool( string strGroup, string strSetting, bool bDefault )
    {
        WaitForMutex( settingsMutex );

        try
        {
            // The default is stored as "True" or "False". Only "true" in any case reads as true;
            // "1" or "yes" read as false, not as the default.
            string strValue = GetSetting( strGroup, strSetting, bDefault.ToString() );
            try 
            {
                if (strValue.ToLower() == "true")
                    return true;
                else
                    return false;
            }
            catch( Exception )
            {
                return bDefault; // Error parsing
            }
        }
        catch
        {
            throw;
        }
        finally
        {
            settingsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Retrieves a setting from the XML document as an integer.
    /// </summary>
    /// <param name="strSetting">The name of the setting to retrieve (ie "Top").</param>
    /// <param name="strGroup">The parent node (ie "CMNSIteOptions/Position").</param>
    /// <returns>The setting value as a integer.</returns>
    public int GetSettingInt( string strGroup, string strSetting, int nDefault )
    {
        WaitForMutex( settingsMutex );

        try
        {
            string strValue = GetSetting( strGroup, strSetting, nDefault.ToString() );

            // Text that is not numeric or is outside the int range returns the default but stays
            // in the file, e.g. "abc" -> nDefault.
            try { return int.Parse( strValue ); }
            catch( Exception ) { return nDefault; } // Error parsing

        }
        catch
        {
            throw;
        }
        finally
        {
            settingsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Retrieves a setting from the XML document as a float.
    /// </summary>
    /// <param name="strSetting">The name of the setting to retrieve (ie "Days").</param>
    /// <param name="strGroup">The parent node (ie "Testcontrol/EmailDistro/ChinaCronJob").</param>
    /// <returns>The setting value as a float.</returns>
    public float GetSettingFloat( string strGroup, string strSetting, float fDefault )
    {
        WaitForMutex( settingsMutex );

        try
        {
            // The default is written and parsed with the current culture, so "1,5" saved under a
            // comma-decimal culture does not parse under a dot-decimal one and gives the default.
            string strValue = GetSetting( strGroup, strSetting, fDefault.ToString() );

            try { return float.Parse( strValue ); }
            catch( Exception ) { return fDefault; } // Error parsing
        }
        catch
        {
            throw;
        }
        finally
        {
            settingsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Updates an existing setting.
    /// </summary>
    /// <param name="strGroup">The id of the group (row or column) to update.
    ///  (i.e.'TestControl/Row_3') or ('TestControl/Column')</param>
    /// <param name="strRowID">The name of the actual row ID for which to update ("Row_3").</param>
    /// <param name="strRowName">The name of the child node to update ("Username".</param>
    /// <param name="strNewValue">The value to set the node to.</param>
    public void UpdateSetting( string strGroup, string strRowID, string strRowName, string strNewValue )
    {
        WaitForMutex( settingsMutex );

        try
        {
            // "//" matches elements at any depth, not only under the given path. Each match's
            // first child holds the row id, so a matched element with no children throws. The file
            // is saved even if nothing matched.
            XmlNodeList nodelist = m_xmlDocument.DocumentElement.SelectNodes( "//" + strGroup );
            foreach( XmlNode node in nodelist )
            {
                if( node.FirstChild.InnerText == strRowID )
                {
                    foreach( XmlNode n in node.ChildNodes )
                    {
                        if( n.Name == strRowName )
                            n.InnerText = strNewValue;
                    }
                }
            }

            SaveWithRetry();
        }
        catch
        {
            throw;
        }
        finally
        {
            settingsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Saves the document as a new file name.
    /// </summary>
    /// <param name="sNewFilename">The full path to the new file name.</param>
    public void SaveAs( string sNewFilename )
    {
        WaitForMutex( settingsMutex );
        try
        {
            // Only this file's mutex is held. The stored file name does not change, so later saves
            // still go to the original path.
            SaveWithRetry( sNewFilename );
        }
        finally
        {
            settingsMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Attempts to save to the document file path. If an exception if thrown, the operation
    /// will retry up to a number of times before throwing the exception.
    /// </summary>
    private void SaveWithRetry()
    {
        SaveWithRetry( m_strXMLFileName );
    }
    /// <summary>
    /// Attemps to save to the specified file. If an exception is thrown, the operation
    /// will retry up to a number of times before throwing the exception.
    /// </summary>
    /// <param name="sFilename">The full path to the file to save to.</param>
    private void SaveWithRetry( string sFilename )
    {
        // Six attempts with 50 ms between them; the last failure is rethrown to the caller.
        int nRetryCount = MAX_IO_FAILURE_RETRY;
        while( true )
        {
            try
            {
                m_xmlDocument.Save( sFilename );
                break; // Success!
            }
            catch
            {
                if( nRetryCount-- > 0 )
                    System.Threading.Thread.Sleep( 50 );
                else
                    throw; // failed too many times, throw exception.
            }
        }
    }

    /// <summary>
    /// A silly algorithm to force waiting for the mutex (in case another app fails to release).
    /// </summary>
    /// <param name="m">The mutex to wait for.</param>
    private static void WaitForMutex( Mutex m )
    {
        // WaitOne blocks with no timeout. An abandoned mutex, left by an owner that exited without
        // releasing, raises AbandonedMutexException; ownership is then already granted, so the
        // loop pauses 100 ms and ends without waiting again.
        bool bWaitForMutex = true;
        while( bWaitForMutex )
        {
            try
            {
                bWaitForMutex = false;
                m.WaitOne();
            }
            catch( AbandonedMutexException )
            {
                // ownership was granted along with the exception, so do not wait again
                System.Threading.Thread.Sleep( 100 );
                bWaitForMutex = false;
            }
        }
    }
}

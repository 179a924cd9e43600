/*
 * Creates, deletes and checks Windows .lnk shortcut files through the Windows Script Host shell
 * object. Folders are resolved by the special-folder names "Desktop", "Startup" and "StartMenu".
 * The creation overloads fill in defaults and all end in the seven-argument CreateShortcut. That
 * method builds "folder\name.lnk", sets target, arguments, description and icon, then saves.
 * Deletion joins folder and name the same way.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

public class Shortcut
{
    /// <summary>
    /// Shared by every method; CreateShortcut and DoesShortcutExist replace it with a new instance
    /// before using it.
    /// </summary>
    static IWshRuntimeLibrary.WshShellClass WshShell = new IWshRuntimeLibrary.WshShellClass();

    public Shortcut()
    {
    }

    public static void DeleteDesktopShortcut( string strName )
    {
        object Desktop = "Desktop";
        // For strName "Calc" this deletes "<Desktop folder>\Calc.lnk".
        File.Delete( WshShell.SpecialFolders.Item( ref Desktop ) + "\\" + strName + ".lnk" );
    }

    public static void DeleteStartupMenuShortcut( string strName )
    {
        object StartUp = "Startup";
        File.Delete( WshShell.SpecialFolders.Item( ref StartUp ) + "\\" + strName + ".lnk" );
    }

    public static void CreateDesktopFolderShortcut( string strName, string strPath, string strDescription, string strIconPath )
    {
        // An empty file name makes CreateShortcut point the shortcut at the folder strPath itself.
        CreateDesktopShortcut( strName, strPath, strDescription, "", strIconPath );
    }

    public static void CreateDesktopShortcut( string strName, string strPath, string strDescription, string strFileName )
    {
        // The shortcut name doubles as the icon location.
        CreateDesktopShortcut( strName, strPath, strDescription, strFileName, strName );
    }

    public static void CreateDesktopShortcut( string strName, string strPath, string strDescription, string strFileName, string strIconPath )
    {
        object Desktop = "Desktop";
        string strDestPath = WshShell.SpecialFolders.Item( ref Desktop ).ToString();
        CreateShortcut( strName, strPath, strDestPath, strDescription, strFileName, strIconPath, "" );
    }

    public static void CreateStartupMenuShortcut( string strName, string strPath, string strDescription, string strFileName )
    {
        // Uses the shortcut name as icon location and passes no arguments.
        CreateStartupMenuShortcut( strName, strPath, strDescription, strFileName, strName, "" );
    }

    public static string StartupMenuPathForUserDisplay()
    {
        object Startup = "Startup";
        return WshShell.SpecialFolders.Item( ref Startup ).ToString();
    }

    public static void CreateStartupMenuShortcut( string strName, string strPath, string strDescription, string strFileName, string strIconName, string strArguments )
    {
        object Startup = "Startup";
        string strStartUpPath = WshShell.SpecialFolders.Item( ref Startup ).ToString();
        CreateShortcut( strName, strPath, strStartUpPath, strDescription, strFileName, strIconName, strArguments );
    }

    public static string GetStartMenuPath( string strDirectory )
    {
        object Startup = "StartMenu";
        // strDirectory is appended with no separator, so it must begin with a backslash, e.g.
        // "\Programs".
        return WshShell.SpecialFolders.Item( ref Startup ) + strDirectory;
    }

    public static void CreateShortcut( string strName, string strPath, string strShortCutPath, string strFileName, string strDescription )
    {
        CreateShortcut( strName, strPath, strShortCutPath, strDescription, strFileName, strName, "" );
    }

    public static void CreateShortcut( string strName, string strPath, string strShortCutPath, string strDescription, string strFileName, string strIconPath, string strArguments )
    {
        try
        {
            WshShell = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.IWshShortcut s = ( IWshRuntimeLibrary.IWshShortcut ) WshShell.CreateShortcut( strShortCutPath + "\\" + strName + ".lnk" );

            // With strPath "C:\Tools" and strFileName "app.exe", the target becomes
            // "C:\Tools\app.exe"; an empty file name targets strPath alone.
            if( strFileName.Length > 0 )
                s.TargetPath = strPath + "\\" + strFileName;
            else
                s.TargetPath = strPath;

            s.Arguments = strArguments;
            s.Description = strDescription;
            s.IconLocation = strIconPath;
            s.Save();
        }
        catch( Exception ex )
        {
            // Any exception ends here; the message is read but not returned, so callers see the
            // method complete normally whether or not the file was saved.
            String str = ex.Message;
        }
    }

    public static bool DoesShortcutExist( string strName )
    {
        WshShell = new IWshRuntimeLibrary.WshShellClass();
        object oDesktop = "Desktop";
        // strName is checked as given, without adding ".lnk", so callers must include the
        // extension.
        if( File.Exists( WshShell.SpecialFolders.Item( ref oDesktop ) + "\\" + strName ) == true )
        {
            return true;
        }

        return false;
    }
}

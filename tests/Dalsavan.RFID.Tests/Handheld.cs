using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The registry folder, the environment, the current folder and the coredll stand-in's state are
// shared by the whole process.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Dalsavan.RFID.Tests
{
    /// <summary>
    /// The handheld that the tests run on: Mono's registry in a fresh temporary folder, and a
    /// temporary current folder, where "\Windows\rfid.dll" is a plain file name. The coredll
    /// stand-in has loaded RFD1 (reader on COM3), RFD2 (COM5) and RFD3 (no reader).
    /// </summary>
    internal static class Handheld
    {
        private const string SettingsKey = "SOFTWARE\\DalsavanMiritix\\";

        static Handheld()
        {
            string folder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
            Directory.CreateDirectory( folder );
            // Mono reads MONO_REGISTRY_PATH once, at the first registry use.
            Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", Path.Combine( folder, "registry" ) );
            Directory.SetCurrentDirectory( folder );
            File.WriteAllText( "\\Windows\\rfid.dll", string.Empty );
            Environment.SetEnvironmentVariable( "COREDLL_DEVICES", "RFD1=3,RFD2=5,RFD3" );
        }

        /// <summary>
        /// Replaces the settings key with these name and value pairs; an int is stored as a DWORD.
        /// </summary>
        public static void Reader( string key, params object[] namesAndValues )
        {
            Registry.LocalMachine.DeleteSubKeyTree( SettingsKey + key, false );
            using ( RegistryKey root = Registry.LocalMachine.CreateSubKey( SettingsKey + key ) )
            {
                for ( int i = 0; i < namesAndValues.Length; i += 2 )
                    root.SetValue( ( string )namesAndValues[i], namesAndValues[i + 1] );
            }
        }

        public static void Without( string key, string name )
        {
            using ( RegistryKey root = Registry.LocalMachine.OpenSubKey( SettingsKey + key, true ) )
                root.DeleteValue( name );
        }

        public static void AssertCode( RFIDDriverMessages expected, Action action )
        {
            Assert.Equal( expected, Assert.Throws<RFIDDriverException>( action ).RFIDDriverMessage );
        }

        public static void AssertCode( RFIDDriverMessages expected, Func<object> getter )
        {
            Assert.Equal( expected, Assert.Throws<RFIDDriverException>( getter ).RFIDDriverMessage );
        }
    }
}

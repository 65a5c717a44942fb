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
    /// temporary current folder, where "\Windows\rfid.dll" is a plain file name.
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
    }
}

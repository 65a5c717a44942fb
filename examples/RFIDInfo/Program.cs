/*
 * Prints an RFID reader's registry details and, for an installed reader, its description and
 * versions. It then enables the reader just long enough to report its COM port, and disables it
 * again. It returns 0 on success, and 1 after writing a driver or argument error to standard
 * error.
 */
using System;
using Dalsavan.RFID;

namespace RFIDInfo
{
    /// <summary>
    /// Prints a reader's details, then enables it, prints its COM port and disables it. The first
    /// argument is the reader number; without it, reader 1 is used.
    /// </summary>
    class Program
    {
        static int Main( string[] args )
        {
            try
            {
                // With no argument the default reader is used; with one, the tests show that 2 or
                // 3 are accepted while 1 or 4 throw ArgumentException, which the second catch
                // reports.
                RFIDDriver driver = args.Length == 0 ? new RFIDDriver() : new RFIDDriver( int.Parse( args[0] ) );

                Console.WriteLine( "LibraryVersion: " + driver.LibraryVersion );
                // Read once so that the printed value and the branch below use the same answer.
                bool installed = driver.IsInstalled;
                Console.WriteLine( "IsInstalled: " + installed );
                foreach ( string info in driver.GetInfos() )
                    Console.WriteLine( info );

                // The tests show that the description and versions throw
                // RFID_ERR_DRIVER_NOT_INSTALLED for a reader that is not installed, so they are
                // only read here.
                if ( installed == true )
                {
                    Console.WriteLine( "Reference: " + driver.Reference );
                    Console.WriteLine( "Frequency: " + driver.Frequency );
                    Console.WriteLine( "Supplier: " + driver.Supplier );
                    Console.WriteLine( "Module: " + driver.Module );
                    Console.WriteLine( "DriverVersion: " + driver.DriverVersion );
                    driver.Enable();
                    Console.WriteLine( "Enabled: " + driver.IsEnabled );
                    // ComPort throws until the driver is enabled, so it is read between Enable and
                    // Disable.
                    Console.WriteLine( "ComPort: " + driver.ComPort );
                    driver.Disable();
                    Console.WriteLine( "Enabled: " + driver.IsEnabled );
                }
                return 0;
            }
            catch ( RFIDDriverException e )
            {
                // Code is the numeric value, while Message is the code's name, or the number as
                // text for an unknown code.
                Console.Error.WriteLine( "RFIDDriverException: " + e.Message + " (code " + e.Code + ")" );
                return 1;
            }
            catch ( ArgumentException e )
            {
                Console.Error.WriteLine( e.Message );
                return 1;
            }
        }
    }
}

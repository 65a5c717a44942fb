/*
 * Tests RFIDDriver against the Handheld fixture. Each test rewrites a reader's settings key with
 * Handheld.Reader, builds drivers for reader numbers 1 to 3, and checks what they report and which
 * RFIDDriverMessages code they throw. The same driver object rereads changed settings, which lets
 * a test break one setting and ask again. Tests that enable a driver disable it afterwards, so the
 * shared device is free for the tests that follow.
 */
using System;
using Xunit;
using static Dalsavan.RFID.RFIDDriverMessages;
using static Dalsavan.RFID.Tests.Handheld;

namespace Dalsavan.RFID.Tests
{
    public class RFIDDriverTests
    {
        /// <summary>
        /// Writes every setting a working reader needs; DllName names rfid.dll, the file the
        /// fixture creates, and connectionType is stored as a DWORD.
        /// </summary>
        private static void FullReader( string key, int connectionType )
        {
            Handheld.Reader( key, "Name", "RF-" + key, "FrequencyType", "13.56MHz", "Supplier", "Acme",
                "Module", "M1", "DllName", "rfid.dll", "DllVersion", "2.1.0.3", "ConnectionType", connectionType );
        }

        [Fact]
        public void ReaderNumberPicksItsSettingsKey()
        {
            Handheld.Reader( "RFIDDevice", "Name", "first" );
            Handheld.Reader( "RFIDDevice2", "Name", "second" );

            // The default constructor reads key RFIDDevice, while reader 2 reads RFIDDevice2;
            // entry 0 of GetInfos is the Name line.
            Assert.Equal( "Name: first", new RFIDDriver().GetInfos()[0] );
            Assert.Equal( "Name: second", new RFIDDriver( 2 ).GetInfos()[0] );
            // Only 2 and 3 are valid explicit numbers, so the default constructor is the only way
            // to reach reader 1.
            Assert.Equal( "Valid values are 2 or 3", Assert.Throws<ArgumentException>( () => new RFIDDriver( 1 ) ).Message );
            Assert.Throws<ArgumentException>( () => new RFIDDriver( 4 ) );
        }

        [Fact]
        public void GetInfosListsMissingValuesAsNull()
        {
            Handheld.Reader( "RFIDDevice3", "Name", "third" );

            // Absent values print as "(null)"; with no ConnectionType the last line is labelled
            // with the key name, and no driver-file lines follow.
            Assert.Equal( new[] { "Name: third", "FrequencyType: (null)", "Supplier: (null)", "Module: (null)",
                "DllName: (null)", "RFIDDevice3: (null)" }, new RFIDDriver( 3 ).GetInfos() );
        }

        [Fact]
        public void GetInfosListsVportOnlyForConnectionTypes2And3()
        {
            FullReader( "RFIDDevice2", 2 );
            // Types 2 and 3 add a vport.dll line after the rfid.dll line; the fixture creates no
            // vport.dll, so it reads Not installed.
            Assert.Equal( new[] { "Name: RF-RFIDDevice2", "FrequencyType: 13.56MHz", "Supplier: Acme", "Module: M1",
                "DllName: rfid.dll", "ConnectionType: 2", "rfid.dll: Installed", "vport.dll: Not installed" },
                new RFIDDriver( 2 ).GetInfos() );

            FullReader( "RFIDDevice2", 3 );
            Assert.Equal( "vport.dll: Not installed", new RFIDDriver( 2 ).GetInfos()[7] );

            FullReader( "RFIDDevice2", 1 );
            // Type 1 drops the vport.dll line, leaving 7 entries.
            Assert.Equal( 7, new RFIDDriver( 2 ).GetInfos().Count );
        }

        [Fact]
        public void IsInstalledNeedsNameConnectionTypeDriverFileAndLoadedDevice()
        {
            FullReader( "RFIDDevice", 1 );
            // Each check closes its device search, so checks go on past the stand-in's 16 handles.
            for ( int check = 0; check < 20; check++ )
                Assert.True( new RFIDDriver().IsInstalled );

            // Each settings set below breaks one requirement: connection type 4, a driver file
            // that does not exist, a connection type stored as a string instead of a DWORD, and a
            // missing Name.
            FullReader( "RFIDDevice", 4 );
            Assert.False( new RFIDDriver().IsInstalled );
            Handheld.Reader( "RFIDDevice", "Name", "x", "DllName", "absent.dll", "ConnectionType", 1 );
            Assert.False( new RFIDDriver().IsInstalled );
            Handheld.Reader( "RFIDDevice", "Name", "x", "DllName", "rfid.dll", "ConnectionType", "1" );
            Assert.False( new RFIDDriver().IsInstalled );
            Handheld.Reader( "RFIDDevice", "DllName", "rfid.dll", "ConnectionType", 1 );
            Assert.False( new RFIDDriver().IsInstalled );
        }

        [Fact]
        public void DescriptionReadsTheSettingsOfAnInstalledReader()
        {
            FullReader( "RFIDDevice2", 2 );
            RFIDDriver driver = new RFIDDriver( 2 );
            Assert.Equal( new[] { "RF-RFIDDevice2", "13.56MHz", "Acme", "M1" },
                new[] { driver.Reference, driver.Frequency, driver.Supplier, driver.Module } );

            Without( "RFIDDevice2", "Supplier" );
            // A value missing from an installed reader surfaces as a plain Exception;
            // Assert.Throws requires that exact type, not a subclass.
            Assert.Throws<Exception>( () => driver.Supplier );

            FullReader( "RFIDDevice2", 4 );
            // The driver rereads the registry, so after the type changes to 4 the same object
            // reports the reader as not installed.
            AssertCode( RFID_ERR_DRIVER_NOT_INSTALLED, () => driver.Reference );
        }

        [Fact]
        public void VersionsOfLibraryAndDriver()
        {
            FullReader( "RFIDDevice", 1 );
            RFIDDriver driver = new RFIDDriver();
            Assert.Equal( new Version( 1, 4, 0, 0 ), driver.LibraryVersion );
            Assert.Equal( new Version( 2, 1, 0, 3 ), driver.DriverVersion );

            Without( "RFIDDevice", "DllVersion" );
            // Unlike a missing Supplier, a missing DllVersion gives a coded RFIDDriverException.
            AssertCode( RFID_ERR_GETTING_INFORMATION, () => driver.DriverVersion );
        }

        [Fact]
        public void EnableHoldsTheDeviceExclusively()
        {
            FullReader( "RFIDDevice", 1 );
            RFIDDriver driver = new RFIDDriver();
            driver.Enable();
            try
            {
                Assert.True( driver.IsEnabled );
                AssertCode( RFID_ERR_ALREADY_ENABLED, driver.Enable );
                // A second driver for the same reader cannot open the device while the first one
                // holds it.
                AssertCode( RFID_ERR_OPENING_DRIVER, new RFIDDriver().Enable );
            }
            finally
            {
                driver.Disable();
            }
        }

        [Fact]
        public void EnableFailsWithoutConnectionTypeOrReader()
        {
            Handheld.Reader( "RFIDDevice3", "Name", "third" );
            // Without ConnectionType, Enable fails with its own code.
            AssertCode( RFID_ERR_GETTING_CONNECTION_NUMBER, new RFIDDriver( 3 ).Enable );

            FullReader( "RFIDDevice3", 3 );
            RFIDDriver driver = new RFIDDriver( 3 );
            RFIDDriverException refused = Assert.Throws<RFIDDriverException>( () => driver.Enable() );
            // The fixture loads RFD3 with no reader, so Enable is refused; the message is the
            // code's name.
            Assert.Equal( "RFID_ERR_READER_CONNECTION", refused.Message );
            Assert.False( driver.IsEnabled );
            // The failed Enable keeps the device open; Disable closes it.
            AssertCode( RFID_ERR_ALREADY_DISABLED, driver.Disable );
        }

        [Fact]
        public void ComPortIsReportedOnceEnabled()
        {
            FullReader( "RFIDDevice2", 2 );
            RFIDDriver driver = new RFIDDriver( 2 );
            // ComPort is refused until Enable succeeds.
            AssertCode( RFID_ERR_DRIVER_NOT_ENABLED, () => driver.ComPort );
            driver.Enable();
            try
            {
                // The fixture loads reader 2's device on COM5.
                Assert.Equal( 5, driver.ComPort );
            }
            finally
            {
                driver.Disable();
            }

            FullReader( "RFIDDevice2", 4 );
            // The answer is NOT_INSTALLED rather than NOT_ENABLED, so installation is checked
            // before the enabled state.
            AssertCode( RFID_ERR_DRIVER_NOT_INSTALLED, () => driver.ComPort );
        }

        [Fact]
        public void DisableFreesTheDeviceForAnotherDriver()
        {
            FullReader( "RFIDDevice", 1 );
            RFIDDriver first = new RFIDDriver();
            // Disabling a driver that was never enabled throws.
            AssertCode( RFID_ERR_ALREADY_DISABLED, first.Disable );
            first.Enable();
            first.Disable();
            Assert.False( first.IsEnabled );

            // Once the first driver is disabled, a fresh one can enable; reader 1's device is on
            // COM3.
            RFIDDriver second = new RFIDDriver();
            second.Enable();
            Assert.Equal( 3, second.ComPort );
            second.Disable();
        }

        [Fact]
        public void ExceptionMessageIsTheCodeNameOrItsNumber()
        {
            // Code 999 maps to RFID_ERR_DRIVER_NOT_INSTALLED, and the message is that name.
            RFIDDriverException known = new RFIDDriverException( 999 );
            Assert.Equal( RFID_ERR_DRIVER_NOT_INSTALLED, known.RFIDDriverMessage );
            Assert.Equal( "RFID_ERR_DRIVER_NOT_INSTALLED", known.Message );

            // 42 matches no named code, so Message is the number as text while Code keeps 42.
            RFIDDriverException unknown = new RFIDDriverException( 42 );
            Assert.Equal( 42, unknown.Code );
            Assert.Equal( "42", unknown.Message );
        }
    }
}

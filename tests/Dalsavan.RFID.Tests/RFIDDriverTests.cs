using System;
using Xunit;

namespace Dalsavan.RFID.Tests
{
    public class RFIDDriverTests
    {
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

            Assert.Equal( "Name: first", new RFIDDriver().GetInfos()[0] );
            Assert.Equal( "Name: second", new RFIDDriver( 2 ).GetInfos()[0] );
            Assert.Equal( "Valid values are 2 or 3", Assert.Throws<ArgumentException>( () => new RFIDDriver( 1 ) ).Message );
            Assert.Throws<ArgumentException>( () => new RFIDDriver( 4 ) );
        }

        [Fact]
        public void GetInfosListsMissingValuesAsNull()
        {
            Handheld.Reader( "RFIDDevice3", "Name", "third" );

            Assert.Equal( new[] { "Name: third", "FrequencyType: (null)", "Supplier: (null)", "Module: (null)",
                "DllName: (null)", "RFIDDevice3: (null)" }, new RFIDDriver( 3 ).GetInfos() );
        }

        [Fact]
        public void GetInfosListsVportOnlyForConnectionTypes2And3()
        {
            FullReader( "RFIDDevice2", 2 );
            Assert.Equal( new[] { "Name: RF-RFIDDevice2", "FrequencyType: 13.56MHz", "Supplier: Acme", "Module: M1",
                "DllName: rfid.dll", "ConnectionType: 2", "rfid.dll: Installed", "vport.dll: Not installed" },
                new RFIDDriver( 2 ).GetInfos() );

            FullReader( "RFIDDevice2", 3 );
            Assert.Equal( "vport.dll: Not installed", new RFIDDriver( 2 ).GetInfos()[7] );

            FullReader( "RFIDDevice2", 1 );
            Assert.Equal( 7, new RFIDDriver( 2 ).GetInfos().Count );
        }
    }
}

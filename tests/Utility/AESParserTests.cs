using System.Data;
using AES_MHT_Parser;
using DorreVan.Tests.ESQuery;
using Xunit;

namespace DorreVan.Tests.Utility
{
    public class AESParserTests
    {
        [Fact]
        public void WarrantyPageGivesEndDateAndEspEndDate()
        {
            using (new EntitlementStandIn())
            {
                ClsAES_MHT_Parser parser = new ClsAES_MHT_Parser();
                DataTable table = parser.metGetEntitlement(parser.metGetAES_URL("us", "D7X42AV", "CND3150ABC", ""));

                Assert.Equal("2014-04-19", table.Select("Key = 'End Date'")[0][1]);
                Assert.Equal("Carepack Warranty", table.Select("Key = 'Entitlement Source'")[0][1]);
                Assert.Equal("2016-04-19", table.Select("Key = 'ESP End Date'")[0][1]);
            }
        }
    }
}

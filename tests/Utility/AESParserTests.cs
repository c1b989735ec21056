using System.Data;
using System.IO;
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

        [Fact]
        public void SecondLookupOnTheSameParserGivesOnlyItsOwnDates()
        {
            using (new EntitlementStandIn())
            {
                ClsAES_MHT_Parser parser = new ClsAES_MHT_Parser();
                // The first lookup's rows must not carry over. The second unit's espEndDate is
                // empty, so its table has no ESP End Date row.
                parser.metGetEntitlement(parser.metGetAES_URL("us", "D7X42AV", "CND3150ABC", ""));
                DataTable table = parser.metGetEntitlement(parser.metGetAES_URL("us", "B4E12UA", "CND2470XYZ", ""));

                Assert.Equal("2013-11-25", table.Select("Key = 'End Date'")[0][1]);
                Assert.Empty(table.Select("Key = 'ESP End Date'"));
            }
        }

        [Fact]
        public void LookupByProductNumberAloneReadsThePageItself()
        {
            using (new EntitlementStandIn())
            {
                ClsAES_MHT_Parser parser = new ClsAES_MHT_Parser();
                // Here the serial number is empty and only the product number is given.
                DataTable table = parser.metGetEntitlement(parser.metGetAES_URL("us", "D7X42AV", "", ""));

                Assert.Equal("DorreVan Notebook 15", table.Select("Key = 'Product Description'")[0][1]);
                Assert.Equal("2014-04-19", table.Select("Key = 'End Date'")[0][1]);
            }
        }

        [Fact]
        public void DeliverablesOverSeveralLinesWithUpperCaseBreak()
        {
            string file = Path.GetTempFileName();
            try
            {
                // In quoted-printable text, a trailing "=" is a soft line break. The parser joins
                // the value across lines and drops both the upper-case <BR> and the "=".
                File.WriteAllLines(file, new[] { "<TD>Deliverables</TD>", "</TR>", "<TD>Parts and labour<BR>=", "Onsite</TD>" });
                DataTable table = new ClsAES_MHT_Parser().metReadHTML(file);

                Assert.Equal("Parts and labourOnsite", table.Select("Key = 'Deliverables'")[0][1]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

/*
 * Calls BRIVAZA's ESQuery, RequestWriter and ReplyReader inside the test process and checks the
 * fields they parse from the entitlement service's replies. The service is a field, so each test
 * instance gets its own running service and Dispose stops it. Two tests stop it early to make a
 * request fail: once with nothing listening, once with an HTML page answered on the same port.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using Xunit;

namespace DorreVan.Tests.ESQuery
{
    public class ESQueryTests : IDisposable
    {
        readonly EntitlementStandIn service = new EntitlementStandIn();

        public void Dispose()
        {
            service.Dispose();
        }

        [Fact]
        public void KnownUnitGivesItsWarrantyDates()
        {
            // Arguments are serial, product number, country and two credentials; the other tests
            // pass null credentials and still get replies.
            BRIVAZA.ESQuery es = new BRIVAZA.ESQuery("CND3150ABC", "D7X42AV", "US", "YOUR_APP_ID", "YOUR_APP_PASSWORD");

            Assert.Equal("", es.ErrorCode);
            Assert.Equal("D7X42AV", es.ProductNo);
            Assert.Equal("2013-04-20", es.WarrantyStartDate);
            Assert.Equal("2014-04-19", es.WarrantyEndDate);
            Assert.Equal("WU", es.WarrantyCd);
            Assert.Contains("<OverallWarrantyStartDate>2013-04-20</OverallWarrantyStartDate>", es.Reply);
        }

        [Fact]
        public void SerialWithSeveralProductsAsksAgainWithTheProductPassed()
        {
            // The product is given in lower case, and the query that passes it returns the product
            // in upper case together with its dates and contract flag.
            BRIVAZA.ESQuery es = new BRIVAZA.ESQuery("CND2470XYZ", "b4e12ua#aba", "US", null, null);
            Assert.Equal("B4E12UA#ABA", es.ProductNo);
            Assert.Equal("2012-11-26", es.WarrantyStartDate);
            Assert.Equal("TRUE", es.ContractActiveFlag);

            // Without a product number the first of the list is taken, without dates.
            es = new BRIVAZA.ESQuery("CND2470XYZ", "", "US", null, null);
            Assert.Equal("B4E12UA", es.ProductNo);
            Assert.Equal("FALSE", es.IsUnique);
            Assert.Equal("", es.WarrantyStartDate);
        }

        [Fact]
        public void RequestWithoutTheOptionalEntriesIsSentWithTheDefaults()
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("serialNo", "CND3150ABC");
            p.Add("countryCd", "US");
            // Only serial, country and URL are set. The URL is this test assembly's ESQueryUrl
            // setting, the same one the failing tests read for the port.
            p.Add("url", ConfigurationManager.AppSettings["ESQueryUrl"]);

            Assert.Contains("<OverallWarrantyStartDate>2013-04-20</OverallWarrantyStartDate>", new BRIVAZA.RequestWriter(p).sendMessage());
        }

        [Fact]
        public void ReplyWithoutContractEntitlementIsReadToTheEnd()
        {
            // The reply holds only an OOS block with no contract entitlement, and reading must
            // still reach ServiceNotes and give it as an empty element.
            BRIVAZA.ReplyReader rr = new BRIVAZA.ReplyReader("<EsReply><CombinedUnitEntitlement><OOS><Product><ProductID>D7X42AV</ProductID>"
                + "</Product></OOS></CombinedUnitEntitlement></EsReply>", false);

            Assert.Equal("<ServiceNotes></ServiceNotes>", rr.ServiceNotes);
        }

        [Fact]
        public void UnknownOrMissingSerialGivesAnErrorCode()
        {
            BRIVAZA.ESQuery es = new BRIVAZA.ESQuery("XXX0000000", "D7X42AV", "US", null, null);
            Assert.Equal("999-200", es.ErrorCode);
            Assert.Equal("NOT_FOUND", es.WarrantyActiveFlag);

            es = new BRIVAZA.ESQuery("", "D7X42AV", "US", null, null);
            Assert.Equal("999-001", es.ErrorCode);
        }

        [Fact]
        public void NoServerListeningGivesTheCommunicationError()
        {
            // With nothing listening the request fails before any reply is read, and ErrorDesc
            // names a communication error.
            service.Dispose();

            BRIVAZA.ESQuery es = new BRIVAZA.ESQuery("CND3150ABC", "D7X42AV", "US", null, null);

            Assert.Equal("999", es.ErrorCode);
            Assert.StartsWith("Communication error", es.ErrorDesc);
        }

        [Fact]
        public void PageWithoutMessageBodyGivesTheDataError()
        {
            service.Dispose();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + new Uri(ConfigurationManager.AppSettings["ESQueryUrl"]).Port + "/");
                listener.Start();
                // Answers a single request with an HTML page that has no message body. The query
                // runs inside the using block, so the listener is still open when the query
                // connects.
                listener.BeginGetContext(result =>
                {
                    HttpListenerContext context = listener.EndGetContext(result);
                    byte[] page = Encoding.UTF8.GetBytes("<html><body>Service unavailable</body></html>");
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                }, null);

                Assert.Equal("999", new BRIVAZA.ESQuery("CND3150ABC", "D7X42AV", "US", null, null).ErrorCode);
            }
        }
    }
}

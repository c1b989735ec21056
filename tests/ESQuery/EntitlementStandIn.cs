/*
 * Runs the entitlement stub server in-process, answering from the two units in Units. The
 * constructor writes the XML to a temporary file before starting the server, because the server is
 * given that file's path. Dispose stops the server before it deletes the file. The port comes from
 * the ESQueryUrl appSetting, so a missing or malformed setting makes the constructor throw.
 */
using System;
using System.Configuration;
using System.IO;
using EntitlementService;

namespace DorreVan.Tests.ESQuery
{
    /// <summary>Runs stubs/EntitlementService in-process on the port of the ESQueryUrl appSetting
    /// (App.config; AESBaseUrl names the same port), answering from the given units.</summary>
    public sealed class EntitlementStandIn : IDisposable
    {
        /// <summary>
        /// Two units: the first has an ESP end date and one product; the second has an empty
        /// espEndDate and two products.
        /// </summary>
        public const string Units = @"<units>
  <unit serialNumber='CND3150ABC' warrantyStartDate='2013-04-20' warrantyEndDate='2014-04-19' warrantyCode='WU'
        warrantyDescription='1 year parts and labour' contract='false' espEndDate='2016-04-19'>
    <product id='D7X42AV' description='DorreVan Notebook 15' />
  </unit>
  <unit serialNumber='CND2470XYZ' warrantyStartDate='2012-11-26' warrantyEndDate='2013-11-25' warrantyCode='WD'
        warrantyDescription='1 year depot' contract='true' espEndDate=''>
    <product id='B4E12UA' description='DorreVan Desktop 500' />
    <product id='B4E12UA#ABA' description='DorreVan Desktop 500, US' />
  </unit>
</units>";

        readonly string file = Path.GetTempFileName();
        readonly Server server;

        public EntitlementStandIn()
        {
            File.WriteAllText(file, Units);
            server = new Server(new Uri(ConfigurationManager.AppSettings["ESQueryUrl"]).Port, file);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
            File.Delete(file);
        }
    }
}

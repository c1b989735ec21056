// Stand-in for the vendor's entitlement web services: the ES entitlement listener (EIAMessage
// requests of 005 ESQuery, posted to a path ending in ESListener) and the TCA-AES warranty page
// (GET of 003 AES_MHT_Parser, path ending in TCA-AES). Answers from a data file of units.
// Usage: EntitlementService <port> [units.xml]  (listens on http://127.0.0.1:<port>/).
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace EntitlementService
{
    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly string unitsFile;

        public Server(int port, string unitsFile)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.unitsFile = unitsFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Units.xml");
        }

        static void Main(string[] args)
        {
            new Server(Int32.Parse(args[0]), args.Length > 1 ? args[1] : null).Start();
            Console.WriteLine("Entitlement service stand-in on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                string answer = null;
                try
                {
                    XmlDocument units = new XmlDocument();
                    units.Load(unitsFile);
                    if (context.Request.HttpMethod == "POST" && path.EndsWith("ESListener"))
                        answer = Es(units, new StreamReader(context.Request.InputStream).ReadToEnd());
                    else if (path.EndsWith("TCA-AES"))
                        answer = Aes(units, context.Request.QueryString["prodName"] ?? "", context.Request.QueryString["serialnum"] ?? "",
                            context.Request.QueryString["cntry"] ?? "");
                    if (answer == null)
                        context.Response.StatusCode = 404;
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    answer = ex.Message;
                }
                byte[] body = Encoding.UTF8.GetBytes(answer ?? "Not found");
                context.Response.ContentType = path.EndsWith("TCA-AES") ? "text/html" : "text/xml";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>The EIAMessage reply to a getEntitlementBySn request: CombinedUnitEntitlement for one
        /// product, UnitList when the serial number has several and no ProductID narrows them, else EIAError.</summary>
        static string Es(XmlDocument units, string requestMessage)
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml(requestMessage);
            XmlNode esRequest = request.SelectSingleNode("/EIAMessage/MessageBody/EsRequestComplexType");
            string serialNo = esRequest.SelectSingleNode("EntitlementBySnRequest/SerialNumber").InnerText;
            string productId = esRequest.SelectSingleNode("EntitlementBySnRequest/ProductID").InnerText;
            XmlElement unit = FindUnit(units, serialNo);
            string body;
            if (unit == null)
                body = "<EIAError><ErrorID>200</ErrorID><ErrorText>Serial number " + SecurityElement.Escape(serialNo)
                    + " not found</ErrorText></EIAError>";
            else
            {
                XmlNodeList products = unit.SelectNodes("product");
                XmlElement match = Product(unit, productId);
                StringBuilder productXml = new StringBuilder();
                foreach (XmlElement product in products)
                    if (match == null || product == match)
                        productXml.Append("<Product><ProductID>").Append(SecurityElement.Escape(product.GetAttribute("id")))
                            .Append("</ProductID><ProductDescription>").Append(SecurityElement.Escape(product.GetAttribute("description")))
                            .Append("</ProductDescription></Product>");
                if (match == null && products.Count > 1)
                    body = "<EsReply><UnitList>" + productXml + "</UnitList></EsReply>";
                else
                {
                    DateTime checkDate = DateTime.Parse(esRequest.SelectSingleNode("EntitlementBySnRequest/EntitlementCheckDate").InnerText,
                        CultureInfo.InvariantCulture);
                    bool active = checkDate >= Date(unit, "warrantyStartDate") && checkDate <= Date(unit, "warrantyEndDate");
                    body = "<EsReply><CombinedUnitEntitlement><OOS>" + productXml + "</OOS>"
                        + "<Warranty><WarrantyDeterminationCode>" + SecurityElement.Escape(unit.GetAttribute("warrantyCode"))
                        + "</WarrantyDeterminationCode><WarrantyDeterminationDescription>" + SecurityElement.Escape(unit.GetAttribute("warrantyDescription"))
                        + "</WarrantyDeterminationDescription></Warranty>"
                        + "<OverallWarrantyStartDate>" + unit.GetAttribute("warrantyStartDate") + "</OverallWarrantyStartDate>"
                        + "<OverallWarrantyEndDate>" + unit.GetAttribute("warrantyEndDate") + "</OverallWarrantyEndDate>"
                        + "<ActiveWarrantyEntitlement>" + active.ToString().ToLower() + "</ActiveWarrantyEntitlement>"
                        + "<ActiveContractEntitlement>" + unit.GetAttribute("contract") + "</ActiveContractEntitlement>"
                        + "</CombinedUnitEntitlement></EsReply>";
                }
            }
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EIAMessage><MessageHeader><MessageID>" + Guid.NewGuid()
                + "</MessageID><TimeStamp>" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") + "</TimeStamp><MessageType>reply</MessageType>"
                + "</MessageHeader><MessageBody>" + body + "</MessageBody><MessageTrailer/></EIAMessage>";
        }

        /// <summary>The TCA-AES warranty page of the unit with that serial number (or, without one, the first
        /// with that product number): a heading row and a value row per item, the value twice as the real page
        /// repeats it, a block per entitlement source.</summary>
        static string Aes(XmlDocument units, string productNo, string serialNo, string country)
        {
            XmlElement unit = serialNo.Length > 0 ? FindUnit(units, serialNo) : null;
            if (serialNo.Length == 0)
                foreach (XmlElement candidate in units.DocumentElement.SelectNodes("unit"))
                    if (unit == null && Product(candidate, productNo) != null)
                        unit = candidate;
            XmlElement product = unit == null ? null : Product(unit, productNo) ?? (XmlElement)unit.SelectSingleNode("product");
            StringBuilder page = new StringBuilder("<html>\n<head><title>Warranty Check</title></head>\n<body>\n");
            if (product == null)
                return page.Append("<p>No entitlement found for product ").Append(SecurityElement.Escape(productNo)).Append("</p>\n</body>\n</html>\n").ToString();
            page.Append("<table>\n");
            Row(page, "Date Of Lookup", DateTime.Now.ToString("yyyy-MM-dd"));
            Row(page, "Country", country.ToUpperInvariant());
            Row(page, "Product Number", product.GetAttribute("id"));
            Row(page, "Serial Number", unit.GetAttribute("serialNumber"));
            Row(page, "Product Description", product.GetAttribute("description"));
            Row(page, "Entitlement Source", "Factory Warranty");
            Row(page, "Warranty Code", unit.GetAttribute("warrantyCode"));
            Row(page, "Offer Start Date", unit.GetAttribute("warrantyStartDate"));
            Row(page, "Offer End Date", unit.GetAttribute("warrantyEndDate"));
            if (unit.GetAttribute("espEndDate").Length > 0)
            {
                Row(page, "Entitlement Source", "Carepack Warranty");
                Row(page, "Offer End Date", unit.GetAttribute("espEndDate"));
            }
            return page.Append("</table>\n</body>\n</html>\n").ToString();
        }

        static void Row(StringBuilder page, string heading, string value)
        {
            page.Append("<tr>\n<td>").Append(heading).Append("</td>\n</tr><tr>\n<td>").Append(SecurityElement.Escape(value))
                .Append("</td>\n<td>").Append(SecurityElement.Escape(value)).Append("</td>\n</tr>\n");
        }

        static XmlElement FindUnit(XmlDocument units, string serialNo)
        {
            foreach (XmlElement unit in units.DocumentElement.SelectNodes("unit"))
                if (unit.GetAttribute("serialNumber").Equals(serialNo.Trim(), StringComparison.OrdinalIgnoreCase))
                    return unit;
            return null;
        }

        static XmlElement Product(XmlElement unit, string productNo)
        {
            foreach (XmlElement product in unit.SelectNodes("product"))
                if (product.GetAttribute("id").Equals(productNo.Trim(), StringComparison.OrdinalIgnoreCase))
                    return product;
            return null;
        }

        static DateTime Date(XmlElement unit, string attribute)
        {
            return DateTime.Parse(unit.GetAttribute(attribute), CultureInfo.InvariantCulture);
        }
    }
}

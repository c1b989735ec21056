/*
 * Builds an entitlement-by-serial request, posts it over HTTP and returns the raw reply text. The
 * dictionary constructor copies serial number, country, URL, product number, credentials and the
 * service-notes flag into fields. It then builds the inner request body and wraps it in an
 * envelope whose header carries a fresh message ID, a timestamp, version numbers and the
 * credentials, storing the result in eiaMessage. sendMessage must come after that constructor: it
 * posts eiaMessage as UTF-8 and reads the response. On failure it returns null, and ErrorMsg may
 * hold a description.
 */
namespace BRIVAZA
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security;
    using log4net;

    /// <summary>
    /// Represents a request message to EIA.
    /// </summary>
    public class RequestWriter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RequestWriter));

        /// <summary>
        /// These are written into the envelope's ServiceDescriptor as MajorVersion and
        /// MinorVersion.
        /// </summary>
        private const string EIA_MESSAGE_GENERIC_MAJOR_VERSION = "8";
        private const string EIA_MESSAGE_GENERIC_MINOR_VERSION = "0";

        /// <summary>
        /// constructESMessage reads this once, during construction, so changing it afterwards does
        /// not alter eiaMessage unless the message is rebuilt.
        /// </summary>
        protected internal string SERVICE_OPERATION = "getEntitlementBySn";


        protected internal string serialNo = "";
        protected internal string countryCd = "";

        protected internal string productNo = "";

        /* Internal fields. */
        protected internal string errMsg;
        protected internal string sURL;
        protected internal string username;
        protected internal string password;
        protected internal string includeServiceNotes;

        /// <summary>
        /// This is the complete envelope that BuildReqStream sends. Only the dictionary constructor
        /// fills it; after the parameterless constructor it stays empty.
        /// </summary>
        protected internal string eiaMessage = "";



        /* Properties */

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public virtual string ErrorMsg
        {
            get
            {
                // Only the catch blocks in sendMessage set this. If the URL cannot be parsed,
                // sendMessage returns null and this stays null.
                return errMsg;
            }
        }

        /// <summary>
        /// Gets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        private string GUID
        {
            get
            {
                // Each read yields a new value, so every envelope built gets a distinct MessageID.
                return System.Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Gets the current date time.
        /// </summary>
        /// <value>The current date time.</value>
        protected internal virtual string CurrDateTime
        {
            get
            {
                // The format is year-month-day, then T and time with milliseconds, then the UTC
                // offset. constructESMessage relies on the first 10 characters being the date
                // alone.
                return DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz");
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="RequestWriter"/> class.
        /// </summary>
        public RequestWriter()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestWriter"/> class.
        /// </summary>
        /// <param name="p">The parameter map containing msg components.</param>
        public RequestWriter(Dictionary<String, String> p)
        {
            // The indexer throws KeyNotFoundException if serialNo, countryCd or url is absent. The
            // remaining keys are optional because they are read with TryGetValue.
            serialNo = p["serialNo"];
            countryCd = p["countryCd"];

            this.sURL = p["url"];

            String pn;
            // pn is null both when the key is missing and when its value is null. In either case
            // productNo keeps its empty-string default.
            p.TryGetValue("productNo", out pn);
            if (pn != null)
            {
                productNo = pn;
            }

            // If either value is missing or null, both are replaced together, so a mixed pair of
            // given and default credentials is never sent.
            p.TryGetValue("username", out username);
            p.TryGetValue("password", out password);


            /* Set username/password to default */
            if (username == null || password == null)
            {
                username = "YOUR_USERNAME";
                password = "YOUR_PASSWORD";

            }

            // The string is sent as-is inside IncludeServiceNotes. ESQuery supplies
            // bool.ToString(), which is "True" or "False".
            p.TryGetValue("includeServiceNotes", out includeServiceNotes);
            if (includeServiceNotes == null) // Default, we'll be asking for service notes
            {
                includeServiceNotes = "true";
            }

            // The inner body is built first because the envelope embeds it verbatim inside
            // MessageBody.
            this.constructEIAMessage(this.constructESMessage());

        }

        /// <summary>
        /// Constructs the EIA message.
        /// </summary>
        /// <param name="esMessage">The es message.</param>
        protected internal virtual void constructEIAMessage(string esMessage)
        {
            // The credentials pass through SecurityElement.Escape so characters such as < or & in
            // a password cannot break the XML. esMessage is appended unescaped because it is
            // already markup built from escaped values.
            eiaMessage = new System.Text.StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>").Append("<EIAMessage>").Append("<MessageHeader>").Append("<MessageID>").Append(GUID).Append("</MessageID>").Append("<TimeStamp>").Append(CurrDateTime).Append("</TimeStamp>").Append("<MessageType>request</MessageType>").Append("<ServiceDescriptor>").Append("<ServiceID>ES</ServiceID>").Append("<MajorVersion>").Append(EIA_MESSAGE_GENERIC_MAJOR_VERSION).Append("</MajorVersion>").Append("<MinorVersion>").Append(EIA_MESSAGE_GENERIC_MINOR_VERSION).Append("</MinorVersion>").Append("</ServiceDescriptor>").Append("<MessageSecurity>").Append("<SecurityCredentials>").Append("<UserName>" + SecurityElement.Escape(username) + "</UserName>").Append("<UserPassword>" + SecurityElement.Escape(password) + "</UserPassword>").Append("</SecurityCredentials>").Append("</MessageSecurity>").Append("</MessageHeader>").Append("<MessageBody>").Append(esMessage).Append("</MessageBody>").Append("<MessageTrailer/></EIAMessage>").ToString();

        }

        /// <summary>
        /// Constructs the ES message.
        /// </summary>
        /// <returns>es message</returns>
        private string constructESMessage()
        {
            // Every caller-supplied value is escaped before insertion. EntitlementCheckDate uses
            // the first 10 characters of CurrDateTime, which is the yyyy-MM-dd date without the
            // time.
            string msg = new System.Text.StringBuilder("<EsRequestComplexType>")
                            .Append("<Operation>")
                            .Append(SERVICE_OPERATION)
                            .Append("</Operation>")
                            .Append("<ClientAppID>YOUR_CLIENT_APP_ID</ClientAppID>")


                            .Append("<EntitlementBySnRequest>")
                            .Append("<IsoCountryCd>").Append(SecurityElement.Escape(countryCd)).Append("</IsoCountryCd>")
                            .Append("<EntitlementCheckDate>").Append(CurrDateTime.Substring(0, 10)).Append("</EntitlementCheckDate>") // Substring take 'yyyy-mm-dd' for midnight
                            .Append("<SerialNumber>").Append(SecurityElement.Escape(serialNo)).Append("</SerialNumber>")
                            .Append("<ProductID>").Append(SecurityElement.Escape(productNo)).Append("</ProductID>")
                            .Append("<ActiveContractsOnly>false</ActiveContractsOnly>")
                            .Append("<ActiveServicesOnly>false</ActiveServicesOnly>")
                            .Append("<ActiveWarrantyOnly>false</ActiveWarrantyOnly>")
                            .Append("<IncludeWarranty>true</IncludeWarranty>")
                            .Append("<IncludeContracts>true</IncludeContracts>")
                            .Append("<IncludeContacts>false</IncludeContacts>")
                            .Append("<IncludeAddresses>false</IncludeAddresses>")
                            .Append("<IncludeOffers>false</IncludeOffers>")
                            .Append("<IncludeDeliverables>false</IncludeDeliverables>")
                            .Append("<IncludeModifiers>false</IncludeModifiers>")
                            .Append("<IncludeServiceNotes>").Append(SecurityElement.Escape(includeServiceNotes)).Append("</IncludeServiceNotes>")
                            .Append("<IncludeWorkings>false</IncludeWorkings>")
                            .Append("<WarrantySourceSystem />")
                            .Append("</EntitlementBySnRequest>")


                            .Append("</EsRequestComplexType>").ToString();

            return msg;
        }


        /// <summary>
        /// Sends the message.
        /// </summary>
        /// <returns>string containing reply if successful, else null</returns>
        public virtual string sendMessage()
        {

            string result = null;


            Uri URL = null;
            try
            {
                // If sURL is null or not an absolute URI, the Uri constructor throws. The method
                // then returns null without setting errMsg, so the caller sees a null reply with
                // no description.
                URL = new Uri(sURL);
            }
            catch
            {
                return null;
            }

            /* Connect and return response */
            HttpWebRequest conn = null;


            if (result == null)
            {
                try
                {
                    conn = (HttpWebRequest)WebRequest.Create(URL);

                    // Turning off KeepAlive makes the connection close after this single request
                    // and response.
                    conn.KeepAlive = false;
                    conn.Method = "POST";
                    conn.ContentType = "text/html";
                    // The body has to be written before GetResponse, because GetResponse sends the
                    // request. BuildReqStream also sets ContentLength to match the bytes written.
                    BuildReqStream(conn);
                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)conn.GetResponse())
                    {
                        // The reply is decoded as code page 1252, while the request is encoded as
                        // UTF-8.
                        System.Text.Encoding enc = System.Text.Encoding.GetEncoding(1252);

                        using (StreamReader loResponseStream =
                          new StreamReader(httpWebResponse.GetResponseStream(), enc))
                        {
                            result = loResponseStream.ReadToEnd();
                            loResponseStream.Close();
                        }

                        httpWebResponse.Close();
                    }

                }
                catch (IOException e)
                {
                    // Both handlers produce the same message. Any failure, including a non-success
                    // HTTP status (which GetResponse raises as WebException), leaves result null
                    // and records the server URL for diagnosis.
                    errMsg = "Communication error: " + e.Message + " Server: " + sURL;

                }
                catch (System.Exception e)
                {
                    errMsg = "Communication error: " + e.Message + " Server: " + sURL;

                }
            }
            return result;

        }



        /// <summary>
        /// Builds the req stream.
        /// </summary>
        /// <param name="conn">The conn.</param>
        private void BuildReqStream(HttpWebRequest conn)
        {


            Stream requestStream = null;
            try
            {
                // ContentLength must be the UTF-8 byte count, not the character count. For
                // example, "é" is one char but two bytes, so using eiaMessage.Length would
                // under-report the length.
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(eiaMessage);
                conn.ContentLength = byteArray.Length;
                requestStream = conn.GetRequestStream();
                requestStream.Write(byteArray, 0, byteArray.Length);
                requestStream.Close();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // This closes the stream when Write throws partway. The exception is rethrown and
                // reaches the handlers in sendMessage.
                if (requestStream != null)
                {
                    requestStream.Close();
                }
            }
        }
    }

}

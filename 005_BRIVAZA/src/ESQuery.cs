namespace BRIVAZA
{
    using log4net;
    using System;
    using System.Collections.Generic;
   
    /// <summary>
    /// Represents the main API class for the EIA ES service. It will send a request to ES and retrieve
    /// the reply that corresponds to serial nr. and product nr.
    /// </summary>
    public class ESQuery
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ESQuery));

        private static string version = "ES 10.1";

        private static int MAX_PRODUCTS_FOUND = 20;
        public String DATA_ERROR = "999";

        private static String[] urlList =
            {
                "https://es.entitlement.example/es/ES10_1/ESListener"
            };

        /*
         * Member variables.
         */
        private bool includeServiceNotes = true;
        private string username;
        private string password;
        private string serialNo;

        private string countryCd;

        private string productNo;
        private string productType;
        private string productDesc;

        private string warrantyCd;
        private string warrantyDesc;

        private string warrantyActiveFlag = "FALSE";
        private string contractActiveFlag = "FALSE";

        private string warrantyStartDate;
        private string warrantyEndDate;
        private string serviceNotes;
        private string contractNo;
        private string gracePeriod;

        private String replyMsg = "";

        private string url;
        private string errorCode = "";
        private string errorDesc = "";

        private bool isPN_Used = false;
        private bool isProductFound;
        private bool isScanner;

        private String isUnique = "TRUE"; // Means the product nr was unique implies change in product nr.
        private String PN_Passed = "";

        /// <summary>
        /// Constructor for an entitlement service inquiry.
        /// The params used are serial number, product number,
        /// country code and EIA log on credentails.
        /// </summary>
        /// <param name="serialNo"> serial number of product to be inquired about </param>
        /// <param name="productNo"> product number of product to be inquired about </param>
        /// <param name="countryCd"> country code of product to be inquired about. two characters </param>
        /// <param name="Username"> user name for logon to EIA, provided by EIA</param>
        /// <param name="Password"> password for logon to EIA, provided by EIA</param>
        public ESQuery(string serialNo, string productNo, string countryCd, string Username, string Password)
                : this(serialNo, productNo, "", countryCd, false, false, Username, Password)
        { }

        /// <summary>
        /// Constructor for an entitlement service inquiry
        /// Via this constructor, the user only gives serial number .
        /// </summary>
        /// <param name="serialNo"> serial number of product to be inquired about </param>
        public ESQuery(string serialNo)
                        : this(serialNo, "", "", "US", false)
        { }

        /// <summary>
        /// Constructor for an entitlement service inquiry.
        /// Via this constructor, the user gives serial number and product number.
        /// </summary>
        /// <param name="serialNo"> serial number of product to be inquired about </param>
        /// <param name="productNo"> product number of product to be inquired about </param>
        public ESQuery(string serialNo, string productNo)
                        : this(serialNo, productNo, "", "US", false)
        { }

        /// <summary>
        /// Constructor for an entitlement service inquiry.
        /// Via this constructor, the user gives serial number and product number.
        /// </summary>
        /// <param name="serialNo"> serial number of product to be inquired about </param>
        /// <param name="productNo"> product number of product to be inquired about </param>
        public ESQuery(string serialNo, string productNo, string productType)
                        : this(serialNo, productNo, productType, "US", false)
        { }

        /// <summary>
        /// Constructor for an entitlement service inquiry.
        /// Via this constructor, the user gives serial number, product number,
        /// and country code.
        /// </summary>
        /// <param name="serialNo"> serial number of product to be inquired about </param>
        /// <param name="productNo"> product number of product to be inquired about </param>
        /// <param name="countryCd"> country code of product to be inquired about. two characters </param>
        public ESQuery(string serialNo, string productNo, string productType, string countryCd)
                        : this(serialNo, productNo, productType, countryCd, false)
        { }

        /// <summary>
        /// Constructor for an entitlement service inquiry.
        /// Via this constructor, the user gives serial number, product number,
        /// country code, and product type.
        /// </summary>
        /// <param name="serialNo"> serial number of product to be inquired about </param>
        /// <param name="productNo"> product number of product to be inquired about </param>
        /// <param name="countryCd"> country code of product to be inquired about. two characters </param>
        public ESQuery(string serialNo, string productNo, string productType, string countryCd, bool isScanner)
                        : this(serialNo, productNo, productType, countryCd, isScanner, true, null, null)
        { }

        public ESQuery(string serialNo, string productNo, string productType, string countryCd, bool isScanner, bool includeServiceNot,
                        string userName, string passWord)

        {
            username = userName;
            password = passWord;
            this.includeServiceNotes = includeServiceNot;
            this.countryCd = countryCd;
            this.productType = productType;
            if (!String.IsNullOrEmpty(productNo))
            {
                PN_Passed = productNo.Trim().ToUpper();
            }
            this.productNo = "";
            this.serialNo = serialNo;

            this.isScanner = isScanner;

            // Validate input;
            if (String.IsNullOrEmpty(serialNo))
            {
                errorCode = DATA_ERROR + "-001";
                errorDesc = "Missing input serial number for ES inquiry.";
                return;
            }

            this.serialNo = this.serialNo.Trim();

            if (url == null)
            {
                url = System.Configuration.ConfigurationManager.AppSettings["ESQueryUrl"] ?? urlList[0];
            }

            if (String.IsNullOrEmpty(countryCd))
            {
                this.countryCd = "US";
            }

            this.Process();

        }


        /// <summary>
        /// Return serial number.
        /// </summary>
        public string SerialNo
        {
            get
            {
                return serialNo;
            }
        }

        /// <summary>
        /// Return country code.
        /// </summary>
        public string CountryCd
        {
            get
            {
                return countryCd;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the reply matches unique product nr for the serial nr entered
        /// </summary>
        /// <value>true it if is a unique product nr. 
        /// Missing value, serial nr not in ES, false multiple product nr for serial nr exists</value>
        public string IsUnique
        {
            get
            {
                return isUnique;
            }
        }

        /// <summary>
        /// Gets product nr that was found that matches the product nr/serial number.
        /// </summary>
        /// <value>product number string</value>
        public string ProductNo
        {
            get
            {

                return productNo;
            }
        }

        /// <summary>
        /// Gets the prod desc.
        /// </summary>
        /// <value>The prod desc.</value>
        public string ProductDesc
        {
            get
            {
                return productDesc;
            }
        }

        /// <summary>
        /// Gets the warranty cd.
        /// </summary>
        /// <value>The warranty cd.</value>
        public string WarrantyCd
        {
            get
            {
                return warrantyCd;
            }
        }

        /// <summary>
        /// Gets the warranty desc.
        /// </summary>
        /// <value>The warranty desc.</value>
        public string WarrantyDesc
        {
            get
            {
                return warrantyDesc;
            }
        }

        /// <summary>
        /// Gets the grace period.
        /// </summary>
        /// <value>The grace period.</value>
        public string GracePeriod
        {
            get
            {
                if (gracePeriod == "")
                {
                    gracePeriod = "0";
                }
                return gracePeriod;
            }
        }

        /// <summary>
        /// Gets the warranty active flag.
        /// </summary>
        /// <value>The warranty active flag.</value>
        public string WarrantyActiveFlag
        {
            get
            {
                return warrantyActiveFlag;
            }
        }

        /// <summary>
        /// Gets the contract active flag.
        /// </summary>
        /// <value>The contract active flag.</value>
        public string ContractActiveFlag
        {
            get
            {
                return contractActiveFlag;
            }
        }

        /// <summary>
        /// Gets warranty start date
        /// </summary>
        /// <value>
        /// String representing WarrantyStartDate
        /// </value>
        public string WarrantyStartDate
        {
            get
            {
                return warrantyStartDate;
            }
        }

        /// <summary>
        /// Gets warranty end date
        /// </summary>
        /// <value>
        /// String representing WarrantyEndDate
        /// </value>
        public string WarrantyEndDate
        {
            get
            {
                return warrantyEndDate;
            }
        }

        /// <summary>
        /// Gets the contract no.
        /// </summary>
        /// <value>The contract no.</value>
        public string ContractNo
        {
            get
            {
                return contractNo;
            }
        }

        /// <summary>
        /// Gets the type of the prod.
        /// </summary>
        /// <value>The type of the prod.</value>
        public string ProductType
        {
            get
            {
                return productType;
            }
            
        }

        
        /// <summary>
        /// Gets all the service notes as one xml element with child elements.
        /// </summary>
        /// <value>
        /// If service note(s) exist then it will return
        /// <ServiceNotes>
        /// <ServiceNote>
        ///     ..
        /// </ServiceNote>
        /// <ServiceNote>   
        ///     ..
        /// </ServiceNote>
        /// </ServiceNotes>
        /// </value>
        public string ServiceNotes
        {
            get
            {
                return serviceNotes;
            }
        }

        /// <summary>
        /// Gets the reply msg.
        /// </summary>
        /// <value>The reply msg.</value>
        public string Reply
        {
            get
            {
                return replyMsg;
            }
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public string ErrorCode
        {
            get
            {
                return errorCode;
            }
        }

        /// <summary>
        /// Gets the error desc.
        /// </summary>
        /// <value>The error desc.</value>
        public string ErrorDesc
        {
            get
            {
                return errorDesc;
            }
        }

        public string Version
        {
            get
            {
                return version;
            }
        }


        /// <summary>
        /// Processes this instance.
        /// </summary>
        private void Process()
        {
            /* Perform EIA call */
            getEIAReply();
            /* Remove XML reply envelope */
            bool isErrorReply = removeEnvelope();
            try
            {
                /* Retrieve reply values*/
                getValues(isErrorReply);
            }
            catch (Exception e)
            {
                System.Console.Out.WriteLine("Error retrieving values: " + e.Message + "\n\n" + replyMsg);
            }

        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="isErrorReply">if set to <c>true</c> [is error reply].</param>
        private void getValues(bool isErrorReply)
        {
            ReplyReader rr = null;

            if (errorCode.IndexOf(DATA_ERROR) < 0)
            {
                rr = new ReplyReader(replyMsg, isErrorReply);
            }
            if (rr != null)
            {
                errorCode = rr.ErrorCode;
                errorDesc = rr.ErrorDesc;

                if (string.IsNullOrEmpty(errorCode))
                {
                    /* Get repeating data */

                    List<string> productNos = rr.ProductNo;
                    int productNosTotal = productNos.Count;
                    int productNoIdx = 0;


                    if (productNosTotal > 1 && !isPN_Used)
                    {                        
                        // Passing the product nr. that was passed into query if more than one product nr. found
                        if (PN_Passed != "")
                        {
                            productNo = PN_Passed;
                            isPN_Used = true;
                            this.Process();
                            return; // Because we got back results from matching pass
                        }
                        

                    }
                    else if (isPN_Used && productNos.Contains(PN_Passed))
                    {
                        productNoIdx = productNos.IndexOf(PN_Passed);
                    }

                    productNo = rr.ProductNo.ToArray()[productNoIdx];

                    // Test for null
                    productDesc = "";
                    if (rr.ProductDesc.Length > productNoIdx)
                    {
                        productDesc = rr.ProductDesc[productNoIdx];
                    }
                    // Test for null
                    warrantyCd = "";
                    if (rr.WarrantyCd.Length > productNoIdx)
                    {
                        warrantyCd = rr.WarrantyCd[productNoIdx];
                    }

                    // Test for null
                    warrantyDesc = "";
                    if (rr.WarrantyDesc.Length > productNoIdx)
                    {
                        warrantyDesc = rr.WarrantyDesc[productNoIdx];
                    }
                    // Test for null
                    warrantyActiveFlag = "";
                    if (rr.WarrantyActiveFlag.Length > productNoIdx)
                    {
                        warrantyActiveFlag = rr.WarrantyActiveFlag[productNoIdx];
                    }
                    // Test for null
                    warrantyStartDate = "";
                    if (rr.WarrantyStartDate.Length > productNoIdx)
                    {
                        warrantyStartDate = rr.WarrantyStartDate[productNoIdx];
                    }
                    // Test for null
                    warrantyEndDate = "";
                    if (rr.WarrantyEndDate.Length > productNoIdx)
                    {
                        warrantyEndDate = rr.WarrantyEndDate[productNoIdx];
                    }

                    // Test for null
                    contractActiveFlag = "";
                    if (rr.ContractActiveFlag.Length > productNoIdx)
                    {
                        contractActiveFlag = rr.ContractActiveFlag[productNoIdx];
                    }

                    // Test for null
                    contractNo = "";
                    if (rr.ContractNo.Length > productNoIdx)
                    {
                        contractNo = rr.ContractNo[productNoIdx];
                    }

                    serviceNotes = rr.ServiceNotes;

                    gracePeriod = rr.GracePeriod;

                    if (productNosTotal > 1)
                    {
                        isUnique = "FALSE"; // Indicate that there are multiple product nr. for the serial nr.
                    }

                    isProductFound = true;
                }
                else
                {
                    warrantyActiveFlag = "NOT_FOUND";
                    contractActiveFlag = "NOT_FOUND";
                    productNo = "";
                    errorCode = DATA_ERROR + "-" + errorCode;
                }
            }
        }
        /// <summary>
        /// Gets the EIA reply, that represents the result of the EntitlementBySn inquiry
        /// </summary>
        private void getEIAReply()
        {
            if (url.Length > 0)
            {
                Dictionary<String, String> p = new Dictionary<String, String>();
                p.Add("serialNo", serialNo);
                p.Add("countryCd", countryCd);
                p.Add("productNo", productNo);
                p.Add("url", url);
                p.Add("username", username);
                p.Add("password", password);
                p.Add("includeServiceNotes", includeServiceNotes.ToString());
                RequestWriter rw = new RequestWriter(p);
                replyMsg = rw.sendMessage();
                if (replyMsg == null)
                {
                    errorDesc = rw.ErrorMsg;
                }
            }
            else
            {
                replyMsg = "";
            }
        }


        /// <summary>
        /// Removes the envelope.
        /// </summary>
        /// <returns>true it is an error reply, else false</returns>
        private bool removeEnvelope()
        {
            bool isErrorReply = false;
            if (replyMsg != null && replyMsg.Length > 0)
            {

                int msgBodyStartIdx = replyMsg.IndexOf("<EsReply>");

                if (msgBodyStartIdx < 0)
                {
                    msgBodyStartIdx = replyMsg.IndexOf("<EIAError>");
                    isErrorReply = true;

                }

                int msgBodyEndIdx = replyMsg.IndexOf("</MessageBody>");

                if (msgBodyStartIdx < 0 || msgBodyEndIdx < msgBodyStartIdx)
                {
                    errorCode = DATA_ERROR;
                    return true;
                }

                replyMsg = replyMsg.Substring(msgBodyStartIdx, (msgBodyEndIdx - msgBodyStartIdx));


            }
            else
            {
                isErrorReply = true;
                errorCode = DATA_ERROR;
                
            }

            return isErrorReply;
        }
        



    }  // ESQUery

}

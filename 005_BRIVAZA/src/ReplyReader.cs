namespace BRIVAZA
{
    using System;
    using System.Collections.Generic;

    using log4net;

    using System.IO;

    using System.Xml;

    /// <summary>
    /// Represents a reader of the reply message from the EntitlementBySn inquiry.
    /// The purpose is to be able to retrieve values from the given reply.
    /// </summary>
    public class ReplyReader
    {
        /// <summary>
        /// Reads the source.
        /// </summary>
        /// <param name="xmlFile">The XML file.</param>
        /// <returns></returns>
        private static string ReadSource(string xmlFile)
        {
            string s = "";
            try
            {
                FileStream fs = new FileStream(xmlFile, FileMode.Open, FileAccess.Read);
                
                int bb = fs.ReadByte();
                
                while (bb != -1)
                {
                    s += (char)bb;
                    bb = fs.ReadByte();
                }

                fs.Close();
            }
            catch (Exception)
            {
                throw;
            }
            return s;
        }



        /*
         * Member variables.
         */

        private static readonly ILog log = LogManager.GetLogger(typeof(ReplyReader));

        private System.Xml.XmlDocument msgDoc = new System.Xml.XmlDocument();
        private string serviceNotes = "";
        private string errorCode = "";
        private string errorDesc = "";
        private string gracePeriod = "";

        /* Reply message */
        private string replyMsg;
        /* controls if the reply message already has been processed. */
        private bool replyProcessed;
        /* controls if we're dealing with an error reply message. */
        private bool isErrorReply;


        private List<string> productNo;
        private List<string> productDesc;
        private List<string> warrantyCd;
        private List<string> warrantyActiveFlag;
        private List<string> contractActiveFlag;
        private List<string> warrantyStartDate;
        private List<string> warrantyEndDate;
        private List<string> warrantyDesc;
        private List<string> contractNo;
        private List<string> offerCode;


        /// <summary>
        /// Initializes the value lists.
        /// </summary>
        private void InitBlock()
        {
            productNo = new List<string>();
            productDesc = new List<string>();
            warrantyCd = new List<string>();
            warrantyActiveFlag = new List<string>();
            contractActiveFlag = new List<string>();
            warrantyStartDate = new List<string>();
            warrantyEndDate = new List<string>();
            warrantyDesc = new List<string>();
            contractNo = new List<string>();
            offerCode = new List<string>();
        }

        /*
         * Methods.
         */

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplyReader"/> class.
        /// </summary>
        /// <param name="replyMsg">the message containing the reply</param>
        /// <param name="isErrorReply">indicating if it is an error reply.</param>
        public ReplyReader(string replyMsg, bool isErrorReply)
        {
            InitBlock();
            this.replyMsg = replyMsg;
            this.isErrorReply = isErrorReply;
            

        }

        /// <summary>
        /// Checks the reply processed.
        /// </summary>
        private void checkReplyProcessed()
        {
            if (!replyProcessed)
            {
                unmarshallReply();
                replyProcessed = true;
            }
        }

        /// <summary>
        /// Unmarshalls the reply.
        /// </summary>
        private void unmarshallReply()
        {
            try
            {
                msgDoc.XmlResolver = null;
                msgDoc.LoadXml(replyMsg);


                if (!isErrorReply)
                {
                    parseNodes();
                }
                else
                {
                    parseError();
                }


            }
            catch (Exception e)
            {
                log.Error("UnmarshallReply error: " + e.Message);
            }
        }

        /// <summary>
        /// Parses the nodes.
        /// </summary>
        private void parseNodes()
        {
            if (replyMsg.IndexOf("CombinedUnitEntitlement") > 0)
            {
                this.getCombinedUnitEntitlement();
            }
            else if (replyMsg.IndexOf("UnitList") > 0)
            {
                this.getUnitList();
            }

        }

        /// <summary>
        /// Parses the error.
        /// </summary>
        private void parseError()
        {

            String errorCodePath = @"/EIAError/ErrorID";
            string errorDescPath = @"/EIAError/ErrorText";


            System.Xml.XmlNodeList nl = msgDoc.SelectNodes(errorCodePath);
            foreach (System.Xml.XmlNode node in nl)
            {
                errorCode = node.InnerText;
            }
            nl = msgDoc.SelectNodes(errorDescPath);
            foreach (System.Xml.XmlNode node in nl)
            {
                errorDesc = node.InnerText;
            }
        }


        /// <summary>
        /// Gets the product nr.
        /// </summary>
        /// <returns></returns>
        public virtual List<string> ProductNo
        {
            get
            {
                checkReplyProcessed();
                return productNo;
            }
        }

        /// <summary>
        /// Gets the prod desc.
        /// </summary>
        /// <value>The prod desc.</value>
        public virtual string[] ProductDesc
        {
            get
            {
                checkReplyProcessed();
                return productDesc.ToArray();
            }
        }

        /// <summary>
        /// Gets the warranty cd.
        /// </summary>
        /// <value>The warranty cd.</value>
        public virtual string[] WarrantyCd
        {
            get
            {
                checkReplyProcessed();
                return warrantyCd.ToArray();
            }
        }

        /// <summary>
        /// Gets warranty active flag
        /// </summary>
        /// <value>
        /// String representing WarrantyActiveFlag
        /// </value>
        public virtual string[] WarrantyActiveFlag
        {
            get
            {
                checkReplyProcessed();
                return warrantyActiveFlag.ToArray();
            }
        }

        /// <summary>
        /// Gets warranty start date
        /// </summary>
        /// <value>
        /// String representing WarrantyStartDate
        /// </value>
        public virtual string[] WarrantyStartDate
        {
            get
            {
                checkReplyProcessed();
                return warrantyStartDate.ToArray();
            }
        }

        /// <summary>
        /// Gets warranty end date
        /// </summary>
        /// <value>
        /// String representing WarrantyEndDate
        /// </value>
        public virtual string[] WarrantyEndDate
        {
            get
            {
                checkReplyProcessed();
                return warrantyEndDate.ToArray();
            }
        }

        /// <summary>
        /// Gets the contract active flag.
        /// </summary>
        /// <value>The contract active flag.</value>
        public virtual string[] ContractActiveFlag
        {
            get
            {
                checkReplyProcessed();
                return contractActiveFlag.ToArray();
            }
        }

        /// <summary>
        /// Gets the warranty desc.
        /// </summary>
        /// <value>The warranty desc.</value>
        public virtual string[] WarrantyDesc
        {
            get
            {
                checkReplyProcessed();
                return warrantyDesc.ToArray();
            }
        }

        
        /// <summary>
        /// Gets the contract no.
        /// </summary>
        /// <value>The contract no.</value>
        public virtual string[] ContractNo
        {
            get
            {
                checkReplyProcessed();
                return contractNo.ToArray();
            }
        }

        /// <summary>
        /// Gets the grace period.
        /// </summary>
        /// <value>The grace period.</value>
        public virtual string GracePeriod
        {
            get
            {
                checkReplyProcessed();
                return gracePeriod;
            }
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public virtual string ErrorCode
        {
            get
            {
                checkReplyProcessed();
                return errorCode;
            }
        }

        /// <summary>
        /// Gets the error desc.
        /// </summary>
        /// <value>The error desc.</value>
        public virtual string ErrorDesc
        {
            get
            {
                checkReplyProcessed();
                return errorDesc;
            }
        }




        /// <summary>
        /// Get the service notes in the reply.
        /// </summary>
        /// <returns>The service notes xml. If not any notes exists, one env will be 
        /// created with no child nodes -> <ServiceNotes></ServiceNotes> </returns>
        public virtual String ServiceNotes
        {
            get
            {
                checkReplyProcessed();
                return serviceNotes;
            }
        }

        /// <summary>
        /// Gets the combined unit entitlement, which means that all repeating fields will be added to their lists.
        /// </summary>
        private void getCombinedUnitEntitlement()
        {
            string productNoPath = @"/EsReply/CombinedUnitEntitlement/OOS/Product/ProductID";
            string productDescPath = @"/EsReply/CombinedUnitEntitlement/OOS/Product/ProductDescription";
            string warrantyCodePath = @"/EsReply/CombinedUnitEntitlement/Warranty/WarrantyDeterminationCode";
            string warrantyDescPath = @"/EsReply/CombinedUnitEntitlement/Warranty/WarrantyDeterminationDescription";
            string warrantyActiveFlagPath = @"/EsReply/CombinedUnitEntitlement/ActiveWarrantyEntitlement";
            string warrantyStartDatePath = @"/EsReply/CombinedUnitEntitlement/OverallWarrantyStartDate";
            string warrantyEndDatePath = @"/EsReply/CombinedUnitEntitlement/OverallWarrantyEndDate";
            string contractActiveFlagPath = @"/EsReply/CombinedUnitEntitlement/ActiveContractEntitlement";
            string contractPath = @"/EsReply/CombinedUnitEntitlement/Contract/";
            string gracePeriodPath = @"/EsReply/CombinedUnitEntitlement/Warranty/GracePeriod";

            System.Xml.XmlNodeList nl = msgDoc.SelectNodes(productNoPath);
            foreach (System.Xml.XmlNode node in nl)
            {
                productNo.Add(node.InnerText);
            }
            nl = msgDoc.SelectNodes(productDescPath);
            foreach (System.Xml.XmlNode node in nl)
            {
                productDesc.Add(node.InnerText);
            }
            nl = msgDoc.SelectNodes(warrantyCodePath);
            foreach (System.Xml.XmlNode node in nl)
            {
                warrantyCd.Add(node.InnerText);
            }

            nl = msgDoc.SelectNodes(warrantyDescPath);
            foreach (System.Xml.XmlNode node in nl)
            {
                warrantyDesc.Add(node.InnerText);
            }

            nl = msgDoc.SelectNodes(warrantyActiveFlagPath);
            foreach (System.Xml.XmlNode node in nl)
            {
                string warrantyActiveFlag_temp = node.InnerText;
                this.warrantyActiveFlag.Add(warrantyActiveFlag_temp.ToUpper()); // Make uppercase
            }
            nl = msgDoc.SelectNodes(warrantyStartDatePath);
            foreach (System.Xml.XmlNode node in nl)
            {
                warrantyStartDate.Add(node.InnerText);
            }
            nl = msgDoc.SelectNodes(warrantyEndDatePath);
            foreach (System.Xml.XmlNode node in nl)
            {
                warrantyEndDate.Add(node.InnerText);
            }

            nl = msgDoc.SelectNodes(gracePeriodPath);
            foreach (System.Xml.XmlNode node in nl)
            {
                this.gracePeriod = node.InnerText;
            }

           

            nl = msgDoc.SelectNodes(contractActiveFlagPath);
            foreach (System.Xml.XmlNode node in nl)
            {
                string contractActiveFlag_temp = node.InnerText;
                this.contractActiveFlag.Add(contractActiveFlag_temp.ToUpper());
            }
            string temp = contractActiveFlag.Count > 0 ? contractActiveFlag[0] : "";
            if (temp.ToUpper().Equals("TRUE")) // Contract is active we try and retrieve some contract information
            {
                nl = msgDoc.SelectNodes(contractPath + "SvcAgreementID");
                foreach (System.Xml.XmlNode node in nl)
                {
                    this.contractNo.Add(node.InnerText);
                }
                nl = msgDoc.SelectNodes(contractPath + "RedContractID");
                foreach (System.Xml.XmlNode node in nl)
                {
                    this.contractNo.Add(node.InnerText);
                }


                nl = msgDoc.SelectNodes(contractPath + "OOSGroupID");
                foreach (System.Xml.XmlNode node in nl)
                {
                    this.contractNo.Add(node.InnerText);
                }

                nl = msgDoc.SelectNodes(contractPath + "HPCarePackSerialNumber");
                foreach (System.Xml.XmlNode node in nl)
                {
                    this.contractNo.Add(node.InnerText);
                }
            }

            int start = replyMsg.IndexOf("<ServiceNote>");
            if (start >= 0)
            {
                string endTag = "</ServiceNote>";

                int end = replyMsg.LastIndexOf(endTag) + endTag.Length;
                this.serviceNotes = "<ServiceNotes>" + replyMsg.Substring(start, end - start) + "</ServiceNotes>"; // Added a root element for the repeating nodes.
            }
            else
            {
                this.serviceNotes = "<ServiceNotes></ServiceNotes>";
            }


        }


        /// <summary>
        /// Gets the unit list.
        /// </summary>
        private void getUnitList()
        {
            string productNoPath = @"/EsReply/UnitList/Product/ProductID";
            string productDescPath = @"/EsReply/UnitList/Product/ProductDescription";

            System.Xml.XmlNodeList nl = msgDoc.SelectNodes(productNoPath);
            foreach (System.Xml.XmlNode node in nl)
            {
                this.productNo.Add(node.InnerText);
            }
            nl = msgDoc.SelectNodes(productDescPath);
            foreach (System.Xml.XmlNode node in nl)
            {
                this.productDesc.Add(node.InnerText);
            }
        }






    }
}

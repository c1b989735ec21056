#region # using directives #

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using DorreVan.Common.Utility.Logging;

#endregion

namespace DorreVan.Common.Utility
{

    /// <summary>
    /// Retreive content for pillars defined within the application
    /// </summary>
    public class PillarContent : IPillarContent
    {
        #region [ Private Members ]
        
        /// <summary>
        /// Xml Document
        /// </summary>
        private XPathDocument _xml;

        /// <summary>
        /// Xml Navigator
        /// </summary>
        private XPathNavigator _nav;

        /// <summary>
        /// Root node
        /// </summary>
        private String _rootNode = String.Empty;

        /// <summary>
        /// Pillar root
        /// </summary>
        private String _pillarRoot = String.Empty;

        #endregion
                #region [ Constructor ]

        /// <summary>
        /// Initializes a new instance of the <see cref="PillarContent"/> class.
        /// </summary>
        public PillarContent()
        {

            StackFrame[] _frames = new StackTrace().GetFrames();

            for (Int32 i = 1; i < _frames.Length; i++)
            {
                Assembly _caller = Assembly.GetAssembly(_frames[i].GetMethod().DeclaringType);
                String _path = GetContentForAsm(_caller);

                if (_path != null)
                {
                    _xml = new XPathDocument(PillarContentXmlPath, XmlSpace.Preserve);
                    _nav = _xml.CreateNavigator();

                    break;
                }
            }

        }

        #endregion
                #region [ Public Methods ]

        /// <summary>
        /// Gets the content for asm.
        /// </summary>
        /// <param name="asm">The asm.</param>
        /// <returns></returns>
        public String GetContentForAsm(Assembly asm)
        {
            String _path = asm.Location;
            String _pillarRoot = _path.Substring(0, _path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            String _rootNode = String.Format("DorreVan.{0}.Content", asm.ManifestModule.ScopeName.Replace(".dll", "").Replace(".exe", ""));

            String _pillarContentXmlPath = String.Format("{0}{1}.xml", _pillarRoot, _rootNode);

            if (File.Exists(_pillarContentXmlPath))
            {
                this._pillarRoot = _pillarRoot;
                this._rootNode = _rootNode;

                if (Log.IsDebugEnabled)
                {
                    Log.Debug("GetContentForAsm() method result, file:" + _pillarContentXmlPath);
                }

                return _pillarContentXmlPath;
            }
            else
            {
                return null;
            }
            
        }

        #endregion
        
        #region [ Public Properties ]

        /// <summary>
        /// Execute the constructor
        /// </summary>
        public static PillarContent Current
        {
            get
            {
                return new PillarContent();
            }
        }

        /// <summary>
        /// Gets the value of pillar root node.
        /// </summary>
        /// <value>The value of the pillar root node.</value>
        public String PillarRootNode
        {
            get
            {
                return this._rootNode;
            }
        }

        /// <summary>
        /// Gets the pillar root.
        /// </summary>
        /// <value>The pillar root.</value>
        public String PillarRoot
        {
            get
            {
                return this._pillarRoot;
            }
        }

        /// <summary>
        /// Gets the pillar content XML path.
        /// </summary>
        /// <value>The pillar content XML path.</value>
        public String PillarContentXmlPath
        {
            get
            {
                //The code is executed from the Advisor.exe, so the current domain base directory has to be append with the relative 
                //path where the Content folder resides for now its only localization
                String _pillarContentXmlPath = String.Format("{0}{1}.xml", this._pillarRoot, this._rootNode);
                String _contentPath = Assembly.GetEntryAssembly().Location.ToString();
                _contentPath = _contentPath.Remove(_contentPath.LastIndexOf(Path.DirectorySeparatorChar));
                _pillarContentXmlPath = _pillarContentXmlPath.Replace(_contentPath, "").Trim();
                _pillarContentXmlPath = HPCultureInfo.DynamicContentFolder + _pillarContentXmlPath;
                return _pillarContentXmlPath;
            }
        }

        #endregion
                #region [ IPillarContent Methods ]

        /// <summary>
        /// Gets the node value.
        /// </summary>
        /// <param name="nodeName">The node name.</param>
        /// <returns></returns>
        public String GetNodeValue(String nodeName)
        {
            XPathNavigator _result = this._nav == null ? null : this._nav.SelectSingleNode(String.Format("/{0}/Element[@id='{1}']", this._rootNode, nodeName));
            if (_result != null)
            {
                return _result.Value;
            }
            else
            {
                return nodeName;
            }

        }

        /// <summary>
        /// Enum formatter
        /// </summary>
        /// <param name="enumType">The enumtype.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public String EnumFormatter(String enumType, Object value)
        {
            return GetNodeValue(String.Format("{0}.{1}", enumType.ToString(), value.ToString()));
        }

        /// <summary>
        /// String formatter
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public String StringFormatter(String key, Object value)
        {
            try
            {
                return String.Format(GetNodeValue(key), value);
            }
            catch (FormatException _e)
            {
                if (Log.HandleException(_e, MethodBase.GetCurrentMethod().DeclaringType))
                {
                    throw;
                }
                return GetNodeValue(key);
            }
        }

        /// <summary>
        /// Content formatter
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public String ContentFormatter(String key)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("ContentFormatter method for key:" + key + " returns, this.GetNodeValue(key):" + this.GetNodeValue(key));
            }
            return this.GetNodeValue(key);
        }

        #endregion


    }
}

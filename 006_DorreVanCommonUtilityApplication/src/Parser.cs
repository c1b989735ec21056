#region Namespace


using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using DorreVan.Common.Utility.Logging;
#endregion Namespace


namespace DorreVan.Common.Utility.ApplicationFinder
{
    /// <summary>
    /// This class parses the Command line.
    /// </summary>
    static class Parser
    {
        #region Methods

        /// <summary>
        /// Process the Command Line
        /// </summary>
        /// <param name="args">All the command line arguments.</param>
        internal static void ProcessCommandLine(string[] args)
        {
            if (args.Length > 0 && !string.IsNullOrEmpty(args[0]))
            {
                XPathDocument document = null;
                XPathNavigator navigator = null;
                XPathNodeIterator nodeIterator = null;

                try
                {
                    /*The bundle Xml is named ActionBundle.xml, unless a path is configured. It is looked for in the Current Directory, its ActionBundle Directory, or the application's directory.*/
                    document = new XPathDocument(LaunchConfiguration());
                    navigator = document.CreateNavigator();

                    /* Get the Node for action specified, e.g. ProblemSliceHyperlink*/
                    nodeIterator = navigator.Select("/ActionBundle/" + args[0].Trim() + "/Actions");
                    while (nodeIterator.MoveNext())
                    {
                        LaunchParameter(nodeIterator.Current.SelectChildren(XPathNodeType.Element));
                    }
                }
                catch (Exception ex)
                {
                    bool rethrowException = Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType);
                    if (rethrowException)
                    {
                        throw;
                    }
                }
                finally
                {
                    document = null;
                    navigator = null;
                    nodeIterator = null;
                }
            }
        }

        /// <summary>
        /// Returns the ActionBundle configuration Xml Path
        /// </summary>
        private static string LaunchConfiguration()
        {
            string xmlPath = Environment.ExpandEnvironmentVariables(AppConfigReader("ActionBundlePath") == null ? string.Empty : AppConfigReader("ActionBundlePath"));

            if (!File.Exists(xmlPath))
            {
                xmlPath = Environment.CurrentDirectory + @"\ActionBundle\ActionBundle.xml";

                if (!File.Exists(xmlPath))
                {
                    xmlPath = Environment.CurrentDirectory + @"\ActionBundle.xml";
                    if (!File.Exists(xmlPath))
                    {
                        string currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        xmlPath = currentDirectory + @"\ActionBundle.xml";

                        if (!File.Exists(xmlPath))
                        {
                            xmlPath = currentDirectory + @"\ActionBundle\ActionBundle.xml";
                        }
                    }
                }
            }

            return xmlPath;
        }

        /// <summary>
        /// Launches the Parameters passed from the config file
        /// </summary>
        /// <param name="nodes">XPath Nodes</param>
        private static bool LaunchParameter(XPathNodeIterator nodes)
        {
            List<string> parm = null;
            XPathNavigator node = null;
            XPathNodeIterator nodeIterator = null;

            try
            {
                while (nodes.MoveNext())
                {
                    node = nodes.Current;
                    nodeIterator = node.SelectDescendants(XPathNodeType.Text, false);

                    /* Initialize the list with the size of the count that is already 
                     * retrieved */
                    parm = new List<string>(nodeIterator.Count);

                    while (nodeIterator.MoveNext())
                    {
                        parm.Add(nodeIterator.Current.Value.Trim());
                    }

                    if (TryLaunchApplication(parm))
                    {
                        return true;
                    }

                }

                return false;
            }
            finally
            {
                parm = null;
                node = null;
                nodeIterator = null;
            }
        }


        /// <summary>
        /// Reads from the Config file
        /// </summary>
        /// <param name="key">Key to read</param>
        /// <returns>Value of Key</returns>
        private static string AppConfigReader(string key)
        {
            return Convert.ToString(ConfigurationManager.AppSettings[key]);
        }


        /// <summary>
        /// This method calls a launcher interface to launch the application
        /// </summary>
        /// <param name="Parm">Parameters in a List</param>
        private static bool TryLaunchApplication(List<string> Parm)
        {
            try
            {
                Log.Info("Launching Universal Launcher with params:" + string.Join(" ", Parm));
                UniversalLauncher.Instance.Launch(Parm.ToArray());

                // 8012 is for ProToolAborted
                if (UniversalLauncher.ExitCode == 0 || UniversalLauncher.ExitCode == 8012)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Error("Error while launching UL with params:" + string.Join(" ", Parm) + ", Exception: " + ex);
                return false;
            }
        }

        #endregion Methods
    }
}

/*
 * Evaluates a boolean condition expression written as XML and stores the outcome in
 * ConditionsResult as well as returning it. ConditionsProcessor parses ConditionsStatement into an
 * XmlDocument, registers the hpswc prefix, and dispatches on ConditionsType. The HPEC path walks
 * nested And, Or and Condition elements recursively, while the MSWC path combines every element
 * named condition. Each HPEC leaf becomes ClassCondition XML, taken either from a fragment in the
 * same document with a matching ConditionKey or from a fixed template, and is deserialized. Its
 * Execute then finds a type, optionally creates an instance, and invokes a named method by
 * reflection; the leaf holds when the method's string result matches the Result attribute. One
 * instance keeps the last statement, type, namespace manager and result between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using DorreVan.Common.Utility.Logging;
using Microsoft.Win32;
using nsRegistry;

namespace DorreVan.Common.Utility
{
  public class ConditionsProcessor
  {
    #region Member Variables

    /// <summary>
    /// Evaluate replaces this on every run, and HPECConditions needs it for its prefixed XPath, so
    /// it must be set before that path runs.
    /// </summary>
    private System.Xml.XmlNamespaceManager m_Nsmgr;
    private string conditionsStatement;
    private bool conditionsResult;
    /// <summary>
    /// Defaults to HPEC, so the parameterless Evaluate takes the HPEC path unless ConditionsType
    /// was set.
    /// </summary>
    private ConditionsTypeEnum conditionsType = ConditionsTypeEnum.HPEC;

    #region - Public Member Variables -

    /// <summary>
    /// For ConditionsType;
    /// </summary>
    public enum ConditionsTypeEnum
    {
      HPEC,
      MSWC
    }

    #endregion - Public Member Variables -

    #endregion

    public ConditionsProcessor()
    {
    }

    #region Properties

    public System.Xml.XmlNamespaceManager Nsmgr
    {
      get
      {
        return m_Nsmgr;
      }

      set
      {
        m_Nsmgr = value;
      }
    }

    public string ConditionsStatement
    {
      get
      {
        return conditionsStatement;
      }

      set
      {
        conditionsStatement = value;
      }
    }

    public bool ConditionsResult
    {
      get
      {
        return conditionsResult;
      }
      set
      {
        conditionsResult = value;
      }
    }

    public ConditionsTypeEnum ConditionsType
    {
      get
      {
        return conditionsType;
      }
      set
      {
        conditionsType = value;
      }
    }

    #endregion

    /// <summary>
    /// For Logging.....
    /// </summary>
    public void AddLogRecord(string p)
    {
    }

    public void AddLogRecord(Exception ex)
    {

    }

    public void AddLogRecord(Exception ex, string message)
    {
    }

    public bool Evaluate(string conditionsStatement, ConditionsTypeEnum conditionsType)
    {
      // Both arguments are written into the instance fields, so a later parameterless Evaluate
      // call reuses them.
      this.conditionsStatement = conditionsStatement;
      this.conditionsType = conditionsType;
      return Evaluate();
    }

    /// <summary>
    /// Loads the statement, registers the prefix, dispatches, then returns the stored field. A
    /// ConditionsType outside the two enum members matches no case, so the result left by the
    /// previous run is returned, which is false on a new instance.
    /// </summary>
    public bool Evaluate()
    {
      System.Xml.XmlDocument conditionsDocument;
      System.Xml.XmlNamespaceManager conditionsDocumentNsmgr;

      conditionsDocument = LoadConditionsXml();

      conditionsDocumentNsmgr = new System.Xml.XmlNamespaceManager(conditionsDocument.NameTable);
      // The prefix has to be registered on a manager built from this document's NameTable, because
      // HPECConditions queries hpswc:Conditions through it.
      conditionsDocumentNsmgr.AddNamespace("hpswc", "http://components.example/feeds/ww/ns/SWComponent.htm");
      Nsmgr = conditionsDocumentNsmgr;

      switch (conditionsType)
      {
        case ConditionsTypeEnum.HPEC:
          HPECConditions(conditionsDocument);
          break;
        case ConditionsTypeEnum.MSWC:
          MSWCConditions(conditionsDocument);
          break;
      }
      return conditionsResult;
    }

    /// <summary>
    /// Creates a new XML document from the conditionsstatement, and returns the same....
    /// </summary>
    /// <returns></returns>
    private System.Xml.XmlDocument LoadConditionsXml()
    {
      // A null or empty statement is rejected by throwing, not treated as false.
      if (string.IsNullOrEmpty(conditionsStatement))
      {
        Log.Info("No Condition Statement, so throwing Exception...");
        throw new Exception("No Condition Statement");
      }
      System.Xml.XmlDocument conditionsDocument;
      conditionsDocument = new System.Xml.XmlDocument();
      // With no resolver, LoadXml does not fetch external DTDs or entities that the statement
      // refers to.
      conditionsDocument.XmlResolver = null;
      try
      {
        if (Log.IsDebugEnabled)
        {
          Log.Debug("Loading Conditions Statement" + conditionsStatement);
        }
        conditionsDocument.LoadXml(conditionsStatement);
      }
      catch (Exception exc)
      {
        // If the logging policy swallows the parse error, the returned document has no
        // DocumentElement, so HPECConditions fails on it and goes through its own handler.
        if (Log.HandleException(exc, "Propagate Policy"))
        {
          throw;
        }
      }
      return conditionsDocument;
    }

    /// <summary>
    /// Only the first child of the root's hpswc:Conditions element is evaluated, so that element is
    /// expected to hold a single top-level And, Or or Condition. If an exception is swallowed, the
    /// stored result stays false.
    /// </summary>
    private void HPECConditions(System.Xml.XmlDocument conditionDocument)
    {
      bool retVal = false;
      try
      {
        System.Xml.XmlElement conditionsNodeFirstChildElement = (System.Xml.XmlElement)(conditionDocument.DocumentElement.SelectSingleNode("hpswc:Conditions", Nsmgr).FirstChild);
        retVal = EvaluateHPECExpression(conditionsNodeFirstChildElement);
      }
      catch (Exception exc)
      {
        if (Log.HandleException(exc, "Propagate Policy"))
        {
          throw;
        }
      }
      conditionsResult = retVal;
    }

    /// <summary>
    /// Recursive evaluator for one node. Names are compared with their prefix included and ignoring
    /// case, so any other name, including one with a different prefix, evaluates to false. And
    /// combines its children with &amp;&amp; and Or combines them with ||, both starting from the
    /// first child's value. Because of short-circuiting, once an And is false or an Or is true, the
    /// remaining children and their reflected methods are not run. An And or Or with no children
    /// gives false before Invert is applied.
    /// </summary>
    private bool EvaluateHPECExpression(System.Xml.XmlNode nda)
    {
      bool retVal = false;
      if (nda == null)
      {
        return retVal;
      }
      try
      {
        if (nda.Name.Equals("hpswc:And", StringComparison.OrdinalIgnoreCase))
        {
          bool valChild = false;
          System.Xml.XmlAttribute invert = nda.Attributes["Invert"];

          if (nda.HasChildNodes)
          {
            System.Xml.XmlElement childElement = (System.Xml.XmlElement)nda.FirstChild;
            valChild = EvaluateHPECExpression(childElement);

            while (childElement.NextSibling != null)
            {
              childElement = (System.Xml.XmlElement)childElement.NextSibling;
              valChild = valChild && EvaluateHPECExpression(childElement);
            }
          }

          // Invert takes effect only for yes, 1 or true, ignoring case; any other value, or no
          // attribute, keeps the result. Example: an And of true and false gives false, and
          // Invert="Yes" turns that into true.
          if (invert != null && (invert.Value.Equals("yes", StringComparison.OrdinalIgnoreCase) || invert.Value.Equals("1", StringComparison.OrdinalIgnoreCase) || invert.Value.Equals("true", StringComparison.OrdinalIgnoreCase)))
          {
            retVal = !valChild;
          }
          else
          {
            retVal = valChild;
          }
        }
        else if (nda.Name.Equals("hpswc:Or", StringComparison.OrdinalIgnoreCase))
        {
          bool valChild = false;
          System.Xml.XmlAttribute invert = nda.Attributes["Invert"];

          if (nda.HasChildNodes)
          {
            System.Xml.XmlElement childElement = (System.Xml.XmlElement)nda.FirstChild;
            valChild = EvaluateHPECExpression(childElement);

            while (childElement.NextSibling != null)
            {
              childElement = (System.Xml.XmlElement)childElement.NextSibling;
              valChild = valChild || EvaluateHPECExpression(childElement);
            }
          }

          if (invert != null && (invert.Value.Equals("yes", StringComparison.OrdinalIgnoreCase) || invert.Value.Equals("1", StringComparison.OrdinalIgnoreCase) || invert.Value.Equals("true", StringComparison.OrdinalIgnoreCase)))
          {
            retVal = !valChild;
          }
          else
          {
            retVal = valChild;
          }
        }
        else if (nda.Name.Equals("hpswc:Condition", StringComparison.OrdinalIgnoreCase))
        {
          // Name and Result are required; if either is missing, the resulting
          // NullReferenceException goes to this method's handler.
          string keyName = nda.Attributes["Name"].Value;

          string requiredResult = nda.Attributes["Result"].Value;
          // Looks for a ClassCondition definition three levels below the document root whose
          // ConditionKey equals Name. If none is found, a template is built from this Condition's
          // own content.
          System.Xml.XmlElement CondNodeFragment = (System.Xml.XmlElement)(nda.OwnerDocument.SelectSingleNode("/*/*/*[@ConditionKey='" + keyName + "']"));

          string sXmlNode;
          if (CondNodeFragment == null)
          {
            sXmlNode = DecorateXml(nda);
          }
          else
          {
            sXmlNode = CondNodeFragment.OuterXml;
          }

          // Null means that the XML could not be turned into an object and the error was not
          // propagated, or that DecorateXml had no template for this Name.
          ClassCondition conditionAResult = CreateClassConditionObject(sXmlNode);
          if (conditionAResult == null)
          {
            Log.Info("Throwing exception, defaulting to any bool value might enable content, let the caller decide,Create ClassCondition Object failed... ");
            throw new Exception("Create ClassCondition Object failed");
          }

          string conditionValue = conditionAResult.Execute();
          // The comparison ignores case. Example: File.Exists returning true becomes the string
          // "True", which matches Result="true".
          bool retVal1 = conditionValue.Equals(requiredResult, StringComparison.OrdinalIgnoreCase);

          System.Xml.XmlAttribute invert = nda.Attributes["Invert"];

          if (invert != null && (invert.Value.Equals("yes", StringComparison.OrdinalIgnoreCase) || invert.Value.Equals("1", StringComparison.OrdinalIgnoreCase) || invert.Value.Equals("true", StringComparison.OrdinalIgnoreCase)))
          {
            retVal = !retVal1;
          }
          else
          {
            retVal = retVal1;
          }
        }
      }
      catch (Exception exc)
      {
        // If the exception is swallowed, this node counts as false inside its enclosing And or Or.
        if (Log.HandleException(exc, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType))
        {
          throw;
        }
      }
      return retVal;
    }

    /// <summary>
    /// Handles four built-in keys: FileExist, RegKeyExist, RegNameExist and RegDataExist. It wraps
    /// the Condition's inner XML, which carries the parameter list, in a template that names the
    /// class and method to call. Any other Name returns null.
    /// </summary>
    private string DecorateXml(System.Xml.XmlNode xmlNode)
    {
      string returnXml = null;

      string keyName = xmlNode.Attributes["Name"].Value;
      if (keyName.Equals("FileExist", StringComparison.OrdinalIgnoreCase))
      {
        // Names the static System.IO.File.Exists, so Execute creates no instance. Execute loads
        // System.dll only if a file by that name exists relative to the current directory;
        // otherwise the class name is resolved with Type.GetType.
        returnXml = string.Format("<ClassCondition ConditionKey=\"FileExist\" xmlns:hpswc=\"http://components.example/feeds/ww/ns/SWComponent.htm\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">{0}<ClassName>System.IO.File</ClassName><MethodName>Exists</MethodName><IsStaticMethod>true</IsStaticMethod><AssemblyFileName>System.dll</AssemblyFileName></ClassCondition>", xmlNode.InnerXml);
      }
      else if (keyName.Equals("RegKeyExist", StringComparison.OrdinalIgnoreCase))
      {
        // The registry templates name instance methods, so Execute creates the class through its
        // parameterless constructor before invoking.
        returnXml = string.Format("<ClassCondition ConditionKey=\"RegKeyExist\" xmlns:hpswc=\"http://components.example/feeds/ww/ns/SWComponent.htm\"  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">{0}<ClassName>DorreVan.Common.Utility.HPRegistry</ClassName><MethodName>KeyExist</MethodName><IsStaticMethod>false</IsStaticMethod><AssemblyFileName>System.dll</AssemblyFileName></ClassCondition>", xmlNode.InnerXml);
      }
      else if (keyName.Equals("RegNameExist", StringComparison.OrdinalIgnoreCase))
      {
        returnXml = string.Format("<ClassCondition ConditionKey=\"RegNameExist\" xmlns:hpswc=\"http://components.example/feeds/ww/ns/SWComponent.htm\"  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">{0}<ClassName>DorreVan.Common.Utility.HPRegistry</ClassName><MethodName>NameExist</MethodName><IsStaticMethod>false</IsStaticMethod><AssemblyFileName>System.dll</AssemblyFileName></ClassCondition>", xmlNode.InnerXml);
      }
      else if (keyName.Equals("RegDataExist", StringComparison.OrdinalIgnoreCase))
      {
        returnXml = string.Format("<ClassCondition ConditionKey=\"RegDataExist\" xmlns:hpswc=\"http://components.example/feeds/ww/ns/SWComponent.htm\"  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">{0}<ClassName>DorreVan.Common.Utility.HPRegistry</ClassName><MethodName>DataExist</MethodName><IsStaticMethod>false</IsStaticMethod><AssemblyFileName>System.dll</AssemblyFileName></ClassCondition>", xmlNode.InnerXml);
      }
      return returnXml;
    }

    /// <summary>
    /// This method converts a string into xml and then returns the equivalent object...
    /// </summary>
    /// <param name="classConditionObjectString"></param>
    /// <returns></returns>
    public ClassCondition CreateClassConditionObject(string classConditionObjectString)
    {
      // Deserializes the string into a ClassCondition and links it back to this processor. Null is
      // returned on any failure the logging policy does not propagate. A null string makes the
      // StringReader constructor throw, and that lands in the outer catch.
      ClassCondition classConditionObject = null;
      System.Xml.Serialization.XmlSerializer XS = new System.Xml.Serialization.XmlSerializer(typeof(ClassCondition));
      try
      {
        using (StringReader XR = new StringReader(classConditionObjectString))
        {
          try
          {
            classConditionObject = (ClassCondition)XS.Deserialize(XR);
            // Execute writes its parameter debug line only while this back-reference is set. Its
            // catch block consults the logging policy only in that case too, and otherwise
            // swallows the error.
            classConditionObject.ConditionProcessor = this;
          }
          catch (Exception ex)
          {
            Log.Error("Error while deserializing..." + ex);
            if (Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType))
            {
              throw;
            }
          }
          finally
          {
            XR.Close();
          }
        }
      }
      catch (Exception exc)
      {
        if (Log.HandleException(exc, MethodBase.GetCurrentMethod().DeclaringType))
        {
          throw;
        }
      }
      return classConditionObject;
    }

    /// <summary>
    /// Requires every condition element to be true. The fold starts at true, so a document with
    /// none of them yields true, and after the first false the remaining nodes are skipped by
    /// short-circuiting.
    /// </summary>
    private void MSWCConditions(System.Xml.XmlDocument conditionDocument)
    {
      bool retVal = true;
      try
      {
        System.Xml.XmlNodeList conditionNodes;
        conditionNodes = conditionDocument.GetElementsByTagName("condition");
        foreach (System.Xml.XmlNode conditionNode in conditionNodes)
        {
          retVal = retVal && EvaluateMSWCExpression(conditionNode);
        }
      }
      catch (Exception exc)
      {
        if (Log.HandleException(exc, "Propagate Policy"))
        {
          throw;
        }
      }
      conditionsResult = retVal;
    }

    private bool EvaluateMSWCExpression(System.Xml.XmlNode conditionNode)
    {
      bool retVal = false;
      System.Xml.XmlAttribute invertAtt = conditionNode.Attributes["invert"];
      System.Xml.XmlAttribute nameAtt = conditionNode.Attributes["name"];

      if (nameAtt.Value.Equals("shcond://v1#RegvalEquals", StringComparison.OrdinalIgnoreCase))
      {
      }
      else if (nameAtt.Value.Equals("shcond://v1#RegvalExists", StringComparison.OrdinalIgnoreCase))
      {
      }
      else if (nameAtt.Value.Equals("shcond://v1#RegkeyExists", StringComparison.OrdinalIgnoreCase))
      {
      }
      else if (nameAtt.Value.Equals("shcond://v1#IsMachineOnDomain", StringComparison.OrdinalIgnoreCase))
      {
      }
      else if (nameAtt.Value.Equals("shcond://v1#IsUserAdmin", StringComparison.OrdinalIgnoreCase))
      {
      }
      else if (nameAtt.Value.Equals("shcond://v1#IsAuxdisplayConnected", StringComparison.OrdinalIgnoreCase))
      {
      }
      else if (nameAtt.Value.Equals("shcond://v1#IsMobilePC", StringComparison.OrdinalIgnoreCase))
      {
      }
      else if (nameAtt.Value.Equals("shcond://v1#IsOfflineFilesEnabled", StringComparison.OrdinalIgnoreCase))
      {
      }
      else if (nameAtt.Value.Equals("shcond://v1#SkuEquals", StringComparison.OrdinalIgnoreCase))
      {
      }
      else if (nameAtt.Value.Equals("shcond://v1#IsTabletPC", StringComparison.OrdinalIgnoreCase))
      {
      }
      else if (nameAtt.Value.Equals("shcond://v1#IsTouchAvailable", StringComparison.OrdinalIgnoreCase))
      {
      }
      else if (nameAtt.Value.Equals("shcond://v1#DateInRange", StringComparison.OrdinalIgnoreCase))
      {
      }
      return retVal;
    }
  }

  /// <summary>
  /// Describes a method call whose string result serves as a condition value: the class, an
  /// optional assembly file, the method, whether to instantiate, and typed parameters.
  /// CreateClassConditionObject fills it through XmlSerializer.
  /// </summary>
  [Serializable()]
  public class ClassCondition
  {
    private ConditionsProcessor conditionProcessor;
    private string m_Id;
    /// <summary>
    /// Execute expects each item to be an object[] whose first entry is the type attribute and
    /// whose second is the text node holding the value.
    /// </summary>
    private object[] m_ConditionParam;
    private string m_ClassName;
    private string m_MethodName;
    private bool m_IsStaticMethod;
    private string m_AssemblyFileName;

    public ClassCondition()
    {
      // An absent IsStaticMethod element therefore means an instance is created before the call.
      m_IsStaticMethod = false;
    }

    [System.Xml.Serialization.XmlAttributeAttribute(Namespace = "http://components.example/feeds/ww/ns/SWComponent.htm")]
    public string ConditionKey
    {
      get
      {
        return m_Id;
      }
      set
      {
        m_Id = value;
      }
    }

    [System.Xml.Serialization.XmlArrayAttribute(Namespace = "http://components.example/feeds/ww/ns/SWComponent.htm")]
    public object[] ConditionParam
    {
      get
      {
        return m_ConditionParam;
      }
      set
      {
        m_ConditionParam = value;
      }
    }

    public string ClassName
    {
      get
      {
        return m_ClassName;
      }
      set
      {
        m_ClassName = value;
      }
    }

    /// <summary>
    /// Set by CreateClassConditionObject; Execute's logging and error propagation depend on it
    /// being non-null.
    /// </summary>
    internal ConditionsProcessor ConditionProcessor
    {
      get
      {
        return conditionProcessor;
      }
      set
      {
        conditionProcessor = value;
      }
    }

    public string MethodName
    {
      get
      {
        return m_MethodName;
      }
      set
      {
        m_MethodName = value;
      }
    }

    public bool IsStaticMethod
    {
      get
      {
        return m_IsStaticMethod;
      }
      set
      {
        m_IsStaticMethod = value;
      }
    }

    public string AssemblyFileName
    {
      get
      {
        return m_AssemblyFileName;
      }
      set
      {
        m_AssemblyFileName = value;
      }
    }

    /// <summary>
    /// Resolves the type, creates an instance unless the method is static, converts the parameters,
    /// and invokes MethodName. The result's ToString is returned, and a null result becomes an
    /// empty string. If an error is not propagated, the initial empty string is returned.
    /// </summary>
    public string Execute()
    {
      object objClassObject = null;
      object resultVal = string.Empty;
      object[] conditionParams = null;
      string conditionDesc = "";
      try
      {
        // Environment variables in the file name are expanded first. If the expanded path names an
        // existing file, that assembly is loaded and searched. Otherwise Type.GetType is used,
        // which, for a name without an assembly qualifier, searches only the executing assembly
        // and the core library.
        string asmFileName = Environment.ExpandEnvironmentVariables(AssemblyFileName);
        Log.Debug("Execute() " + asmFileName);
        Type typeClass;
        try
        {
          if (File.Exists(asmFileName))
          {
            Assembly asmClass = Assembly.LoadFrom(asmFileName);
            typeClass = asmClass.GetType(ClassName);
          }
          else
          {
            typeClass = Type.GetType(ClassName);
          }
        }
        catch (Exception ex)
        {
          if (Log.HandleException(ex, MethodBase.GetCurrentMethod().DeclaringType))
          {
            throw;
          }
          // When the load error is swallowed, resolution falls back to Type.GetType.
          typeClass = Type.GetType(ClassName);
        }
        if (!IsStaticMethod)
        {
          objClassObject = Activator.CreateInstance(typeClass);
        }
        // Each parameter's type attribute picks its conversion: xs:string stays text, xs:int goes
        // through Int32.Parse, xs:long through Int64.Parse, and anything else stays text. Example:
        // xs:int with text 42 becomes a boxed int 42. Text that does not parse throws
        // FormatException.
        if (m_ConditionParam != null)
        {
          // Create an array of objects
          int len = m_ConditionParam.Length;
          conditionParams = new object[len];
          for (int i = 0; i < len; i++)
          {
            object[] tmpCondition = (object[])m_ConditionParam[i];
            System.Xml.XmlAttribute attVal = (System.Xml.XmlAttribute)tmpCondition[0];
            System.Xml.XmlText txtVal = (System.Xml.XmlText)tmpCondition[1];
            if (attVal.Value.ToString().Equals("xs:string", StringComparison.OrdinalIgnoreCase))
            {
              conditionParams[i] = txtVal.Value.ToString();
            }
            else if (attVal.Value.ToString().Equals("xs:int", StringComparison.OrdinalIgnoreCase))
            {
              conditionParams[i] = Int32.Parse(txtVal.Value.ToString());
            }
            else if (attVal.Value.ToString().Equals("xs:long", StringComparison.OrdinalIgnoreCase))
            {
              conditionParams[i] = Int64.Parse(txtVal.Value.ToString());
            }
            else
            {
              conditionParams[i] = txtVal.Value.ToString();
            }
            // Only string parameters get environment variables expanded, so a path written with
            // %ProgramFiles% is resolved before the call.
            if (conditionParams[i].GetType() == typeof(string))
            {
              string tempValue = (string)conditionParams[i];
              conditionParams[i] = Environment.ExpandEnvironmentVariables(tempValue);
            }
            // After the loop this holds the last parameter, and only the final debug line uses it.
            conditionDesc = conditionParams[i].ToString();
          }
          if (conditionProcessor != null)
          {
            string param = string.Empty;
            if (conditionParams.Length > 0)
            {
              param = conditionParams[0].ToString();
            }
            Log.Debug("Excute() " + MethodName + " " + param);
          }
        }
        // The default binder picks the overload that matches the converted parameter types.
        // objClassObject is null for static methods. With no ConditionParam, conditionParams stays
        // null and a parameterless method is called.
        resultVal = typeClass.InvokeMember(MethodName,
          BindingFlags.InvokeMethod, null, objClassObject, conditionParams);
        if (resultVal == null)
        {
          resultVal = string.Empty;
        }
      }
      catch (Exception exc)
      {
        // Without a processor attached, the exception is swallowed unconditionally and the empty
        // result is returned.
        if (conditionProcessor != null)
        {
          string ClassName = string.Empty;
          if (this.ConditionParam != null)
          {
            if (this.ConditionParam.Length > 0)
            {
              object paramValue = this.ConditionParam[0];
              ClassName = paramValue.ToString();
            }
          }

          if (Log.HandleException(exc, MethodBase.GetCurrentMethod().DeclaringType))
          {
            throw;
          }
        }
      }
      Log.Debug("Execute method result is " + resultVal.ToString() + " for " + MethodName.ToString() + " on:  " + conditionDesc);
      return resultVal.ToString();
    }
  }
}

/*
 * Keeps one shared logger instance over CDiagnostic and turns messages, exceptions and stack
 * traces into log entries. InitLogHandler or GetLogHandler creates the instance on first use,
 * which truncates the log file and writes a timestamp line; later calls return the same object.
 * The AddLog overloads funnel down to the four-argument form. That form describes the current and
 * calling frames, keeps those selected by StackMethodInfo, joins them with the title into lines
 * and passes the text to SaveDataToLogFile. GetAllStackMethodsTrace is a separate static helper
 * that renders a whole stack as text without writing it.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Reflection;

namespace DorreVan.Common.Utility
{
    public class CDiagnosticLog : CDiagnostic
    {
        private static CDiagnosticLog objLogHandler;
        private static string nameLogFile           = "dorreVan.log.txt";
        /// <summary>
        /// Default size limit in bytes, used unless InitLogHandler receives a positive value before
        /// the instance exists.
        /// </summary>
        private static long lenghtLogFile           = 10000;

        private CDiagnosticLog(string _name_log_file, long _max_log_file_lenght):base(_name_log_file,_max_log_file_lenght)
        {
            this.InitLogFile();
            this.AddLog("---"+DateTime.Now+"---");
        }

        /// <summary>
        /// Arguments only matter on the first call; once the instance exists they are ignored. A
        /// null name or a length of zero or less keeps the default, so (null, 0) opens
        /// "dorreVan.log.txt" with a 10000-byte cap.
        /// </summary>
        public static CDiagnosticLog InitLogHandler(string _name_log_file, long _max_log_file_lenght)
        {
            if(objLogHandler  == null)
            {
                nameLogFile         = (_name_log_file == null) ? nameLogFile : _name_log_file;
                lenghtLogFile       = (_max_log_file_lenght <= 0) ? lenghtLogFile : _max_log_file_lenght;
                objLogHandler       = new CDiagnosticLog(nameLogFile,lenghtLogFile);
            }
            return objLogHandler;
        }

        public static CDiagnosticLog GetLogHandler()
        {
            if(objLogHandler == null)
            {
                objLogHandler = new CDiagnosticLog(nameLogFile,lenghtLogFile);
            }
            return objLogHandler;
        }

        /// <summary>
        /// Frame 0 is described as the current method. A -1 result, or a stack with fewer than two
        /// frames, stops here and leaves the calling string null. Otherwise a 0 result selects
        /// frame 1 as the caller. A FrameCount result, meaning frame 0 had no file name, selects
        /// the last frame, FrameCount - 1.
        /// </summary>
        private int GetStackMethods(StackTrace _obj_st, LevelDiagnosticInfo _obj_ldi, ref string _current_method, ref string _calling_method)
        {
            int iCallBackMethod = 0;
            iCallBackMethod = GetStringMethodInfo(_obj_st,iCallBackMethod,_obj_ldi,ref _current_method);
            if(iCallBackMethod == -1 || _obj_st.FrameCount < 2)
            {
                return iCallBackMethod;
            }
            iCallBackMethod = ((iCallBackMethod==0)?(iCallBackMethod+1):(iCallBackMethod-1));
            this.GetStringMethodInfo(_obj_st,iCallBackMethod,_obj_ldi,ref _calling_method);
            return iCallBackMethod;
        }

        public static string GetAllStackMethodsTrace(Exception _obj_exception)
        {
            StackTrace objStackTrace;
            if(_obj_exception == null)
            {
                objStackTrace = new StackTrace(true);
            }
            else
            {
                objStackTrace = new StackTrace(_obj_exception,true);
            }
            
            string strNewLine = Environment.NewLine;
            StringBuilder objSB = new StringBuilder(255);

            for (int i=0; i < objStackTrace.FrameCount; i++)
            {
                StackFrame objSF = objStackTrace.GetFrame(i);
                objSB.Append("   at ");
                MethodBase objMB = objSF.GetMethod();
                Type strClassName = objMB.DeclaringType;
                if (strClassName != null)
                {
                    if(strClassName.Namespace!=null)
                    {
                        objSB.Append(strClassName.Namespace);
                        if(objSB!=null) objSB.Append(".");
                    }
                    objSB.Append( strClassName.Name);
					objSB.Append(".");
                }
                objSB.Append( objMB.Name);
                objSB.Append("(");
                ParameterInfo[] objParams = objMB.GetParameters();
                for (int j=0; j<objParams.Length;j++)
                {
                    string paramName = "<UnknownType>";
                    if (objParams[j].ParameterType != null)
                        paramName = objParams[j].ParameterType.Name;
                    objSB.Append((j!=0? ", " : "") + paramName + " " + objParams[j].Name);
                }
                objSB.Append(")");
                // File and line are added only when the frame has an IL offset and a file name is
                // available.
                if(objSF.GetILOffset()!=-1)
                {
                    string objFileName = objSF.GetFileName();
                    if(objFileName!=null)
                    {
                        objSB.Append(" in " + objFileName + ":line " + objSF.GetFileLineNumber());
                    }
                }
                if(i!=objStackTrace.FrameCount-1)
                {
                    objSB.Append(strNewLine);
                }
            }
            return objSB.ToString();
        }
        

        public void AddLog(string _message)
        {
            SaveDataToLogFile(_message);
        }

        public void AddLog(Exception _obj_exception)
        {
            StackTrace objStackTrace;
            if(_obj_exception == null)
            {
                // Without an exception the trace starts at this method, so this method is logged
                // as the current method and its caller comes next.
                objStackTrace = new StackTrace(true);
            }
            else
            {
                objStackTrace = new StackTrace(_obj_exception,true);
            }
            this.AddLog(_obj_exception == null ? null : _obj_exception.Message, objStackTrace ,LevelDiagnosticInfo.eAllMethodInfo);
        }

        public void AddLog(string _message, StackTrace _obj_stack_trace)
        {
            AddLog(_message, _obj_stack_trace,LevelDiagnosticInfo.eAllMethodInfo);
        }

        public void AddLog(string _message, StackTrace _obj_stack_trace,LevelDiagnosticInfo _obj_ldi)
        {
            AddLog(_message, _obj_stack_trace,_obj_ldi,StackMethodInfo.eBothMethods);
        }

        public void AddLog(string _message, StackTrace _obj_st, LevelDiagnosticInfo _obj_ldi,StackMethodInfo _obj_sfi)
        {
            string strCurrentMethodInfo = null;
            string strCallingMethodInfo = null;

            this.GetStackMethods(_obj_st, _obj_ldi, ref strCurrentMethodInfo, ref strCallingMethodInfo);
            // eBothMethods keeps both strings and eCurrentMethod drops the caller. eCallingMethod
            // drops the current method, and any other value drops both, leaving only the title.
            switch(_obj_sfi)
            {
                case StackMethodInfo.eBothMethods:
                    break;
                case StackMethodInfo.eCurrentMethod:
                {
                    strCallingMethodInfo = null;
                    break;
                }
                default:
                {
                    strCurrentMethodInfo = null;
                    if(_obj_sfi != StackMethodInfo.eCallingMethod)
                    {
                        strCallingMethodInfo = null;
                    }
                    break;
                }
            }
            this.AddLog(CreateLogFileData(_message, strCurrentMethodInfo, strCallingMethodInfo));
        }

        /// <summary>
        /// Each non-null part becomes its own line, with the title first and prefixed by "Title :
        /// ". If all three parts are null the result is null, and SaveDataToLogFile then writes
        /// just a newline.
        /// </summary>
        private string CreateLogFileData(string _title_of_message, string _current_method_info, string _calling_method_info)
        {
            string strDataInfo = null;
            if(_title_of_message != null)
            {
                strDataInfo += "Title : "+_title_of_message;
                strDataInfo += Environment.NewLine;
            }

            if(_current_method_info != null)
            {
                strDataInfo += _current_method_info;
                strDataInfo += Environment.NewLine;
            }
            
            if(_calling_method_info != null)
            {
                strDataInfo += _calling_method_info;
                strDataInfo += Environment.NewLine;
            }
            return strDataInfo;
        }
    }
}

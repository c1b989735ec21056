/*
 * Writes diagnostic text to a size-capped log file in the Temp folder and formats stack frames as
 * method descriptions for derived classes. InitLogFile must succeed before SaveDataToLogFile
 * writes anything, because writing depends on the flag it sets. Each write takes one lock, checks
 * the file size first, and recreates the file once it has grown past the limit.
 * GetStringMethodInfo renders one StackTrace frame, with the level of detail chosen by
 * LevelDiagnosticInfo.
 */
using System;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace DorreVan.Common.Utility
{
    public abstract class CDiagnostic : IDisposable
    {
        private string nameLogFile;
        private string pathLogFile;
        private FileStream objFStream;
        private StreamWriter objSWriter;
        private bool bDisposed;
        /// <summary>
        /// Serialises SaveDataToLogFile so that the size check, rollover and write from different
        /// threads happen one at a time.
        /// </summary>
        private object thisLock;
        private long maxFileLenght;
        private bool bInitLogFile;

        public CDiagnostic(string _name_log_file, long _max_log_file_lenght)
		{
            nameLogFile		= _name_log_file;
            maxFileLenght   = _max_log_file_lenght;
            pathLogFile		= Environment.GetEnvironmentVariable("Temp") +"\\"+ nameLogFile;
			bDisposed		= false;
            thisLock		= new object();
		}

    public void Dispose() 
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		// The flag turns a second Dispose call into a no-op.
		if(!this.bDisposed)
		{
			if(disposing)
			{
                objSWriter.Close();
				objFStream.Close();
			}
		}
		bDisposed = true;
	}

    protected bool InitLogFile()
    {
        try
        {
            // FileMode.Create truncates an earlier log at the same path, and FileShare.ReadWrite
            // lets other processes open the file while this writer holds it.
            objFStream		= new FileStream(this.pathLogFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            objSWriter		= new StreamWriter(objFStream);
            this.bInitLogFile		= true;
        }
        catch(Exception)
        {
            return false;
        }
        return true;  
    }

    protected void SaveDataToLogFile(string _message)
    {
        try
        {
            lock(thisLock)
            {
                // Any exception from the check, rollover or write is swallowed by the empty catch
                // below, so logging does not throw to the caller.
                CheckLogFile();
                if(bInitLogFile)
                {
                    _message += Environment.NewLine;
                    objSWriter.Write(_message);
                    objSWriter.Flush();
                }
            }
        }
        catch(Exception)
        {
        }
    }

    protected void CheckLogFile()
    {
        FileInfo objFileInfo = new FileInfo(pathLogFile);
        // With a limit of 10000, a file of 10001 bytes is closed, deleted and reopened empty. A
        // "Continue Application" marker line is written to it before the pending message.
        if (objFileInfo.Length > maxFileLenght)
        {
            try
            {
                objSWriter.Close();
                objSWriter=null;
                objFStream.Close();
                objFStream=null;
                File.Delete(this.pathLogFile);
                if(InitLogFile())
                {
                    objSWriter.Write("Continue Application"+DateTime.Now+"---\n");
                    objSWriter.Flush();
                }
            }
            catch(Exception)
            {
            }
        }
    }

    protected int GetStringMethodInfo(StackTrace _obj_st, int _call_stack, LevelDiagnosticInfo _obj_ldi, ref string _ret_data)
    {
        int iCallBackMethod = 0;
        StackFrame objSF     = _obj_st.GetFrame(_call_stack);
        if(objSF == null)
        {
            return -1;
        }
        MethodBase objMBase  = objSF.GetMethod();
        Type objTypeMethodCalled = objMBase.DeclaringType;
        if(objTypeMethodCalled == null)
        {
            return -1;
        }
        StringBuilder objStDataInfo = new StringBuilder(255);

        objStDataInfo.Append(objTypeMethodCalled.Namespace);
		objStDataInfo.Append(".");
        objStDataInfo.Append(objTypeMethodCalled.Name);
		objStDataInfo.Append(".");
        objStDataInfo.Append(objMBase.Name);

        if(_obj_ldi != LevelDiagnosticInfo.eSpaceClassMethod)
        {
            ParameterInfo[] objMethodParams = objMBase.GetParameters();
            string strParams = "( ";
            for (int i = 0; i < objMethodParams.Length; i++)
            {
                //get a type of parameter
                string strTypeParam = "<UnknownType>";
                if (objMethodParams[i].ParameterType != null)
                    strTypeParam = objMethodParams[i].ParameterType.Name;
                // show a type and name of parameter
                strParams = strParams + strTypeParam + " " + objMethodParams[i].Name;
                if (i + 1 < objMethodParams.Length)
                    strParams += ", ";
            }
            strParams         += " )";
            objStDataInfo.Append(strParams);
            objStDataInfo.Append("; ");
            if(_obj_ldi != LevelDiagnosticInfo.eSpaceClassMethodParam)
            {
                // dump file information
			    string strFileName = objSF.GetFileName();
                if(_obj_ldi != LevelDiagnosticInfo.eSpaceClassMethodParamFile)
                {
                    if(strFileName!=null)
                    {
                        // With no backslash, LastIndexOf gives -1, so the index becomes 0 and the
                        // whole name is kept.
                        int iIndex = strFileName.LastIndexOf('\\')+1;
                        // dump file name (without path)
						strFileName = strFileName.Substring(iIndex,strFileName.Length-iIndex);
						objStDataInfo.Append(" in " + strFileName+":line "+objSF.GetFileLineNumber());
                    }
                    else
                    {
                        iCallBackMethod = _obj_st.FrameCount;
                    }
                }
            }
        }
        _ret_data = objStDataInfo.ToString();
        return iCallBackMethod;
    }
}
}

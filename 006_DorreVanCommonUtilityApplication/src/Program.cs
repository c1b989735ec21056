#region Namespace


#endregion Namespace


namespace DorreVan.Common.Utility.ApplicationFinder
{
    /// <summary>
    /// This contains the main function for ApplicationFinder.exe
    /// </summary>
    class Program
    {
        /// <summary>
        /// This function is the starting point of the process
        /// </summary>
        /// <param name="args">Command Line Arguments</param>
        static void Main(string[] args)
        {
            Parser.ProcessCommandLine(args);
        }
    }
}

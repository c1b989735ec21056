namespace AES_MHT_Parser
{
    /// <summary>
    /// Used in Iterative EndDates fetching and also
    /// in sorting the dates and choosing the right one
    /// </summary>
   public class ClsAESDates
    {
       public string EntitlementSource;
       public string EndDate;
       public ClsAESDates()
       {

       }
    }
}

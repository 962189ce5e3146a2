namespace JALVIVIK.SupportWizard.Collector
{
    /// <summary>
    /// Joins the OS, network and smartcard sections into the text written as diagnostic.txt.
    /// </summary>
    public class GlobalCollector
    {
        public string CollectInformation()
        {
            return new OsCollector().GetAll() + "\r\n" + new NetworkCollector().GetAll() + "\r\n" + new SmartcardCollector().GetAll();
        }
    }
}

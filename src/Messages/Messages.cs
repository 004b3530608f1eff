namespace SealCheck.Messages
{
    /// <summary>
    /// Sent to the options page: TypeMsg is one of ConstantsMessages; ReturnTrxt carries the text or JSON.
    /// </summary>
    public class MessageBox
    {
        public string TypeMsg { get; set; }
        public string Title { get; set; }
        public string ReturnTrxt { get; set; }
    }

    /// <summary>
    /// Sent by the options page to tell the rest of the app which view or step comes next.
    /// </summary>
    public class InstrucctionsMessage
    {
        public string TypeIns { get; set; }
        public string ReturnTrxt { get; set; }
    }

    /// <summary>
    /// Asks the app to go to one of ConstantPages.
    /// </summary>
    public class NavigateMessage
    {
        public string Page { get; set; }
    }
}

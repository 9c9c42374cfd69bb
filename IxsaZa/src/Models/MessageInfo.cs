namespace IxsaZa.Models
{
    /// <summary>
    /// A MessagingCenter payload: MsgType says what to do, e.g. "Save", and Obj is the object it
    /// is done to.
    /// </summary>
    public class MessageInfo
    {
        public string MsgType { get; set; }
        public object Obj { get; set; }
    }
}

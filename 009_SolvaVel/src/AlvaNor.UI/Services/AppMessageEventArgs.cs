/*
 * Event data carrying a message text with its AppMessageType category.
 */
namespace AlvaNor.Services
{
    public class AppMessageEventArgs : EventArgs
    {
        public AppMessageType Type { get; set; }
        public string Message { get; set; }
    }
}

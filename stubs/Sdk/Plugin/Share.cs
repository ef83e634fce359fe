// Stand-in for the share sheet plugin: nothing opens; the message is printed and counts as shared.
using System;
using System.Threading.Tasks;

namespace Velleza.ShareAbstracts
{
    /// <summary>
    /// What to share: a title, a text and an address.
    /// </summary>
    public class ShareMessage
    {
        public string Title;
        public string Text;
        public string Url;
    }

    /// <summary>
    /// The device's share sheet. This build has none: the message is printed and counts as shared.
    /// </summary>
    public static class Share
    {
        public static Task<bool> ShareText(ShareMessage message)
        {
            Console.WriteLine("share: " + message.Title + " | " + message.Text + " | " + message.Url);
            return Task.FromResult(true);
        }
    }
}

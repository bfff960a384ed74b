/*
 * Messenger request that carries one path and is answered asynchronously with a string.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.IO;

namespace CrossLangDevStudio.Messages
{
    public class NewProjectCloseMessage : AsyncRequestMessage<string>
    {
        public NewProjectCloseMessage(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

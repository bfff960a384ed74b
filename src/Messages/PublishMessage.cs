/*
 * Messenger request carrying a path whose asynchronous reply is itself a Task, which the sender
 * can then await.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.IO;
using System.Threading.Tasks;

namespace CrossLangDevStudio.Messages
{
    public class PublishMessage : AsyncRequestMessage<Task>
    {
        public PublishMessage(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

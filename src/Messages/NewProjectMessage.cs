/*
 * Messenger request with no payload, answered asynchronously with a string.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace CrossLangDevStudio.Messages
{
    public class NewProjectMessage : AsyncRequestMessage<string>
    {
    }
}

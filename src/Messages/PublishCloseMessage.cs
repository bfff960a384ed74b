/*
 * Messenger request with no payload, answered asynchronously with a bool.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace CrossLangDevStudio.Messages
{
    public class PublishCloseMessage : AsyncRequestMessage<bool>
    {
    }
}

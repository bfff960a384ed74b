/*
 * Messenger request whose asynchronous reply is an Avalonia Window.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace CrossLangDevStudio.Messages
{
    public class GetWindowMessage : AsyncRequestMessage<Window>
    { }
}

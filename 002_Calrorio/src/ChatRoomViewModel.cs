namespace Calrorio
{
    /// <summary>
    /// The chat room's view model under its older name (PushNotificationManager.SendMessage): the ChatViewModel.
    /// </summary>
    public class ChatRoomViewModel : ChatViewModel
    {
        public ChatRoomViewModel(ChatRoomPage page, LobbyListItem lobbyListItem) : base(page, lobbyListItem) { }
    }
}

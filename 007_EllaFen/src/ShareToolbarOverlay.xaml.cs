/*
 * Wraps an inner toolbar and picks which of its buttons show for a given screen, then relays the
 * user's command choices to the host. Setting Mode hides every known button and shows a set chosen
 * by the mode string. Some modes also switch off the toolbar's mouse and inactivity animations.
 * Routed commands land in CommandExecuted, which goes to ExecuteCommand, which updates the options
 * menu and raises OverlayEvent with an action name. In the other direction, the host calls
 * HandleCommand, which forwards the command to the inner toolbar and shows or hides this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
    public partial class ShareToolbarOverlay : System.Windows.Controls.UserControl
    {
        public ShareToolbarOverlay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mode is write-only. Every set writes the raw string to the label, hides all managed
        /// controls and then shows the ones for the new mode, so the result depends only on the
        /// last value set.
        /// </summary>
        public string Mode
        {
            set
            {
                this.txtMode.Text = value;

                // Every set looks up every control by Uid again, so no reference is kept from one
                // mode to the next.
                UIElement browse = ToolbarOverlay.GetElementByUid("PreviewButton");
                UIElement followup = ToolbarOverlay.GetElementByUid("FollowupGrid");
                UIElement share = ToolbarOverlay.GetElementByUid("ShareButton");
                UIElement reply = ToolbarOverlay.GetElementByUid("ReplyButton");
                UIElement cache = ToolbarOverlay.GetElementByUid("CacheButton");
                UIElement folder = ToolbarOverlay.GetElementByUid("FolderButton");
                UIElement info = ToolbarOverlay.GetElementByUid("InfoButton");
                UIElement archive = ToolbarOverlay.GetElementByUid("ArchiveButton");
                UIElement remove = ToolbarOverlay.GetElementByUid("RemoveButton");
                UIElement dismiss = ToolbarOverlay.GetElementByUid("DismissButton");
                UIElement viewed = ToolbarOverlay.GetElementByUid("ViewedGrid");
             
                UIElement options = ToolbarOverlay.GetElementByUid("OptionsButton");
                UIElement pin = ToolbarOverlay.GetElementByUid("PinButton");
                UIElement rate = ToolbarOverlay.GetElementByUid("RateButton");
                UIElement restore = ToolbarOverlay.GetElementByUid("RestoreButton");

               UIElement log = ToolbarOverlay.GetElementByUid("LogButton");
                UIElement stat = ToolbarOverlay.GetElementByUid("StatButton");

                UIElement queue = ToolbarOverlay.GetElementByUid("QueueGrid");
                UIElement play = ToolbarOverlay.GetElementByUid("PlayGrid");
                UIElement attach = ToolbarOverlay.GetElementByUid("AttachButton");
                UIElement onlineMenu = ToolbarOverlay.GetElementByUid("ViewOnlineButton");

                // Hiding everything first means no button from the previous mode stays visible.
                // Hidden, unlike Collapsed, keeps each control's layout space, so the buttons that
                // remain do not shift.
                archive.Visibility = Visibility.Hidden;
                attach.Visibility = Visibility.Hidden;

                cache.Visibility = Visibility.Hidden;
                dismiss.Visibility = Visibility.Hidden;
                
                folder.Visibility = Visibility.Hidden;
                
                followup.Visibility = Visibility.Hidden;
                info.Visibility = Visibility.Hidden;
                log.Visibility = Visibility.Hidden;
                options.Visibility = Visibility.Hidden;
                pin.Visibility = Visibility.Hidden;

                browse.Visibility = Visibility.Hidden;
                rate.Visibility = Visibility.Hidden;
                remove.Visibility = Visibility.Hidden;
                reply.Visibility = Visibility.Hidden;
                restore.Visibility = Visibility.Hidden;
                
                share.Visibility = Visibility.Hidden;
                stat.Visibility = Visibility.Hidden;
                onlineMenu.Visibility = Visibility.Hidden;
                viewed.Visibility = Visibility.Hidden;
                queue.Visibility = Visibility.Hidden;
                play.Visibility = Visibility.Hidden;
                onlineMenu.Visibility = Visibility.Hidden;

                ToolbarOverlay.GetElementByUid("PlayAllButton").Visibility = Visibility.Hidden;
                ToolbarOverlay.GetElementByUid("ChannelInfoButton").Visibility = Visibility.Hidden;
                ToolbarOverlay.GetElementByUid("PublishButton").Visibility = Visibility.Hidden;
                ToolbarOverlay.GetElementByUid("ModerateButton").Visibility = Visibility.Hidden;
                ToolbarOverlay.GetElementByUid("UnsubscribeButton").Visibility = Visibility.Hidden;
                ToolbarOverlay.GetElementByUid("MoveUpButton").Visibility = Visibility.Hidden;
                ToolbarOverlay.GetElementByUid("MoveDownButton").Visibility = Visibility.Hidden;
                
                // The options menu is closed on every mode change as well.
                ToolbarOverlay.GetElementByUid("OptionsMenu").Visibility = Visibility.Hidden;

                switch (value)
                {
                    case "sentitems" : 
                        
                        folder.Visibility = Visibility.Visible;
                        share.Visibility = Visibility.Visible;
                        log.Visibility = Visibility.Visible;
                        stat.Visibility = Visibility.Visible;
                        break;

                    // Restore shows only the restore button and keeps the animations off.
                    case "restore" :
                        restore.Visibility = Visibility.Visible;
                        ToolbarOverlay.GetElementByUid("CastButton").Visibility = Visibility.Hidden;
                        DisableMouseAndInactivityAnimations();
                        break;
                       
                    case "playlistviewer" :
                        share.Visibility = Visibility.Visible;
                        reply.Visibility = Visibility.Visible;
                        archive.Visibility = Visibility.Visible;
                        folder.Visibility = Visibility.Visible;
                        info.Visibility = Visibility.Visible;
                        break;

                    // This mode shows browse and attach, and it is one of the modes that freezes
                    // the animations.
                    case "youtuberesults" : 
                        browse.Visibility = Visibility.Visible;
                        attach.Visibility = Visibility.Visible;
                        DisableMouseAndInactivityAnimations();
                        break;

                    // The preview and player modes share one set of buttons: attach, share and
                    // cache. The animations stay as they were.
                    case "youtubepreview" :
                    case "youtubeplayer":
                        attach.Visibility = Visibility.Visible;
                        share.Visibility = Visibility.Visible;
                        cache.Visibility = Visibility.Visible;
                        break;

                    // Both folder modes show the widest set of buttons, eight in all.
                    case "folders" :
                    case "folder":
                        viewed.Visibility = Visibility.Visible;
                        followup.Visibility = Visibility.Visible;
                        play.Visibility = Visibility.Visible;

                        cache.Visibility = Visibility.Visible;
                        share.Visibility = Visibility.Visible;
                        reply.Visibility = Visibility.Visible;
                        archive.Visibility = Visibility.Visible;
                        info.Visibility = Visibility.Visible;
                        DisableMouseAndInactivityAnimations();
                        break;

                    // For all three channel modes, share, play all and channel info are shown
                    // first. Then the mode decides the rest. For example, "channel" ends with
                    // share, play all, channel info and unsubscribe visible.
                    case "channel":
                    case "userchannels":
                    case "channels":

                        share.Visibility = Visibility.Visible;
                        UIElement playall = ToolbarOverlay.GetElementByUid("PlayAllButton");
                        UIElement channelInfo = ToolbarOverlay.GetElementByUid("ChannelInfoButton");
                        UIElement publish = ToolbarOverlay.GetElementByUid("PublishButton");
                        UIElement moderate = ToolbarOverlay.GetElementByUid("ModerateButton");
                        UIElement unsubscribe = ToolbarOverlay.GetElementByUid("UnsubscribeButton");

                        playall.Visibility = Visibility.Visible;
                        channelInfo.Visibility = Visibility.Visible;
                        
                        // For "userchannels", channel info is shown a moment earlier and hidden
                        // again here. That leaves share, play all, publish and remove, with
                        // unsubscribe hidden.
                        if (value == "userchannels")
                        {
                            publish.Visibility = Visibility.Visible;
                            remove.Visibility = Visibility.Visible;
                            channelInfo.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            unsubscribe.Visibility = Visibility.Visible;
                        }
                        DisableMouseAndInactivityAnimations();
                        break;

                    // The moderation modes add rate and the two move buttons to share and remove.
                    case "moderatechannel" : 
                    case "moderatechannels" :
                     
                        share.Visibility = Visibility.Visible;
                        remove.Visibility = Visibility.Visible;
                        rate.Visibility = Visibility.Visible;
                        ToolbarOverlay.GetElementByUid("MoveUpButton").Visibility = Visibility.Visible;
                        ToolbarOverlay.GetElementByUid("MoveDownButton").Visibility = Visibility.Visible;
                        DisableMouseAndInactivityAnimations();
                        break;

                    // For an unknown mode, a message box names the mode and every managed control
                    // stays hidden.
                    default :
                        MessageBox.Show("invalid share mode: " + value.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// A null BeginTime stops a WPF timeline from starting, so these three animations no longer
        /// play. Any exception is swallowed. The Mode setter never sets the animations back, so
        /// they stay off even after a later switch to a mode that does not call this method.
        /// </summary>
        private void DisableMouseAndInactivityAnimations()
        {            
            try
            {
                ToolbarOverlay.MouseDownAnimation.BeginTime = null;
                ToolbarOverlay.MouseLeaveAnimation.BeginTime = null;
                ToolbarOverlay.InactivityAnimation.BeginTime = null;
            }
            catch (Exception ) { }
        }
        /// <summary>
        /// The command always goes to the inner toolbar first. Then "activity", "ended" and
        /// "paused" show this control, "inactivity" hides it, and any other command leaves its
        /// visibility as it is.
        /// </summary>
        public void HandleCommand(string strCommand, object parameter = null)
        {
            ToolbarOverlay.HandleCommand(strCommand, null);

            switch (strCommand)
            {
                case "activity": 
                    this.Visibility = Visibility.Visible;
                    break;
                case "inactivity": this.Visibility = Visibility.Hidden;
                    break;
                case "ended":  this.Visibility = Visibility.Visible;
                    break;
                case "paused":  this.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// The host receives action names here: command names, plus ConfirmRemoveFromChannel.
        /// </summary>
        public event OverlayEventHandler OverlayEvent;

        /// <summary>
        /// The event is raised only when it has handlers, with null as the second argument. An
        /// exception thrown by a handler is shown in a message box titled "error" and does not
        /// reach the caller.
        /// </summary>
        public void OnOverlayEvent(string strEvent)
        {
            try
            {
                if (OverlayEvent != null)
                    OverlayEvent(strEvent, null);
            }
            catch (Exception ex)
            {  MessageBox.Show(ex.Message, "error");  }
           
        }
        /// <summary>
        /// A click on the options button closes the options menu.
        /// </summary>
        private void OptionsButton_Click(object sender, RoutedEventArgs e)
        {
            UIElement menu = ToolbarOverlay.GetElementByUid("OptionsMenu");
            menu.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Every share command is always enabled here, whatever the mode.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// The command's Name, not its text, picks the action. The ShareCommands fields give both
        /// the same value.
        /// </summary>
        private void CommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var command = e.Command as System.Windows.Input.RoutedUICommand;
            this.ExecuteCommand(command.Name);
        }
        /// <summary>
        /// The options menu is fetched once at the start, because every case changes its
        /// visibility.
        /// </summary>
        private void ExecuteCommand(string strCommand)
        {
            UIElement menu = ToolbarOverlay.GetElementByUid("OptionsMenu");
                       
            switch (strCommand)
            {
                // This is the only case that opens the menu. Like the default case, it still goes
                // on to raise its name.
                case "options": menu.Visibility = Visibility.Visible;  break;

                case "Barcode": 
                    menu.Visibility = Visibility.Hidden;
                    break;

                // The host receives a request to confirm rather than the action itself. The return
                // skips the general raise below, so "RemoveFromChannel" is never sent.
                case "RemoveFromChannel":
                    menu.Visibility = Visibility.Hidden;
                    OnOverlayEvent("ConfirmRemoveFromChannel");
                    return;

                default :
                    menu.Visibility = Visibility.Hidden;
                    break;
            }
            OnOverlayEvent(strCommand);            
        }      
    }
}

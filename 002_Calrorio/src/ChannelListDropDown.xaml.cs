/*
 * Combo box that lists the current user's channels for one channel set, chosen either by enum or
 * by its name from markup. Setting the set re-queries App.ChannelManager and makes the result both
 * Channels and the DataContext. Selection changes hide the placeholder text and are re-raised to
 * the host through SelectionChanged. Nothing loads while App.CurrentUser is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TelmeTo;
using TelmeTo.ServiceReference;


namespace Calrorio
{
    public partial class ChannelListDropDown : UserControl
    {
        /// <summary>
        /// Public field; assigning it directly skips the refilter that the ChannelSet setter
        /// performs.
        /// </summary>
        public SSChannelManager.ChannelSet _ChannelSet = SSChannelManager.ChannelSet.ChannelSubscriptions;

        public ChannelListDropDown()
        {
            InitializeComponent();
        }

        public void Reload()
        {
            // reload the channel list
            FilterCommand(_ChannelSet);

            // The selection is cleared after refiltering, so the reloaded list starts with nothing
            // selected.
            Combo.SelectedItem = null;
        }


        public SSChannelManager.ChannelSet ChannelSet
        {
            get
            {
                return _ChannelSet;
            }
            set
            {
                _ChannelSet = value;
                FilterCommand(_ChannelSet);
            }
        }

        public string ChannelSetString
        {
            get
            {
                return _ChannelSet.ToString();
            }
            set
            {
                // Accepts exactly these three names, case-sensitively; any other string, null
                // included, throws.
                switch (value)
                {
                    case "ChannelSubscriptions":
                        ChannelSet = SSChannelManager.ChannelSet.ChannelSubscriptions;
                        break;
                    case "UserChannels":
                        ChannelSet = SSChannelManager.ChannelSet.UserChannels;
                        break;
                    case "ChannelSubscriptionsAndUserChannels":
                        ChannelSet = SSChannelManager.ChannelSet.ChannelSubscriptionsAndUserChannels;
                        break;
                    default:
                        throw new Exception("invalid value");
                }
            }
        }

        public List<SSChannel> Channels { get; set; }

        private void FilterCommand(SSChannelManager.ChannelSet set)
        {
            if (App.CurrentUser == null)
                return;

            // ToList materializes the query, so Channels holds a fixed snapshot until the next
            // filter.
            Channels = App.ChannelManager.FilterCommand(set, App.CurrentUser).ToList();
            DataContext = Channels;
        }

        public delegate void SelectionChangedHandler(object sender, SelectionChangedEventArgs e);

        public event SelectionChangedHandler SelectionChanged;

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The placeholder is hidden on the first change, and nothing in this control shows it
            // again.
            txtSelect.Visibility = Visibility.Hidden;
            if (SelectionChanged != null)
                SelectionChanged(sender, e);
        }

        public SSChannel SelectedItem
        {
            get
            {
                return Combo.SelectedItem as SSChannel;
            }
            set
            {
                Combo.SelectedItem = value;
            }
        }

        public bool SetSelectedChannel(string strChannelName)
        {
            // Each item is cast to SSChannel, so an item of another type throws. The first exact,
            // case-sensitive name match wins. When nothing matches, the result is false and the
            // selection is left as it was.
            foreach (SSChannel channel in Combo.Items)
            {
                if (channel.Name == strChannelName)
                {
                    Combo.SelectedItem = channel;
                    return true;
                }
            }
            return false;
        }
    }
}

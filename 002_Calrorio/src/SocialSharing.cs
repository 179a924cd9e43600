/*
 * Defines the stored form of share links: each SavedShareLink holds a link's base address, its
 * Source, Medium, Campaign and Content values, the full and destination addresses, the user and
 * machine it came from, and when it was copied and posted. SavedShareLinkData wraps a list of
 * these, and DataMember marks every property as part of the data contract.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Newtonsoft.Json;

namespace Calrorio
{
    // ===================================================================
    // Data model for saved share links.
    // ===================================================================

    [DataContract]
    public class SavedShareLink
    {
        [DataMember] public string     BaseUrl        { get; set; }
        [DataMember] public string     Source         { get; set; }
        [DataMember] public string     Medium         { get; set; }
        [DataMember] public string     Campaign       { get; set; }
        [DataMember] public string     Content        { get; set; }
        [DataMember] public string     FullUrl        { get; set; }
        [DataMember] public string     DestinationUrl { get; set; } // resolved original URL
        [DataMember] public string     UserEmail      { get; set; }
        [DataMember] public string     UserDisplayName{ get; set; }
        [DataMember] public string     MachineName    { get; set; }
        [DataMember] public DateTime   CopiedAt       { get; set; }
        /// <summary>
        /// Nullable, so a link can be stored with no posted time.
        /// </summary>
        [DataMember] public DateTime?  PostedAt       { get; set; }
        public SavedShareLink() { }
    }

    [DataContract]
    public class SavedShareLinkData
    {
        /// <summary>
        /// Starts as an empty list, so a newly constructed instance never has a null Links.
        /// </summary>
        [DataMember] public List<SavedShareLink> Links { get; set; } = new List<SavedShareLink>();
        public SavedShareLinkData() { }
    }
}

using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Calrorio.Screensaver
{
    // The JSON that ScreensaverManager writes to %LOCALAPPDATA%\Mitaren\Screensaver\data.json and
    // that the screensaver (001_WelveZa, ScreensaverDataReader) reads: the member names are its keys.

    [DataContract]
    public class ScreensaverDataItem
    {
        [DataMember(Name = "Title")] public string Title { get; set; }
        [DataMember(Name = "Subtitle")] public string Subtitle { get; set; }
        [DataMember(Name = "Detail")] public string Detail { get; set; }
        [DataMember(Name = "Timestamp")] public string Timestamp { get; set; }
    }

    [DataContract]
    public class ScreensaverDataList
    {
        [DataMember(Name = "Id")] public string Id { get; set; }
        [DataMember(Name = "Label")] public string Label { get; set; }
        /// <summary>The whole count, which may be more than the Items sent.</summary>
        [DataMember(Name = "TotalCount")] public int TotalCount { get; set; }
        [DataMember(Name = "Items")] public List<ScreensaverDataItem> Items { get; set; } = new List<ScreensaverDataItem>();
    }

    [DataContract]
    public class ScreensaverDataPayload
    {
        [DataMember(Name = "WrittenAt")] public string WrittenAt { get; set; }
        [DataMember(Name = "Lists")] public List<ScreensaverDataList> Lists { get; set; }
    }
}

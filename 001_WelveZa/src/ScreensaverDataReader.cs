/*
 * Defines a JSON data contract for a payload of labelled lists of items and reads it from a
 * data.json file under the user's local application data folder. ReadDataFile is the one reader:
 * it checks the file exists, deserializes the whole file into SsDataPayload with
 * DataContractJsonSerializer, and turns a missing file or any exception into null, so callers must
 * check for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace WelveZa
{
    [DataContract]
    public class SsDataItem
    {
        /// <summary>
        /// Names in DataMember must match the JSON keys exactly, including case.
        /// </summary>
        [DataMember(Name = "Title")]    public string Title    { get; set; }
        [DataMember(Name = "Subtitle")] public string Subtitle { get; set; }
        [DataMember(Name = "Detail")]   public string Detail   { get; set; }
        /// <summary>
        /// Kept as a raw string; nothing here parses it as a date.
        /// </summary>
        [DataMember(Name = "Timestamp")] public string Timestamp { get; set; }
    }

    [DataContract]
    public class SsDataList
    {
        [DataMember(Name = "Id")]         public string         Id         { get; set; }
        [DataMember(Name = "Label")]      public string         Label      { get; set; }
        /// <summary>
        /// Read from the JSON as given, not computed from Items, so it can differ from Items.Count.
        /// </summary>
        [DataMember(Name = "TotalCount")] public int            TotalCount { get; set; }
        [DataMember(Name = "Items")]      public List<SsDataItem> Items    { get; set; }
    }

    [DataContract]
    public class SsDataPayload
    {
        /// <summary>
        /// Kept as a raw string, unparsed.
        /// </summary>
        [DataMember(Name = "WrittenAt")] public string         WrittenAt { get; set; }
        [DataMember(Name = "Lists")]     public List<SsDataList> Lists    { get; set; }
    }

    public static class ScreensaverDataReader
    {
        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        private static readonly string DataFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Mitaren", "Screensaver", "data.json");

        /// <summary>
        /// Reads the data payload file. Returns null if the file
        /// does not exist or cannot be parsed.
        /// </summary>
        public static SsDataPayload ReadDataFile()
        {
            try
            {
                // Checking first returns null without throwing for a missing file; a file removed
                // between this check and the open is still caught below.
                if (!File.Exists(DataFilePath)) return null;

                var serializer = new DataContractJsonSerializer(typeof(SsDataPayload));
                // The stream is disposed after reading; keys absent from the JSON leave their
                // properties null or zero.
                using (var stream = File.OpenRead(DataFilePath))
                    return serializer.ReadObject(stream) as SsDataPayload;
            }
            catch { return null; }
        }
    }
}

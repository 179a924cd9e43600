// Stand-in for RokuRemoteLib (not shipped, served by no registry): what a Roku reports over its
// External Control Protocol (ECP): an installed app (query/apps) and a TV tuner channel (query/tv-channels).
using System.Xml.Linq;

namespace RokuRemoteLib
{
    public class RokuAppModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Version { get; set; }
        /// <summary>The app's icon (query/icon/{id}); filled by GetActiveApp.</summary>
        public byte[] AppImage { get; set; }

        internal static RokuAppModel FromXml(XElement app) => app == null ? null : new RokuAppModel
        {
            Id = (string)app.Attribute("id"),
            Type = (string)app.Attribute("type"),
            Version = (string)app.Attribute("version"),
            Name = app.Value.Trim()
        };

        public override string ToString() => Name;
    }
}

namespace RokuRemoteLib.Channels
{
    public class RokuChannelModel
    {
        public string Number { get; set; }
        public string Name { get; set; }

        internal static RokuChannelModel FromXml(XElement channel) => channel == null ? null : new RokuChannelModel
        {
            Number = (string)channel.Element("number"),
            Name = (string)channel.Element("name")
        };

        public override string ToString() => Number + " " + Name;
    }
}

// Stand-in for the Azure Speech SDK's audio input (Microsoft.CognitiveServices.Speech.Audio, not served by any
// registry): names the source a recognizer would read; a WAV file is checked for its RIFF/WAVE header.
using System;
using System.IO;
using System.Text;

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public class AudioConfig : IDisposable
    {
        private AudioConfig(string fileName) { FileName = fileName; }

        /// <summary>The WAV file read, or null for the default microphone.</summary>
        public string FileName { get; }

        public static AudioConfig FromDefaultMicrophoneInput() => new AudioConfig(null);

        public static AudioConfig FromWavFileInput(string fileName)
        {
            var header = new byte[12];
            int read;
            using (var stream = File.OpenRead(fileName))
            {
                read = stream.Read(header, 0, header.Length);
            }
            if (read < 12 || Encoding.ASCII.GetString(header, 0, 4) != "RIFF" || Encoding.ASCII.GetString(header, 8, 4) != "WAVE")
            {
                throw new ApplicationException("Exception with an error code: SPXERR_INVALID_HEADER: " + fileName + " is not a WAV file.");
            }
            return new AudioConfig(fileName);
        }

        public void Dispose() { }
    }
}

/*
 * Plain settings holder for a capture device's name, frame size and frame rate.
 */
namespace RecorderLibrary
{
    public class RecorderSettings
    {
        public RecorderSettings()
        {

        }
        public string DeviceName { get; set; }

        public int FrameWidth { get; set; }


        public int FrameHeight { get; set;}

        public double Fps { get; set; }
    }

}

namespace TelmeTo
{
    public static class TelmeToConstants
    {
        public const SSManifest.SyncDirections DIRECTION_UPLOAD = SSManifest.SyncDirections.Upload;
        public const SSManifest.SyncDirections DIRECTION_DOWNLOAD = SSManifest.SyncDirections.Download;
    }
}

/*
 * Exposes one process-wide RecyclableMemoryStreamManager through a public static field for pooled
 * streams.
 */
using Microsoft.IO;

namespace RecorderLibrary
{
    public class MemoryManager
    {
        public static RecyclableMemoryStreamManager StreamManager = new RecyclableMemoryStreamManager();
    }
}

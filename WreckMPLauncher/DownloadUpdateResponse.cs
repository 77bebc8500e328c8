/*
 * Holds an update download's exit code together with the downloaded file's bytes, wrapped in a
 * nested buffer struct.
 */
using System;
using System.Collections.Generic;

namespace WreckMPLauncher
{
    public struct DownloadUpdateResponse
    {
        public int exitCode;
        public Buffer file;

        public struct Buffer
        {
            public IEnumerable<byte> data;
        }
    }
}

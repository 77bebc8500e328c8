using System.Threading;

namespace WreckMPLauncher {
    /// <summary>
    /// Made for each wheel event; Validate is true while no newer one has been made.
    /// </summary>
    public class Validator {
        static int latest = 0;
        readonly int id = Interlocked.Increment(ref latest);

        public bool Validate() {
            return id == Volatile.Read(ref latest);
        }
    }
}

using System;
using System.Threading.Tasks;

namespace WreckMPLauncher {
    public static class TaskEx {
        /// <summary>
        /// Runs a task on the caller's thread, for work that touches the window, and hands back
        /// its task.
        /// </summary>
        public static class OnCallerThread {
            public static Task<T> Execute<T>(Func<Task<T>> action) {
                return action();
            }
        }
    }
}

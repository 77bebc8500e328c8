/*
 * Holds the fields of the servers' login and user-details replies as plain mutable structs.
 */
namespace WreckMPLauncher
{
    public struct LoginResponse
    {
        public int exitCode;
        public string token;
        public string uuid;
        public ulong userid;
        public string[] accesskeys;
    }

    public struct UserDetailsResponse
    {
        public bool tokenIsValid;
        public string username;
    }
}

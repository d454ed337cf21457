/*
 * Static string status codes, one normal value and one for each combination of lock, secure and
 * hold, stored as decimal text rather than numbers.
 */
namespace LorriNor
{
    class AreaStatus
    {
        public AreaStatus()
        { }
        public static string NORMAL = "0";
        public static string LOCK = "257";
        public static string SECURE = "258";
        public static string HOLD = "260";
        public static string LOCKSECURE = "259";
        public static string LOCKHOLD = "261";
        public static string SECUREHOLD = "262";
        public static string LOCKSECUREHOLD = "263";        
    }
}

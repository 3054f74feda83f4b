namespace FenroRex.Utilities
{
    /// <summary>
    /// Keeps the details of the user who logged in last.
    /// </summary>
    public static class UserInfo
    {
        public static string UserName { get; private set; }

        public static string Password { get; private set; }

        public static bool IsEmergency { get; private set; }

        public static void SetUserInfo(string userName, string password, bool isEmergency)
        {
            UserName = userName;
            Password = password;
            IsEmergency = isEmergency;
        }
    }
}

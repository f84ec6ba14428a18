namespace MelsaRa.Shared.Lib.Base.Support
{
    /// <summary>Thrown by the shared file operations when a progress callback cancels the work.</summary>
    public class UserCanceledException : Exception
    {
        public UserCanceledException() : base("The operation was canceled by the user.") { }
        public UserCanceledException(string message) : base(message) { }
    }
}

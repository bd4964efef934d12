namespace com.melsabex.isengard.postofficehub.auth
{
    /// <summary>Indicates that the name of a group does not follow the Isengard
    /// naming standard for groups.
    /// </summary>
    public class InvalidGroupNameException : System.Exception
    {
        /// <summary>
        /// Kept as a field only; .NET serialization does not read it.
        /// </summary>
        private const long serialVersionUID = 5731574201048429434L;

        public InvalidGroupNameException(string message) : base(message)
        {
        }
    }
}

namespace com.melsabex.isengard.ongoingquery
{
    /// <summary>
    /// Exception throw when a query has invalid syntax.
    /// </summary>
    public class QuerySyntaxException : com.melsabex.isengard.IsengardException
    {
        /// <summary>
        /// Kept as a field only; .NET serialization does not read it.
        /// </summary>
        private const long serialVersionUID = 6191684054116345428L;

        public QuerySyntaxException()
            : base()
        {
        }
        public QuerySyntaxException(string message)
            : base(message)
        {
        }
    }
}

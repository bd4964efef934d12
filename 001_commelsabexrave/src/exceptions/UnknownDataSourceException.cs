/*
 * Signals a data source instance that cannot be resolved, with the instance's string form after a
 * fixed prefix in the message.
 */
using System;
using com.melsabex.rave.spec;
namespace com.melsabex.rave.exceptions {
    /// <summary>
    /// No datasource found exception
    /// </summary>
    [Serializable]
    public class UnknownDataSourceException : ACommException {
        private const long serialVersionUID = 1L;

        public UnknownDataSourceException() {
        }

        public UnknownDataSourceException(IDataSourceInstance dsInstance)
            : base("Unknown data source: " + dsInstance) {
        }
    }
}

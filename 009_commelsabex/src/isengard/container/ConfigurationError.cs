/*
 * Chaining error type for configuration problems, with empty, message and cause constructors.
 */
using System;
using com.melsabex.util.exception;

namespace com.melsabex.isengard.container {

	public class ConfigurationError : AChainingError {      
		private const long serialVersionUID = 7620241849224196328L;

		public ConfigurationError() {
		}
		public ConfigurationError(String errorMessage) : base(errorMessage) {
		}
		public ConfigurationError(Exception t) : base(t) {
		}
	}
}

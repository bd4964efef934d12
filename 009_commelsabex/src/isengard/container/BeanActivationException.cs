/*
 * Signals that a bean could not be created or started. The descriptor constructor builds the
 * message "Bean activation failed: " plus the descriptor's text and keeps the cause as the inner
 * exception.
 */
using System;

namespace com.melsabex.isengard.container {

	public class BeanActivationException : IsengardException {
		private const long serialVersionUID = 3781269816840335409L;

		public BeanActivationException() { }
		public BeanActivationException(String errorMessage) : base(errorMessage) { }
		public BeanActivationException(Exception t) : base(t) {}
		public BeanActivationException(String message, Exception t) : base(message, t) {}
		public BeanActivationException(com.melsabex.isengard.container.beans.IsengardBeanDescriptor descriptor, Exception t) : base("Bean activation failed: " + descriptor, t) {}

	}
}

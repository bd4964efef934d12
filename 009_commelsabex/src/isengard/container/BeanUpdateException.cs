/*
 * Wraps a failure raised while updating a bean's instance data.
 */
using System;

namespace com.melsabex.isengard.container {

	public class BeanUpdateException : IsengardException {
		private const long serialVersionUID = -5063304523975152836L;

		public BeanUpdateException(Exception t) : base(t) {}

	}
}

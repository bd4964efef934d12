/*
 * Lists a type, the interfaces it reports, and then its base classes in the same way, each entry
 * once in first-seen order. The walk follows CoreCompat.GetBaseType until that returns null or
 * Object.
 */
using System;
using System.Collections;
using com.melsabex.dotnetglue;

namespace NMock.Dynamic
{
	public class InterfaceLister
	{
		public Type[] List(Type i) {
			ArrayList found = new ArrayList();

			walk(found, i);

			return (Type[])found.ToArray(typeof(Type));
		}

		private void walk(IList found, Type current) {
			if (current == null || current == typeof(Object)) {
				return;
			}

			add(found, current);

			foreach (Type j in current.GetInterfaces()) {
				add(found, j);
			}

			walk(found, CoreCompat.GetBaseType(current));
		}

		private void add(IList found, Type item) {
			if (!found.Contains(item)) {
				found.Add(item);
			}
		}
	}
}

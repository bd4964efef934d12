using System;

using com.melsabex.wilyassert;
using BindingFlags = System.Reflection.BindingFlags;
using Type = System.Type;
using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;

namespace com.melsabex.util.@extension
{

	/// <summary>
	/// Asks each delegate in array order and returns the first type or resource found.
	/// </summary>
	public class UnsecureDelegatingClassLoader:ClassLoaderGlue
	{

        private static readonly Type kType;

		/// <summary>
		/// Starts empty so that lookups before any delegates are set find nothing instead of
		/// failing on null.
		/// </summary>
		private ClassLoaderGlue[] delegateLoaders = new ClassLoaderGlue[0];

		private UnsecureDelegatingClassLoader(Type type):base(type)
		{
		}

		/// <summary> Create a delegating classloader with the specified class loader
		/// delegates to which the class and resource loading will be delegated
		/// in the specified order.
		/// </summary>
		/// <param name="delegates">- class loaders to which class and resource
		/// loading will be delegated in the specified order
		/// </param>
		/// <seealso cref="setClassLoaders">
		/// </seealso>
        public UnsecureDelegatingClassLoader(ClassLoaderGlue[] delegates) : this(kType)
        {
            init(delegates);
        }

        public UnsecureDelegatingClassLoader(ClassLoaderGlue parentClassLoader, ClassLoaderGlue[] delegates) : base(parentClassLoader.GetType())
		{
			init(delegates);
		}

		/// <summary> Specify the precedence order of class loaders to which the class
		/// and resource loading are to be delegated.
		/// </summary>
		/// <param name="delegates">ClassLoaders in the specified order</param>
		public virtual void  setClassLoaders(ClassLoaderGlue[] delegates)
		{
			init(delegates);
		}

		private void  init(ClassLoaderGlue[] delegates)
		{
			// Null or empty input keeps the current delegates, so setClassLoaders can never clear
			// the list.
			if (delegates != null && delegates.Length > 0)
			{
				delegateLoaders = new ClassLoaderGlue[delegates.Length];
				// The copy keeps later changes to the caller's array from altering the lookup
				// order.
				Array.Copy(delegates, 0, delegateLoaders, 0, delegates.Length);
			}
		}

		protected internal Type findClass(System.String name)
		{
			Type c = null;
			for (int i = 0; i < delegateLoaders.Length; i++)
			{
				try
				{
					// Null entries are skipped.
					if ((System.Object) delegateLoaders[i] != null)
						c = delegateLoaders[i].loadClass(name);

					if (c != null)
					{
						return c;
					}
				}
                catch (System.TypeLoadException)
				{
					// ok - try the next one
				}
			}
            Assertion.melsabexAssert(c == null);
			// A TypeLoadException from any delegate is swallowed, and only this one reaches the
			// caller once every delegate has failed.
			throw new System.TypeLoadException("Class " + name + " not found");
		}
		
        protected internal Uri findResource(System.String name)
		{
			Uri r = null;
			for (int i = 0; i < delegateLoaders.Length; i++)
			{
				if ((System.Object) delegateLoaders[i] != null)
					r = delegateLoaders[i].getResource(name);
				if (r != null)
				{
					return r;
				}
			}
			// Always null here: a missing resource returns null rather than throwing.
			return r;
		}
	}
}

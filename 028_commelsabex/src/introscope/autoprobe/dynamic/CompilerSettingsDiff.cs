/*
 * Decides whether two compiler settings hold the same method tracers and the same transformations.
 * The constructor copies both settings' tracers and transformations into local lists and cancels
 * each previous entry against one equal current entry. A category counts as equal only when
 * nothing is left on either side. Equality of entries is judged through EqualsProxy. The two flags
 * are computed once, in the constructor, and the getters only read them.
 */
namespace com.melsabex.introscope.autoprobe.dynamic
{
	using System;
	using com.melsabex.diagnos.cmp.directives;
	using com.melsabex.diagnos.cmp.tracer;
	using ITransformation = com.melsabex.diagnos.cmp.transform.ITransformation;
	using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;

	public class CompilerSettingsDiff
	{
		private DGCompilerSettings fPreviousSettings;
		private DGCompilerSettings fCurrentSettings;
		private bool fTransformsAreEqual;
		private bool fTracersAreEqual;

		public CompilerSettingsDiff(DGCompilerSettings previousSettings, DGCompilerSettings currentSettings)
		{
			fPreviousSettings = previousSettings;
			fCurrentSettings = currentSettings;
			createDiff();
		}

		private void createDiff()
		{
			// The matching removes entries while it iterates, so it works on these local copies
			// and leaves the settings' own collections untouched.
			ListGlue prevMethodTracers = new ArrayListGlue();
			ListGlue currentMethodTracers = new ArrayListGlue();

			IteratorGlue prevTracersIter = fPreviousSettings.getTracersIterator();
			while (prevTracersIter.hasNext())
			{
				MethodTracer next = (MethodTracer) prevTracersIter.next();
				prevMethodTracers.add(next);
			}

			IteratorGlue currentTracersIter = fCurrentSettings.getTracersIterator();
			while (currentTracersIter.hasNext())
			{
				MethodTracer next = (MethodTracer) currentTracersIter.next();
				currentMethodTracers.add(next);
			}

			checkTracerEquality(prevMethodTracers, currentMethodTracers);

			ListGlue prevTransforms = new ArrayListGlue();
			ListGlue currentTransforms = new ArrayListGlue();

			IteratorGlue prevTransformsIter = fPreviousSettings.getTransformationsIterator();
			while (prevTransformsIter.hasNext())
			{
				ITransformation next = (ITransformation) prevTransformsIter.next();
				prevTransforms.add(next);
			}

			IteratorGlue currentTransformsIter = fCurrentSettings.getTransformationsIterator();
			while (currentTransformsIter.hasNext())
			{
				ITransformation next = (ITransformation) currentTransformsIter.next();
				currentTransforms.add(next);
			}

			checkTransformationEquality(prevTransforms, currentTransforms);

		}

		/// <summary>
		/// Compares the lists as multisets. Previous [A, B] against current [B, A] cancels fully
		/// and counts as equal. Previous [A, A] against current [A] leaves one A, so the flag stays
		/// false. Two empty lists count as equal.
		/// </summary>
		private void checkTransformationEquality(ListGlue prevTransforms, ListGlue currentTransforms)
		{
			IteratorGlue prevTransformsIter = prevTransforms.iterator();
			while (prevTransformsIter.hasNext())
			{
				ITransformation myTransformation = (ITransformation) prevTransformsIter.next();
				IteratorGlue currentTransformsIter = currentTransforms.iterator();
				while (currentTransformsIter.hasNext())
				{
					ITransformation otherTransformation = (ITransformation) currentTransformsIter.next();
					// After a match the inner loop stops, so one previous entry cancels only one
					// equal current entry and the outer element is removed once.
					if (isTransformationEqual(myTransformation, otherTransformation))
					{
						prevTransformsIter.remove();
						currentTransformsIter.remove();
						break;
					}
				}
			}
			// The flag defaults to false, so it stays false whenever an entry is left over on
			// either side.
			if (prevTransforms.size() == 0 && currentTransforms.size() == 0)
			{
				fTransformsAreEqual = true;
			}
		}

		/// <summary>
		/// Uses the same one-for-one cancellation as checkTransformationEquality, removing the
		/// current entry and then the previous one before leaving the inner loop.
		/// </summary>
		private void checkTracerEquality(ListGlue prevTracers, ListGlue currentTracers)
		{
			IteratorGlue prevTracersIter = prevTracers.iterator();
			while (prevTracersIter.hasNext())
			{
				MethodTracer myMethodTracer = (MethodTracer) prevTracersIter.next();
				IteratorGlue currentTracersIter = currentTracers.iterator();
				while (currentTracersIter.hasNext())
				{
					MethodTracer otherMethodTracer = (MethodTracer) currentTracersIter.next();
					if (isMethodTracerEqual(myMethodTracer, otherMethodTracer))
					{
						currentTracersIter.remove();
						prevTracersIter.remove();
						break;
					}
				}
			}
			if (prevTracers.size() == 0 && currentTracers.size() == 0)
			{
				fTracersAreEqual = true;
			}
		}

		public virtual bool areTracersEqual()
		{
			return fTracersAreEqual;
		}

		public virtual bool areTransformationsEqual()
		{
			return fTransformsAreEqual;
		}

		public virtual bool matchClass()
		{
			throw new System.SystemException();
		}

		public virtual bool isMethodTracerEqual(MethodTracer myMethodTracer, MethodTracer otherMethodTracer)
		{
			return checkEqualsByProxy(myMethodTracer, otherMethodTracer);
		}

		public virtual bool isTransformationEqual(ITransformation myTransformation, ITransformation otherTransformation)
		{
			return checkEqualsByProxy(myTransformation, otherTransformation);
		}

		/// <summary>
		/// Both objects are wrapped in EqualsProxy, so they compare by concrete type and getter
		/// results rather than by their own Equals.
		/// </summary>
		private bool checkEqualsByProxy(object me, object other)
		{
			EqualsProxy proxyMe = new EqualsProxy(me);
			EqualsProxy proxyOther = new EqualsProxy(other);
			return proxyMe.Equals(proxyOther);
		}
	}
}

/*
 * Holds at most one CompilerLogDetails per thread in a ThreadLocalGlue subclass whose initial
 * value is null, so every thread starts with no record.
 */
using System;

namespace com.melsabex.diagnos.cmp.log
{
	using com.melsabex.diagnos.cmp.log;
	
	internal class CurrentCompilerLogDetails
	{
		/// <summary>
		/// Passes MyValue's full type name to ClassGlue.forName and ignores a TypeLoadException
		/// from that call.
		/// </summary>
		static CurrentCompilerLogDetails()
		{
			try
			{
				com.melsabex.dotnetglue.java.lang.ClassGlue.forName(typeof(com.melsabex.diagnos.cmp.log.CurrentCompilerLogDetails.MyValue).FullName);
			}
			catch (TypeLoadException)
			{
			}
			// DO NOTHING
		}
		private MyValue threadLocal;
		public CurrentCompilerLogDetails()
		{
			threadLocal = new MyValue(this);
		}

		public virtual CompilerLogDetails getCurrentLogDetails()
		{
			System.Object found_Renamed = threadLocal.getValue();
			if (found_Renamed != null)
			{
				return (CompilerLogDetails) found_Renamed;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The value is written only while the slot is empty, so a stored record is never replaced,
		/// only removed by clearCurrentLogDetails.
		/// </summary>
		public virtual void  setCurrentLogDetails(CompilerLogDetails value_Renamed)
		{
			System.Object found = threadLocal.getValue();
			if (found == null)
			{
				threadLocal.setValue(value_Renamed);
			}
		}

		public virtual void  clearCurrentLogDetails()
		{
			threadLocal.setValue(null);
		}
		private class MyValue:com.melsabex.dotnetglue.java.lang.ThreadLocalGlue
		{
			public MyValue(CurrentCompilerLogDetails enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private CurrentCompilerLogDetails enclosingInstance;
			public CurrentCompilerLogDetails Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(CurrentCompilerLogDetails enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			/// <summary>
			/// The null initial value makes getCurrentLogDetails return null on a thread that has
			/// not stored a record.
			/// </summary>
			protected override System.Object initialValue()
			{
				return null;
			}
		}
	}
}

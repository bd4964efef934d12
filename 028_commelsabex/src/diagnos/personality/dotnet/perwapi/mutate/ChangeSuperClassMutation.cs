/*
 * Swaps a class's base type when it currently inherits from the transformation's source class. The
 * class is then pointed at the replacement class, resolved through Ammunition, and the change is
 * logged. Classes with no superclass, or with a different one, are left unchanged.
 */
using System;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;


namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate {

	public class ChangeSuperClassMutation : IMutation {
		private readonly ICompilerLog fLog;
		private readonly Ammunition fAmmunition;
		private readonly ModeledClass fTargetClass;
		private readonly SubstituteClassTransformation fTransformation;
		
		public ChangeSuperClassMutation( ICompilerLog log, Ammunition ammunition, ModeledClass targetClass, SubstituteClassTransformation substituteClassTransformation) {
			fLog = log;
			fAmmunition = ammunition;
			fTargetClass = targetClass;
			fTransformation = substituteClassTransformation;
		}
		
		public void mutate() {
			// The cast makes the call bind to Object.Equals(Object), so the comparison uses the
			// name object's own override.
			if ( fTargetClass.hasSuperClass() && ((Object)fTargetClass.getSuperClassName()).Equals( fTransformation.getSourceClass())) {
				// getClassRefFromName faults in the replacement, which must carry a container name
				// or an exception is thrown.
				fTargetClass.getBackingClass().SuperType = fAmmunition.getClassRefFromName(
					fTransformation.getReplacementClass() );
				fLog.ICompilerLog_logInheritanceChange(
					fTransformation.getSourceClass(), fTransformation.getReplacementClass() );
			}
		}
	}
}

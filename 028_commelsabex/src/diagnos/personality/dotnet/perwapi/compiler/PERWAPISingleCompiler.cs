/*
 * Compiles a single class of an assembly by filling in the three hooks of ASingleCompiler. The
 * modeled class is built over the shared PE file and the target ClassDef, and the mutator is built
 * from the ammunition shared across the whole assembly. Committing does nothing, because
 * AssemblyBatchCompiler writes the PE file once after every class has been processed, so changes
 * stay in memory until then.
 */
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;

using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate;

using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.compiler
{
    public class PERWAPISingleCompiler : ASingleCompiler
    {
        private readonly EveryTimeAmmunition fCommonAmmunition;
        private readonly PEFile fSourcePEFile;
        private readonly ClassDef fTargetClass;
        private readonly DGCompilerSettings fSettings;
        private readonly ICompilerLog fLog;

        public PERWAPISingleCompiler(DGCompilerSettings settings, ICompilerLog log, IModuleFeedbackChannel feedback, IStringLocalizer localizer, PEFile sourceAssemblyDef,
                           EveryTimeAmmunition ammunition, ClassDef targetClass)
            : base(settings, log)
        {
            this.fSettings = settings;
            this.fLog = log;

            this.fCommonAmmunition = ammunition;
            this.fSourcePEFile = sourceAssemblyDef;
            this.fTargetClass = targetClass;
        }

        protected internal override IModeledClass doNewModeledClass()
        {
            // The modeled class also takes the personality from the settings.
            return new ModeledClass(this.fSourcePEFile, this.fTargetClass, fLog, fSettings.getPersonality());
        }

        protected internal override IClassMutator doNewMutator(IModeledClass targetClass)
        {
            // The target class argument is not used; every mutator here draws only on the shared
            // ammunition and log.
            return new ClassMutator(fCommonAmmunition, fLog);
        }

        protected internal override void doCommit(IModeledClass targetClass, IClassMutator mutator)
        {
            // DO NOTHING AT THIS TIME - No commit possible until all is done.
        }
    }
}

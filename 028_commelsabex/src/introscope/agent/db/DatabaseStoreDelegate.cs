using com.melsabex.util.classfile;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.db
{
    /// <summary>
    /// Every store method ignores its arguments and returns a newly created DatabaseResult whose
    /// status is set to 0 through returnNormalResult. Nothing is stored or checked, so each call
    /// succeeds with the same status, and each caller gets its own result object.
    /// </summary>
    public class DatabaseStoreDelegate
    {
        public DatabaseStoreDelegate() { }

        public static DatabaseResult storeMethodsTraced(ListGlue methodsToBeTraced)
        {
            return returnNormalResult();
        }

        public static DatabaseResult storeMethodTraced(bool isTraced, IModeledMethod method, ListGlue methodCalls)
        {
            return returnNormalResult();
        }

        public static DatabaseResult storeMethodsNotTraced(ListGlue methodsToBeTraced)
        {
            return returnNormalResult();
        }

        public static DatabaseResult storeClassesTraced(ListGlue classToBeTraced)
        {
            return returnNormalResult();
        }

        public static DatabaseResult storeClassTraced(bool isTraced, System.String className)
        {
            return returnNormalResult();
        }

        public static DatabaseResult storeMethodsTracers(ListGlue detailsToBeTraced)
        {
            return returnNormalResult();
        }

        public static DatabaseResult storeSpecialMethodsTracers(IClassName className, System.String methodName, System.String tracerName, System.String tracerGroupName, System.String tracerParameters, System.String tracerClass, System.String tracerResource)
        {
            return returnNormalResult();
        }

        /// <summary>
        /// Creates a new result on every call, so callers never share a result instance and can
        /// change one without affecting any other.
        /// </summary>
        static private DatabaseResult returnNormalResult()
        {
            DatabaseResult result = new DatabaseResult();
            result.setStatus(0);
            return result;
        }
    }
}

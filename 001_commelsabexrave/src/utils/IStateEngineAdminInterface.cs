/*
 * Declares admin hooks to get and set an untyped state, plus a separate engine state setter.
 */
namespace com.melsabex.rave.utils
{
    public interface IStateEngineAdminInterface
    {
        object IStateEngineAdmin_getState();

        void IStateEngineAdmin_setState(object state);

        void IStateEngineAdmin_setEngineState(object state);
    }
}

/*
 * Declares one factory step: from a feedback channel, a string localizer and the extension
 * directory as an ExtendedFile, the policy builds an IExtensionLocator.
 */
using com.melsabex.util.extension;
using com.melsabex.util.io;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.extension
{ 
    public interface IExtensionLocatorPolicy
    {
        IExtensionLocator createExtensionLocator(IModuleFeedbackChannel feedback, IStringLocalizer localizer, ExtendedFile extensionDirectory);
    }
}

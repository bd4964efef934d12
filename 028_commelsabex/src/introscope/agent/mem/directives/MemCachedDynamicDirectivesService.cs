/*
 * Serves custom trace directives kept in memory to the compiler and to listeners, and writes new
 * permanent directives back. Each read path asks the instrumentation service for a result, and
 * wraps its raw record collection in a MemCachedDirectiveCollection only when the result is not an
 * error. The whole-set and by-id paths add that wrapper to the caller's target collection and
 * return the result, while the by-label path streams one result per directive line to a listener.
 * export goes the other way, reaching the dynamic instrumentation service through the agent shim
 * on each call.
 */
using System;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;

namespace com.melsabex.introscope.agent.mem.directives
{
    public class MemCachedDynamicDirectivesService
            : IDynamicDirectivesService, IExportDirectiveCallback
    {
        private DynamicDirectivesResult addDynamicDirectiveCollection(
            IDynamicInstrumentationService instService,
            IClassSchemaPolicy policy,
            CollectionGlue targetDirectiveCollection,
            IModuleFeedbackChannel feedback)
        {
            // The result is returned whether or not it is an error; on error nothing is added to
            // the target.
            DynamicDirectivesResult result = instService.getDynamicDirectiveCollection();
            if (!result.isError())
            {
                MemCachedDirectiveCollection coll =
                    new MemCachedDirectiveCollection(
                    policy,
                    feedback,
                    result.getDynamicDirectiveCollection()
                                    );
                targetDirectiveCollection.add(coll);
            }

            return result;
        }

        private DynamicDirectivesResult addDynamicInstrumentationDirective(
            int id,
            IDynamicInstrumentationService instService,
            IClassSchemaPolicy policy,
            CollectionGlue targetDirectiveCollection,
            IModuleFeedbackChannel feedback)
        {
            DynamicDirectivesResult result =
                instService.getDynamicDirectiveById(id);
            if (!result.isError())
            {
                MemCachedDirectiveCollection coll =
                    new MemCachedDirectiveCollection(
                        policy,
                        feedback,
                        result.getDynamicDirectiveCollection());
                targetDirectiveCollection.add(coll);
                // Text is taken from the wrapper rather than the raw records, so records dropped
                // for invalid names or skipped as implicit are not reported back as checked.
                ArrayListGlue directiveText = new ArrayListGlue();

                IteratorGlue i = coll.getDirectives();
                while (i.hasNext())
                {
                    IMemCachedDirective directive = (IMemCachedDirective)i.next();
                    directiveText.add(directive.getText());
                }

                result.setCheckdDynamicDirectiveCollection(directiveText);
            }
            return result;
        }

        public virtual void getDynamicInstrumentationPBD(
            IDynamicInstrumentationListener listener,
            String label,
            bool permanentOnly,
            IDynamicInstrumentationService instService,
            IClassSchemaPolicy policy,
            IModuleFeedbackChannel feedback)
        {


            DynamicDirectivesResult result =
                instService.getDynamicDirectiveCollectionByLabel(label);
            if (!result.isError())
            {
                MemCachedDirectiveCollection coll =
                    new MemCachedDirectiveCollection(
                    policy,
                    permanentOnly,
                    feedback,
                    result.getDynamicDirectiveCollection());
                // The raw records are cleared once wrapped, before result serves as the template
                // for each per-line result.
                result.setDynamicDirectiveCollection(null);


                MapGlue pbdLines = coll.getTextLines();


                // When there are no lines, for instance because no records exist or all were
                // filtered out, one empty result marked last is still delivered, so the listener
                // gets a final result.
                if (pbdLines.isEmpty())
                {
                    result.setEmpty();
                    result.setLastResult(BooleanGlue.kTrue);
                    listener.deliverResult(result);
                    return;
                }

                IteratorGlue iterator = pbdLines.entrySet().iterator();
                while (iterator.hasNext())
                {
                    MapEntryGlue entry = (MapEntryGlue)iterator.next();
                    String strLabel = (String)entry.getKey();

                    ListGlue values = (ListGlue)entry.getValue();
                    IteratorGlue valuesIterator = values.iterator();
                    while (valuesIterator.hasNext())
                    {
                        // One result per line, carrying the label of its map entry and the line
                        // text; labels come in whatever order the map iterates.
                        DynamicDirectivesResult resLine = new DynamicDirectivesResult(result);
                        String line = (String)valuesIterator.next();
                        resLine.setLabel(strLabel);
                        resLine.setPbdLine(line);

                        // Here last is true while more lines remain, and the flag sent is its
                        // negation. With label A holding two lines and B one, and A iterated
                        // first, each A line sees another entry, so false is sent; the B line sees
                        // no entry and no value left, so true is sent only for that final line.
                        bool last = iterator.hasNext() || (!(iterator.hasNext()) && valuesIterator.hasNext());

                        resLine.setLastResult(new BooleanGlue(!last));

                        listener.deliverResult(resLine);
                    }
                }
            }
            else
            {
                // An error result is delivered as it is, marked last, as the only message for this
                // request.
                result.setLastResult(BooleanGlue.kTrue);
                listener.deliverResult(result);
            }
        }

        public virtual DynamicDirectivesResult addDynamicDirectiveCollection(
            IDynamicInstrumentationService dynamicInstrumentationService,
            IClassSchemaPolicy policy,
            IDynamicDirectivesServiceCallback collectionCallback,
            IModuleFeedbackChannel feedback)
        {
            // Both public overloads only unpack the callback's collection as the target and
            // delegate to the private versions.
            return this.addDynamicDirectiveCollection(
                dynamicInstrumentationService,
                policy,
                collectionCallback.getCollection(),
                feedback);
        }

        public virtual DynamicDirectivesResult addDynamicInstrumentationDirective(
            int id,
            IDynamicInstrumentationService dynamicInstrumentationService,
            IClassSchemaPolicy policy,
            IDynamicDirectivesServiceCallback collectionCallback,
            IModuleFeedbackChannel feedback)
        {
            return this.addDynamicInstrumentationDirective(
                id,
                dynamicInstrumentationService,
                policy,
                collectionCallback.getCollection(),
                feedback);
        }

        public virtual void export(String source, FlagName flagName, IClassName className, IMethodName methodName, TracerName tracerName,
               String nameParameter, String label, bool isActive, IClassName callingClassName, IMethodName callingMethodName)
        {


            try
            {
                IDynamicInstrumentationTransformer itDy = getDynamicInstrumentationTransformer();
                // A tracer name marks a tracer directive, stored with class, method, label, the
                // name parameter, tracer and group names and the calling class and method; without
                // one, only the group name and its active flag are stored.
                if (tracerName != null)
                {
                    itDy.getDynamicInstrumentationService().createPermanentDirective(className, methodName, label, nameParameter, tracerName.getName(), flagName.getName(), callingClassName, callingMethodName);
                }
                else
                {
                    itDy.getDynamicInstrumentationService().createPermanentGroupDirective(flagName.getName(), isActive);
                }
            }
            catch (AgentNotAvailableException localAgentNotAvailableException)
            {
                // When the agent is unavailable, the stack trace goes to standard error and
                // nothing is rethrown, so the caller gets no signal that the export did not
                // happen.
                SupportClass.WriteStackTrace(localAgentNotAvailableException, Console.Error);
            }
        }

        private IDynamicInstrumentationTransformer getDynamicInstrumentationTransformer()
        {
            // Resolved through the agent shim on every call; nothing is cached.
            return AgentShim.getAgent().IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer();
        }
    }
}

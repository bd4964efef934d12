/*
 * Builds the set of compiler directives from a collection of in-memory custom trace records and
 * renders them back as text. The constructor does all the work: it filters records by permanence
 * and directive type, maps each remaining type to a tracer, inherit-tracer or group directive, and
 * drops records whose names fail to convert. getDirectives hands the built directives to the
 * compiler, getText gives one line per directive in build order, and getTextLines groups the lines
 * by label.
 */
using System;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;

namespace com.melsabex.introscope.agent.mem.directives
{
    /// <summary>
    /// Stores custom tracers configured using Introscope API 
    /// only in memory.
    /// </summary>
    public class MemCachedDirectiveCollection
        : com.melsabex.diagnos.cmp.directives.IDirectiveCollection
    {

        /// <summary>
        /// all dynamic instrumentation directives
        /// </summary>
        internal CollectionGlue fElements;

        internal ListGlue fText;

        /// <summary>
        /// memcache directive collection
        /// </summary>
        /// <param name="dynamicDirectiveCollection">is a  CollectionGlue of MemCachedDirectiveInfo</param>
        public MemCachedDirectiveCollection(IClassSchemaPolicy policy,
            IModuleFeedbackChannel moduleFeedbackChannel,
            CollectionGlue dynamicDirectiveCollection)
            : this(policy, false, moduleFeedbackChannel, dynamicDirectiveCollection)
        {
        }

        /// <summary>
        /// memcache directive collection
        /// </summary>
        /// <param name="dynamicDirectiveCollection">is a Collection of MemCachedDirectiveInfo</param>
        public MemCachedDirectiveCollection(IClassSchemaPolicy policy,
            bool permanentOnly, 
            IModuleFeedbackChannel moduleFeedbackChannel,
            CollectionGlue dynamicDirectiveCollection)
        {
            // Starts empty, so a null or empty input yields a collection with no directives rather
            // than a null list.
            fElements = new ArrayListGlue();
            if (dynamicDirectiveCollection != null)
            {
                IteratorGlue iterator = dynamicDirectiveCollection.iterator();
                while (iterator.hasNext())
                {
                    MemCachedDirectiveInfo info = (MemCachedDirectiveInfo)iterator.next();
                    int type = info.getDirectiveType();
                    // Skips records that are not permanent only when permanentOnly is set; with it
                    // false every record passes this test.
                    if (!(permanentOnly && !info.isPermanent()))
                    {
                        // Implicit and conditional implicit tracer records are skipped entirely;
                        // every other type reaches the mapping below.
                        if (type != IDynamicInstrumentationImplementationConstants_Fields.kTracerImplicitDirectiveType && type != IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalImplicitDirectiveType)
                        {   // do not create PBD directives
                            try
                            {
                                IMemCachedDirective directive = null;
                                if (info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerDirectiveType)
                                {
                                    directive = new MemCachedDirective(policy, moduleFeedbackChannel, info);
                                }
                                else if (info.getDirectiveType() == IDynamicInstrumentationImplementationConstants_Fields.kTracerInheritDirectiveType)
                                {
                                    // Marks the caller's record itself as inherit-style, so the
                                    // directive switches to the inheritance matcher and text; the
                                    // change stays on the record after the constructor returns.
                                    info.setInterface(true);
                                    directive = new MemCachedDirective(policy, moduleFeedbackChannel, info);
                                }
                                else
                                {
                                    // Any type that is neither tracer nor inherit tracer is built
                                    // as a group directive.
                                    directive = new GroupMemCachedDirective(policy, moduleFeedbackChannel, info);
                                }

                                if (directive != null)
                                {
                                    fElements.add(directive);
                                    // The trace message is built only when tracing is on, so
                                    // getText formatting is not done otherwise.
                                    if (moduleFeedbackChannel.isTraceEnabled())
                                    {
                                        moduleFeedbackChannel.trace("loaded directive" + directive.getText());
                                    }
                                }
                            }
                            catch (com.melsabex.diagnos.cmp.directives.parser.DGInvalidTracerNameException localDGInvalidTracerNameException)
                            {
                                // Each of these name errors only prints its stack trace to
                                // standard error; the record is left out and the loop continues
                                // with the next one, while other exception types propagate.
                                SupportClass.WriteStackTrace(localDGInvalidTracerNameException, Console.Error);
                            }
                            catch (InvalidClassNameException localInvalidClassNameException)
                            {
                                SupportClass.WriteStackTrace(localInvalidClassNameException, Console.Error);
                            }
                            catch (InvalidMethodDescriptorException localInvalidMethodDescriptorException)
                            {
                                SupportClass.WriteStackTrace(localInvalidMethodDescriptorException, Console.Error);
                            }
                            catch (InvalidMethodNameException localInvalidMethodNameException)
                            {
                                SupportClass.WriteStackTrace(localInvalidMethodNameException, Console.Error);
                            }

                        }
                    }
                }
            }
        }


        public virtual IteratorGlue getDirectives()
        {
            return fElements.iterator();
        }

        public virtual String getName()
        {
            return "Dynamic Directives From Memory";
        }


        /// <summary>
        /// ListGlue has String entries for each text line returned for the directives.
        /// </summary>
        /// <returns>a list of string text representations of the directives</returns>
        public virtual ListGlue getText()
        {
            // Returns a new list on each call, one string per directive in the order they were
            // added.
            ArrayListGlue list = new ArrayListGlue();

            IteratorGlue iterator = fElements.iterator();
            while (iterator.hasNext())
            {
                IMemCachedDirective directive = (IMemCachedDirective)iterator.next();
                list.add(directive.getText());
            }

            return list;
        }

        /// <summary>
        /// Groups lines by label; for example, directives labelled x, x and y yield x mapped to the
        /// first two lines and y mapped to the third.
        /// </summary>
        public virtual MapGlue getTextLines()
        {
            MapGlue list = new HashMapGlue();

            IteratorGlue iterator = fElements.iterator();
            while (iterator.hasNext())
            {
                IMemCachedDirective directive = (IMemCachedDirective)iterator.next();

                String strLable = directive.getLabel();
                // The stored value is always an ArrayListGlue because only this method puts values
                // in the map.
                ListGlue directives = (ArrayListGlue)list.getValue(strLable);
                if (directives == null)
                {
                    directives = new ArrayListGlue();
                    list.put(strLable, directives);
                }
                // Appends rather than replaces, so directives sharing a label accumulate in one
                // list in build order.
                directives.addAll(directive.getTextLines());
            }

            return list;
        }
    }
}

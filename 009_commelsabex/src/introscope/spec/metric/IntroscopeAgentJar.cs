/*
 * Packs batches of agent metric data into compact serializable sets, and defines the frequency
 * value and exception types that go with them. CompressingAgentMetricDataSet2 takes the start,
 * stop and frequency of the first binding as shared by the whole set. It files each binding that
 * matches them into an absent, zero, integer or long list holding only per-metric fields, and
 * keeps every other binding whole; toArray rebuilds full AgentMetricData from those lists plus the
 * shared fields. Its writeExternal and reading constructor must keep the same field order, which
 * HistoricAgentMetricDataSet extends by appending a timestamp. The two FastSerialized sets write a
 * length-prefixed array instead, and Frequency hands out one cached instance per period so that
 * frequencies can be matched by reference.
 */
using System;

namespace com.melsabex.introscope.spec.metric
{
    public class CompressingAgentMetricDataSet2 : com.melsabex.util.io.IConstructorExternalizable, 
    com.melsabex.introscope.spec.server.beans.agent.ICompressedTimesliceData
    {
        private const long serialVersionUID = unchecked((long)(-5097803348005109597L));
        /// <summary>
        /// Start and stop of the first binding, shared by every compressed entry and put back into
        /// each one by toArray; both are zero when the set was built from an empty array.
        /// </summary>
        private long fStartTime;
        private long fEndTime;
        /// <summary>
        /// Frequency of the first binding, or null for an empty set; it is also shared by every
        /// compressed entry.
        /// </summary>
        private Frequency fFrequency;
        /// <summary>
        /// The four lists below hold ICompressedMetric entries that store only the metric and its
        /// own figures, never times or frequency.
        /// </summary>
        private com.melsabex.dotnetglue.java.util.ListGlue fAbsent;
        private com.melsabex.dotnetglue.java.util.ListGlue fIntegers;
        private com.melsabex.dotnetglue.java.util.ListGlue fLongs;
        private com.melsabex.dotnetglue.java.util.ListGlue fZeros;
        /// <summary>
        /// Bindings whose frequency or times differ from the shared ones, or whose value is neither
        /// integer nor long; they are serialized and returned exactly as given.
        /// </summary>
        private AgentMetricData[] fUncompressedBindings;
        
        /// <summary>
        /// Classifies each binding once. Example: for three bindings over the same period and
        /// frequency, one absent, one integer with count 0 and value, min and max 0, and one long
        /// with count 5, the first goes to fAbsent, the second to fZeros and the third to fLongs. A
        /// null array throws at the Length check.
        /// </summary>
        public CompressingAgentMetricDataSet2(AgentMetricData[] bindings)
        {
            // The first binding sets the shared fields, so it matches them in the loop below as
            // long as its getters return the same values twice.
            if (bindings.Length != 0)
            {
                fStartTime = bindings[0].getDataValue().getStartTimestampInMillis();
                fEndTime = bindings[0].getDataValue().getStopTimestampInMillis();
                fFrequency = bindings[0].getFrequency();
            }
            else
            {
                fStartTime = 0L;
                fEndTime = 0L;
                fFrequency = null;
            }
            fIntegers = new com.melsabex.dotnetglue.java.util.ArrayListGlue(bindings.Length);
            fLongs = new com.melsabex.dotnetglue.java.util.ArrayListGlue(bindings.Length);
            fZeros = new com.melsabex.dotnetglue.java.util.ArrayListGlue(bindings.Length);
            com.melsabex.dotnetglue.java.util.ListGlue uncompressibleBindings = new com.melsabex.dotnetglue.java.util.ArrayListGlue(bindings.Length);
            fAbsent = new com.melsabex.dotnetglue.java.util.ArrayListGlue(bindings.Length);
            for (int i = 0; i < bindings.Length; i++)
            {
                AgentMetricData binding = bindings[i];
                com.melsabex.introscope.spec.server.beans.metricdata.IMetricDataValue value_Renamed = binding.getDataValue();
                // Frequency does not override Equals, so this compares references; it matches only
                // when both sides are the same cached Frequency instance. A binding that fails any
                // of the three tests keeps its own times and frequency by staying uncompressed.
                if (!binding.getFrequency().Equals(fFrequency) || (value_Renamed.getStartTimestampInMillis() != fStartTime) || (value_Renamed.getStopTimestampInMillis() != fEndTime))
                {
                    uncompressibleBindings.add(bindings[i]);
                }
                else if (value_Renamed.dataIsAbsent())
                {
                    // Absence is tested before the value type, so an absent integer or long value
                    // is stored only as a hole of its type.
                    fAbsent.add(new AbsentTimeslice(bindings[i].getAgentMetric(), value_Renamed));
                }
                else if (value_Renamed is com.melsabex.introscope.stat.timeslice.IntegerTimeslicedValue)
                {
                    com.melsabex.introscope.stat.timeslice.IntegerTimeslicedValue integerValue = (com.melsabex.introscope.stat.timeslice.IntegerTimeslicedValue) value_Renamed;
                    // A value with no data points and an all-zero value, minimum and maximum needs
                    // only its metric and type, since ZeroTimeslice rebuilds those zeros.
                    if (integerValue.getDataPointCount() == 0L && integerValue.getValue() == 0 && integerValue.getMinimum() == 0 && 
                        integerValue.getMaximum() == 0)
                    {
                        fZeros.add(new ZeroTimeslice(bindings[i].getAgentMetric(), integerValue));
                    }
                    else
                    {
                        // Keeps count, value, minimum and maximum; only the times and frequency
                        // are dropped.
                        fIntegers.add(new CompressedIntegerTimeslice(bindings[i].getAgentMetric(), integerValue));
                    }
                }
                else if (value_Renamed is com.melsabex.introscope.stat.timeslice.LongTimeslicedValue)
                {
                    com.melsabex.introscope.stat.timeslice.LongTimeslicedValue longValue = (com.melsabex.introscope.stat.timeslice.LongTimeslicedValue) value_Renamed;
                    if (longValue.getDataPointCount() == 0L && longValue.getValue() == 0L && longValue.getMinimum() == 0L && longValue.getMaximum() == 0L)
                    {
                        fZeros.add(new ZeroTimeslice(bindings[i].getAgentMetric(), longValue));
                    }
                    else
                    {
                        fLongs.add(new CompressedLongTimeslice(bindings[i].getAgentMetric(), (com.melsabex.introscope.stat.timeslice.LongTimeslicedValue) value_Renamed));
                    }
                }
                else
                {
                    // Values of any other class cannot be rebuilt by the compressed entries, so
                    // they are kept whole.
                    uncompressibleBindings.add(bindings[i]);
                }
            }
            // Copies the leftover bindings into an exact-size array; an empty list gives a
            // zero-length array, which toArray checks for.
            this.fUncompressedBindings = ((AgentMetricData[]) ((com.melsabex.dotnetglue.java.util.CollectionGlue)uncompressibleBindings).toArray(new AgentMetricData[uncompressibleBindings.size()]));
        }
        
        /// <summary>
        /// Reads exactly what writeExternal writes, in the same order: times, frequency, then a
        /// count and entries for the absent, zero, integer and long lists, then the uncompressed
        /// array. Changing one side without the other misaligns the stream, and subclasses read
        /// their own fields only after this returns.
        /// </summary>
        public CompressingAgentMetricDataSet2(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
        {
            fStartTime = in_Renamed.readLong();
            fEndTime = in_Renamed.readLong();
            fFrequency = (Frequency) in_Renamed.readObject();
            int size = in_Renamed.readInt();
            // Capacity 0 is only a starting size; the lists grow as entries are added.
            fAbsent = new com.melsabex.dotnetglue.java.util.ArrayListGlue(0);
            for (int i = 0; i < size; i++)
            {
                fAbsent.add(new AbsentTimeslice(in_Renamed));
            }
            size = in_Renamed.readInt();
            fZeros = new com.melsabex.dotnetglue.java.util.ArrayListGlue(0);
            for (int i = 0; i < size; i++)
            {
                fZeros.add(new ZeroTimeslice(in_Renamed));
            }
            size = in_Renamed.readInt();
            fIntegers = new com.melsabex.dotnetglue.java.util.ArrayListGlue(0);
            for (int i = 0; i < size; i++)
            {
                fIntegers.add(new CompressedIntegerTimeslice(in_Renamed));
            }
            size = in_Renamed.readInt();
            fLongs = new com.melsabex.dotnetglue.java.util.ArrayListGlue(0);
            for (int i = 0; i < size; i++)
            {
                fLongs.add(new CompressedLongTimeslice(in_Renamed));
            }
            fUncompressedBindings = (AgentMetricData[]) in_Renamed.readObject();
        }

        /// <summary>
        /// Writes each list as an int count followed by its entries, so the reader knows how many
        /// entries of each kind to construct. The list order here fixes the stream format.
        /// </summary>
        public virtual void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
        {
            out_Renamed.writeLong(fStartTime);
            out_Renamed.writeLong(fEndTime);
            out_Renamed.writeObject(fFrequency);
            out_Renamed.writeInt(fAbsent.size());
            // Each entry writes only its metric and type, plus count, value, minimum and maximum
            // for integer and long entries.
            for (com.melsabex.dotnetglue.java.util.IteratorGlue iter = fAbsent.iterator(); iter.hasNext(); )
            {
                ((AbsentTimeslice) iter.next()).writeExternal(out_Renamed);
            }
            out_Renamed.writeInt(fZeros.size());
            for (com.melsabex.dotnetglue.java.util.IteratorGlue iter = fZeros.iterator(); iter.hasNext(); )
            {
                ((ZeroTimeslice) iter.next()).writeExternal(out_Renamed);
            }
            out_Renamed.writeInt(fIntegers.size());
            for (com.melsabex.dotnetglue.java.util.IteratorGlue iter = fIntegers.iterator(); iter.hasNext(); )
            {
                ((CompressedIntegerTimeslice) iter.next()).writeExternal(out_Renamed);
            }
            out_Renamed.writeInt(fLongs.size());
            for (com.melsabex.dotnetglue.java.util.IteratorGlue iter = fLongs.iterator(); iter.hasNext(); )
            {
                ((CompressedLongTimeslice) iter.next()).writeExternal(out_Renamed);
            }
            out_Renamed.writeObject(fUncompressedBindings);
        }

        /// <summary>
        /// Turns each compressed entry back into an AgentMetricData by handing it the shared times
        /// and frequency; the result keeps the list's order.
        /// </summary>
        private com.melsabex.dotnetglue.java.util.ListGlue convertToMetricData(com.melsabex.dotnetglue.java.util.ListGlue data, long startTime, long endTime, Frequency frequency)
        {
            com.melsabex.dotnetglue.java.util.ListGlue result = new com.melsabex.dotnetglue.java.util.ArrayListGlue(data.size());
            for (com.melsabex.dotnetglue.java.util.IteratorGlue iter = data.iterator(); iter.hasNext(); )
            {
                result.add(((ICompressedMetric) iter.next()).getAgentMetric(startTime, endTime, frequency));
            }
            return result;
        }

        /// <summary>
        /// Rebuilds all bindings in a fixed group order: absent, zero, integer, long, then
        /// uncompressed. Output order therefore differs from constructor input whenever groups are
        /// interleaved; for example, input [long, absent, integer] comes back as [absent, integer,
        /// long]. Each call builds new AgentMetricData objects for the compressed groups.
        /// </summary>
        public virtual AgentMetricData[] toArray()
        {
            // 2048 is an initial capacity only; larger sets still fit.
            com.melsabex.dotnetglue.java.util.ListGlue decompressedArray = new com.melsabex.dotnetglue.java.util.ArrayListGlue(2048);
            decompressedArray.addAll(convertToMetricData(fAbsent, fStartTime, fEndTime, fFrequency));
            decompressedArray.addAll(convertToMetricData(fZeros, fStartTime, fEndTime, fFrequency));
            decompressedArray.addAll(convertToMetricData(fIntegers, fStartTime, fEndTime, fFrequency));
            decompressedArray.addAll(convertToMetricData(fLongs, fStartTime, fEndTime, fFrequency));
            // Skips wrapping the array when every binding was compressed.
            if (fUncompressedBindings.Length != 0)
            {
                decompressedArray.addAll(com.melsabex.dotnetglue.java.util.ArraysGlue.asList(fUncompressedBindings));
            }
            return (AgentMetricData[]) ((com.melsabex.dotnetglue.java.util.CollectionGlue)decompressedArray).toArray(new AgentMetricData[decompressedArray.size()]);
        }
        
        /// <summary>
        /// Implemented by each compressed entry kind; the set supplies the shared start, stop and
        /// frequency when rebuilding.
        /// </summary>
        public interface ICompressedMetric
        {
            AgentMetricData getAgentMetric(long startTime, long endTime, Frequency frequency);
        }

        /// <summary>
        /// Stands for a binding whose data is absent. Only the metric and value type are kept, and
        /// getAgentMetric rebuilds a hole value of that type over the given period.
        /// </summary>
        private sealed class AbsentTimeslice : com.melsabex.util.io.IConstructorExternalizable, ICompressedMetric
        {
            private AgentMetric fMetric;
            private int fType;

            /// <summary>
            /// Reads the metric, then the type, matching writeExternal.
            /// </summary>
            public AbsentTimeslice(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
            {
                fMetric = (AgentMetric) in_Renamed.readObject();
                fType = in_Renamed.readInt();
            }

            public AbsentTimeslice(AgentMetric metric, com.melsabex.introscope.spec.server.beans.metricdata.IMetricDataValue value_Renamed)
            {
                fMetric = metric;
                fType = value_Renamed.getType();
            }

            public void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
            {
                out_Renamed.writeObject(fMetric);
                out_Renamed.writeInt(fType);
            }

            public AgentMetricData getAgentMetric(long startTime, long endTime, Frequency frequency)
            {
                return new AgentMetricData(fMetric, frequency, com.melsabex.introscope.stat.timeslice.ATimeslicedValue.createHoleValue(fType, startTime, endTime));
            }
        }

        /// <summary>
        /// Stands for an integer or long binding with no data points and all-zero figures; the
        /// stored type decides which value class is rebuilt.
        /// </summary>
        private sealed class ZeroTimeslice : com.melsabex.util.io.IConstructorExternalizable, ICompressedMetric
        {
            private AgentMetric fMetric;
            private int fType;

            public ZeroTimeslice(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
            {
                fMetric = (AgentMetric) in_Renamed.readObject();
                fType = in_Renamed.readInt();
            }

            public ZeroTimeslice(AgentMetric metric, com.melsabex.introscope.spec.server.beans.metricdata.IMetricDataValue value_Renamed)
            {
                fMetric = metric;
                fType = value_Renamed.getType();
            }

            public void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
            {
                out_Renamed.writeObject(fMetric);
                out_Renamed.writeInt(fType);
            }

            public AgentMetricData getAgentMetric(long startTime, long endTime, Frequency frequency)
            {
                // Entries are created only from integer or long values, so any type not reported
                // as integer is rebuilt as a long value.
                if (TypeInquisitor.isInteger(fType))
                {
                    return new AgentMetricData(fMetric, frequency, new com.melsabex.introscope.stat.timeslice.IntegerTimeslicedValue(fType, startTime, endTime, null, 
                            0, false, 0, 0, 0));
                }
                return new AgentMetricData(fMetric, frequency, new com.melsabex.introscope.stat.timeslice.LongTimeslicedValue(fType, startTime, endTime, null, 0L, false, 
                        0L, 0L, 0L));
            }
        }

        /// <summary>
        /// Keeps the figures of an integer value. The count is a long while value, minimum and
        /// maximum are ints, and the read and write orders must match field by field.
        /// </summary>
        private sealed class CompressedIntegerTimeslice : com.melsabex.util.io.IConstructorExternalizable, ICompressedMetric
        {
            private AgentMetric fMetric;
            private int fValue;
            private int fMin;
            private int fMax;
            private long fCount;
            private int fType;

            /// <summary>
            /// Reads in this order: metric, type, count, value, minimum, maximum.
            /// </summary>
            public CompressedIntegerTimeslice(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
            {
                fMetric = (AgentMetric) in_Renamed.readObject();
                fType = in_Renamed.readInt();
                fCount = in_Renamed.readLong();
                fValue = in_Renamed.readInt();
                fMin = in_Renamed.readInt();
                fMax = in_Renamed.readInt();
            }

            public CompressedIntegerTimeslice(AgentMetric metric, com.melsabex.introscope.stat.timeslice.IntegerTimeslicedValue value_Renamed)
            {
                fMetric = metric;
                fType = value_Renamed.getType();
                fCount = value_Renamed.getDataPointCount();
                fValue = value_Renamed.getValue();
                fMin = value_Renamed.getMinimum();
                fMax = value_Renamed.getMaximum();
            }

            public void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
            {
                out_Renamed.writeObject(fMetric);
                out_Renamed.writeInt(fType);
                out_Renamed.writeLong(fCount);
                out_Renamed.writeInt(fValue);
                out_Renamed.writeInt(fMin);
                out_Renamed.writeInt(fMax);
            }

            /// <summary>
            /// Rebuilds the value from the stored figures and the set's shared times and frequency.
            /// </summary>
            public AgentMetricData getAgentMetric(long startTime, long endTime, Frequency frequency)
            {
                return new AgentMetricData(fMetric, frequency, new com.melsabex.introscope.stat.timeslice.IntegerTimeslicedValue(fType, startTime, endTime, null, 
                        fCount, false, fValue, fMin, fMax));
            }
        }

        /// <summary>
        /// Long counterpart of CompressedIntegerTimeslice, with value, minimum and maximum written
        /// as longs instead of ints.
        /// </summary>
        private sealed class CompressedLongTimeslice : com.melsabex.util.io.IConstructorExternalizable, ICompressedMetric
        {
            private AgentMetric fMetric;
            private long fValue;
            private long fMin;
            private long fMax;
            private long fCount;
            private int fType;

            public CompressedLongTimeslice(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
            {
                fMetric = (AgentMetric) in_Renamed.readObject();
                fType = in_Renamed.readInt();
                fCount = in_Renamed.readLong();
                fValue = in_Renamed.readLong();
                fMin = in_Renamed.readLong();
                fMax = in_Renamed.readLong();
            }

            public CompressedLongTimeslice(AgentMetric metric, com.melsabex.introscope.stat.timeslice.LongTimeslicedValue value_Renamed)
            {
                fMetric = metric;
                fType = value_Renamed.getType();
                fCount = value_Renamed.getDataPointCount();
                fValue = value_Renamed.getValue();
                fMin = value_Renamed.getMinimum();
                fMax = value_Renamed.getMaximum();
            }

            public void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
            {
                out_Renamed.writeObject(fMetric);
                out_Renamed.writeInt(fType);
                out_Renamed.writeLong(fCount);
                out_Renamed.writeLong(fValue);
                out_Renamed.writeLong(fMin);
                out_Renamed.writeLong(fMax);
            }

            public AgentMetricData getAgentMetric(long startTime, long endTime, Frequency frequency)
            {
                return new AgentMetricData(fMetric, frequency, new com.melsabex.introscope.stat.timeslice.LongTimeslicedValue(fType, startTime, endTime, null, 
                        fCount, false, fValue, fMin, fMax));
            }
        }
    }

    public class ConflictingTypesException : TypeException
    {
        private const long serialVersionUID = unchecked((long)(-4914314426021813856L));

        public ConflictingTypesException(com.melsabex.util.text.ILocalizableMessage message) : base(message)
        {
        }
        public ConflictingTypesException(string internalMessage, com.melsabex.util.text.ILocalizableMessage message) : base(internalMessage, message)
        {
        }
    }

    public class ConstantValueCannotChangeException : ValueException
    {
        private const long serialVersionUID = unchecked((long)(-5773351905617598577L));
        public ConstantValueCannotChangeException(com.melsabex.util.text.ILocalizableMessage message) : base(message)
        {
        }
        public ConstantValueCannotChangeException(string internalMessage, com.melsabex.util.text.ILocalizableMessage message) : base(internalMessage, message)
        {
        }
    }

    /// <summary>
    /// Base of MetricNotFoundException; every constructor forwards its arguments unchanged to
    /// ALocalizableException.
    /// </summary>
    public class ESEException : com.melsabex.util.text.ALocalizableException
    {
        private const long serialVersionUID = unchecked((long)(5751401365992237765L));

        public ESEException(com.melsabex.util.text.ILocalizableMessage userMessage) : base(userMessage)
        {
        }

        public ESEException(Exception cause, com.melsabex.util.text.ILocalizableMessage userMessage) : base(cause, userMessage)
        {
        }

        public ESEException(string internalMessage, com.melsabex.util.text.ILocalizableMessage userMessage) : base(internalMessage, userMessage)
        {
        }

        public ESEException(string internalMessage, Exception cause, com.melsabex.util.text.ILocalizableMessage userMessage) : base(internalMessage, cause, userMessage)
        {
        }

        /// <summary>
        /// Wraps another ESEException as the cause and reuses its localizable message, so the
        /// user-facing text stays the same.
        /// </summary>
        public ESEException(ESEException t) : base(t, t.ILocalizableException_getLocalizableMessage())
        {
        }

        public ESEException(Exception t) : base(t)
        {
        }
    }

    /// <summary>
    /// Serializes the bindings without compression, as an int count followed by each binding's
    /// metric, value and frequency period; a null array is written as -1.
    /// </summary>
    public class FastSerializedAgent2MetricDataSet : com.melsabex.dotnetglue.java.io.ExternalizableGlue, com.melsabex.dotnetglue.java.io.SerializableGlue, com.melsabex.introscope.spec.server.beans.agent.ICompressedTimesliceData
    {
        private const long serialVersionUID = unchecked((long)(4730770199924624043L));
        private AgentMetricData[] fBindings;

        /// <summary>
        /// Keeps the given array by reference; toArray returns this same array.
        /// </summary>
        public FastSerializedAgent2MetricDataSet(AgentMetricData[] bindings)
        {
            fBindings = bindings;
        }

        /// <summary>
        /// Leaves fBindings null until readExternal fills it.
        /// </summary>
        public FastSerializedAgent2MetricDataSet()
        {
        }

        public virtual void readExternal(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
        {
            fBindings = readData(in_Renamed);
        }

        /// <summary>
        /// A count of 0 gives an empty array and a negative count gives null, mirroring the -1 that
        /// writeData writes for null.
        /// </summary>
        private AgentMetricData[] readData(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
        {
            AgentMetricData[] bindings = null;
            int size = in_Renamed.readInt();
            if (size > -1)
            {
                System.Collections.Generic.List<AgentMetricData> read = new System.Collections.Generic.List<AgentMetricData>();
                for (int i = 0; i < size; i++)
                {
                    read.Add(readPartialData(in_Renamed));
                }
                bindings = read.ToArray();
            }
            return bindings;
        }

        /// <summary>
        /// Picks the value class from the metric's attribute type, since the stream holds no class
        /// marker for the value. Integer types get IntegerTimeslicedValue, long types get
        /// LongTimeslicedValue, and all others get StringTimeslicedValue. The value written for a
        /// binding must be of the class its metric's attribute type selects, or the rest of the
        /// stream is misread.
        /// </summary>
        private AgentMetricData readPartialData(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
        {
            AgentMetric metric = (AgentMetric) in_Renamed.readObject();
            int metricType = metric.getAttributeType();


            com.melsabex.introscope.stat.timeslice.ATimeslicedValue value_Renamed = null;
            if (TypeInquisitor.isInteger(metricType))
            {
                value_Renamed = new com.melsabex.introscope.stat.timeslice.IntegerTimeslicedValue();
            }
            else if (TypeInquisitor.isLong(metricType))
            {
                value_Renamed = new com.melsabex.introscope.stat.timeslice.LongTimeslicedValue();
            }
            else
            {
                value_Renamed = new com.melsabex.introscope.stat.timeslice.StringTimeslicedValue();
            }
            value_Renamed.readExternal(in_Renamed);
            // The period is stored as int milliseconds and turned back into the cached Frequency
            // instance, so frequencies read here compare equal by reference.
            return new AgentMetricData(metric, Frequency.getFrequencyInMillis(in_Renamed.readInt()), value_Renamed);
        }

        private void writePartialData(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed, AgentMetricData data)
        {
            // Order here must match readPartialData: metric, value, then period.
            out_Renamed.writeObject(data.getAgentMetric());
            data.getTimeslicedValue().writeExternal(out_Renamed);
            // The cast keeps only the low 32 bits; periods handed out by getFrequencyInMillis are
            // clamped to fit an int.
            out_Renamed.writeInt((int) data.getFrequency().getPeriodInMilliseconds());
        }

        /// <summary>
        /// Writes -1 for a null array so readData can restore null rather than an empty array.
        /// </summary>
        private void writeData(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed, AgentMetricData[] data)
        {
            if (data == null)
            {
                out_Renamed.writeInt(-1);
                return;
            }
            out_Renamed.writeInt(data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                writePartialData(out_Renamed, data[i]);
            }
        }

        public virtual void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
        {
            writeData(out_Renamed, fBindings);
        }

        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public virtual AgentMetricData[] toArray()
        {
            return fBindings;
        }
    }

    /// <summary>
    /// Same count-prefixed layout as FastSerializedAgent2MetricDataSet, but each element writes and
    /// reads itself through AgentMetricData's own externalization.
    /// </summary>
    public class FastSerializedAgentMetricDataSet : com.melsabex.dotnetglue.java.io.ExternalizableGlue, com.melsabex.dotnetglue.java.io.SerializableGlue, com.melsabex.introscope.spec.server.beans.agent.ICompressedTimesliceData
    {
        private const long serialVersionUID = unchecked((long)(-2939470392744967173L));
        private AgentMetricData[] fBindings;

        public FastSerializedAgentMetricDataSet(AgentMetricData[] bindings)
        {
            fBindings = bindings;
        }

        public FastSerializedAgentMetricDataSet()
        {
        }

        public virtual void readExternal(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
        {
            fBindings = readData(in_Renamed);
        }

        private AgentMetricData[] readData(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
        {
            AgentMetricData[] bindings = null;
            int size = in_Renamed.readInt();
            if (size > -1)
            {
                System.Collections.Generic.List<AgentMetricData> read = new System.Collections.Generic.List<AgentMetricData>();
                for (int i = 0; i < size; i++)
                {
                    // Each element is created empty and filled from the stream in the order
                    // writeData wrote them.
                    AgentMetricData binding = new AgentMetricData();
                    binding.readExternal(in_Renamed);
                    read.Add(binding);
                }
                bindings = read.ToArray();
            }
            return bindings;
        }

        private void writeData(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed, AgentMetricData[] data)
        {
            if (data == null)
            {
                out_Renamed.writeInt(-1);
                return;
            }
            out_Renamed.writeInt(data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                data[i].writeExternal(out_Renamed);
            }
        }

        public virtual void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
        {
            writeData(out_Renamed, fBindings);
        }

        public virtual AgentMetricData[] toArray()
        {
            return fBindings;
        }
    }

    /// <summary>
    /// A period in milliseconds. Instances from the static factories are cached per millisecond
    /// value, and Equals is not overridden, so code that matches frequencies depends on getting the
    /// same instance; readResolve maps a deserialized copy back onto it.
    /// </summary>
    public sealed class Frequency : com.melsabex.dotnetglue.java.io.ExternalizableGlue, com.melsabex.dotnetglue.java.io.SerializableGlue, 
    com.melsabex.isengard.data.IIsengardReadResolve, com.melsabex.isengard.data.IIsengardCachedData
    {
        private const long serialVersionUID = unchecked((long)(-4575905918559765771L));
        /// <summary>
        /// Must be declared before the default-frequency fields: static initializers run in text
        /// order and addESEFrequencyToCache uses this table, so moving it below them would leave it
        /// null while they are built.
        /// </summary>
        private static readonly com.melsabex.util.adt.LongHashtable sFrequencyCache = new com.melsabex.util.adt.LongHashtable();
        public static readonly Frequency[] kZeroLengthESEFrequencyArray = new Frequency[0];
        public const int kDefaultSystemFrequencyInSeconds = 15;
        public const long kDefaultSystemFrequencyInMillis = 1000 * 15L;
        public static readonly Frequency kDefaultSystemFrequency = addESEFrequencyToCache(kDefaultSystemFrequencyInMillis);
        /// <summary>
        /// Evaluates left to right as 15000 / 2, giving 7500 ms.
        /// </summary>
        public const long kDefaultAgentFrequencyInMillis = 1000 * 15L/2;
        public static readonly Frequency kDefaultAgentFrequency = addESEFrequencyToCache(kDefaultAgentFrequencyInMillis);
        private long fMilliseconds;

        private static Frequency lookupESEFrequencyFromCache(long millis)
        {
            return (Frequency) sFrequencyCache.get_Renamed(millis);
        }

        /// <summary>
        /// Returns the default instances directly, then tries an unlocked lookup, and takes the
        /// lock in addESEFrequencyToCache only on a miss.
        /// </summary>
        private static Frequency getESEFrequencyFromCache(long millis)
        {
            if (millis == kDefaultSystemFrequencyInMillis)
            {
                return kDefaultSystemFrequency;
            }
            if (millis == kDefaultAgentFrequencyInMillis)
            {
                return kDefaultAgentFrequency;
            }
            Frequency f = lookupESEFrequencyFromCache(millis);
            if (f == null)
            {
                f = addESEFrequencyToCache(millis);
            }
            return f;
        }

        /// <summary>
        /// Looks up again under the lock, so two callers racing on the same new value store one
        /// instance and both get it back.
        /// </summary>
        static Frequency addESEFrequencyToCache(long millis)
        {
            lock (typeof(Frequency))
            {
                Frequency f = lookupESEFrequencyFromCache(millis);
                if (f == null)
                {
                    f = new Frequency(millis);
                    sFrequencyCache.put(millis, f);
                }
                return f;
            }
        }

        private Frequency(long millis)
        {
            fMilliseconds = millis;
        }

        /// <summary>
        /// Leaves the period at 0 for deserialization; readExternal then sets it, and readResolve
        /// can return the cached instance.
        /// </summary>
        public Frequency()
        {
        }

        /// <summary>
        /// The multiplication by 1000L is done in long, so large second counts do not overflow int
        /// before the clamp. Example: 30 seconds gives 30000 ms and the same instance as
        /// getFrequencyInMillis(30000).
        /// </summary>
        public static Frequency getFrequencyInSeconds(int seconds)
        {
            return getFrequencyInMillis(seconds * 1000L);
        }

        public static Frequency getFrequencyInSeconds(long seconds)
        {
            return getFrequencyInMillis(seconds * 1000L);
        }

        /// <summary>
        /// Get the Frequency representation for the given time in milliseconds. NOTE: This method
        /// only supports frequencies that are less than Integer.MAX_VALUE milliseconds. No exception is thrown if the input
        /// value is greater than this, the frequency will be rounded down to just below Integer.MAX_VALUE.
        /// </summary>
        /// <param name="millis">
        /// the frequency in milliseconds
        /// </param>
        /// <returns> the ESEFrequency object for this value
        /// </returns>
        public static Frequency getFrequencyInMillis(long millis)
        {
            // Example: 3000000000 ms is replaced by 2147475000 before the lookup, so every
            // oversized period shares one instance.
            if (millis > int.MaxValue)
            {
                millis = 2147475000L;
            }
            return getESEFrequencyFromCache(millis);
        }

        public static Frequency getFrequencyInMillis(int millis)
        {
            return getFrequencyInMillis((long) millis);
        }

        /// <summary>
        /// Truncates: the 7500 ms agent default reports 7 seconds.
        /// </summary>
        public int getPeriodInSeconds()
        {
            return (int)(getPeriodInMilliseconds() / 1000);
        }

        public long getPeriodInMilliseconds()
        {
            return fMilliseconds;
        }

        public override string ToString()
        {
            return "Frequency: " + getPeriodInSeconds().ToString() + " (s) ";
        }

        /// <summary>
        /// Returns the canonical cached instance for the deserialized period, so the copy can be
        /// replaced by it.
        /// </summary>
        public System.Object readResolve()
        {
            return getFrequencyInMillis(fMilliseconds);
        }

        /// <summary>
        /// A period whose high 32 bits are zero is written as one int. Otherwise the high half is
        /// written first with its top bit set as a marker, followed by the low half. Example: 15000
        /// writes one int, 15000; 2^32 + 5 writes 0x80000001 and then 5.
        /// </summary>
        public void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
        {
            int msb = (int)(fMilliseconds >> 32);
            if (msb != 0)
            {
                out_Renamed.writeInt(msb | unchecked((int) 0x80000000));
            }
            out_Renamed.writeInt((int)(fMilliseconds & 0xFFFFFFFFL));
        }

        /// <summary>
        /// The top bit of the first int shows which form was written: clear means it is the whole
        /// period, set means it is the high half and a second int follows.
        /// </summary>
        public void readExternal(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
        {
            int msbResult = in_Renamed.readInt();
            if ((msbResult & unchecked((int) 0x80000000)) == 0)
            {
                // i.e.. got 32 bits
                fMilliseconds = msbResult;
            }
            else
            {
                msbResult = msbResult & 0x7FFFFFFF;
                // Masking the second int with 0xFFFFFFFF stops its sign bit from spreading into
                // the high half.
                fMilliseconds = ((long) msbResult) << 32 | in_Renamed.readInt() & 0xFFFFFFFFL;
            }
        }

        /// <summary>
        /// Divides the span by the point count, rounds the seconds per point up to a multiple of
        /// the 15 second default, and returns the default when that comes out zero or negative.
        /// Example: 0 to 600000 ms over 20 points is 30 s, already a multiple, so 30 s; over 100
        /// points it is 6 s, rounded up to 15 s; over 1000 points the division gives 0, so the
        /// default is returned. A dataPointCount of zero throws DivideByZeroException.
        /// </summary>
        public static Frequency computeFrequencyForTimeRange(long startTime, long endTime, long dataPointCount)
        {
            // Integer division truncates here, before any rounding up.
            long totalSecondsPerDataPoint = (endTime - startTime) / (dataPointCount * 1000);
            totalSecondsPerDataPoint = (int) System.Math.Ceiling(totalSecondsPerDataPoint / (float) kDefaultSystemFrequencyInSeconds);
            totalSecondsPerDataPoint *= kDefaultSystemFrequencyInSeconds;

            if (totalSecondsPerDataPoint > 0)
            {
                return getFrequencyInSeconds(totalSecondsPerDataPoint);
            }
            return kDefaultSystemFrequency;
        }
    }
    /// <summary>
    /// Adds an agent timestamp that is serialized after all of the base set's data.
    /// </summary>
    public class HistoricAgentMetricDataSet : CompressingAgentMetricDataSet2
    {
        private long fAgentTimestamp;

        public HistoricAgentMetricDataSet(AgentMetricData[] bindings, long timeStamp) : base(bindings)
        {
            fAgentTimestamp = timeStamp;
        }

        /// <summary>
        /// Base fields are read first because writeExternal writes them first; the timestamp is the
        /// last long in the stream.
        /// </summary>
        public HistoricAgentMetricDataSet(com.melsabex.dotnetglue.java.io.ObjectInputGlue oin) : base(oin)
        {
            fAgentTimestamp = oin.readLong();
        }

        public override void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue oout)
        {
            base.writeExternal(oout);
            oout.writeLong(fAgentTimestamp);
        }

        public long getCurrentAgentTime()
        {
            return fAgentTimestamp;
        }
    }
    public class IllegalTypeConversionException : TypeException
    {
        private const long serialVersionUID = unchecked((long)(-1401071577593302227L));
        public IllegalTypeConversionException()
        {
        }
        public IllegalTypeConversionException(string message) : base(message)
        {
        }
    }

    public class IllegalTypeException : TypeException
    {
        private const long serialVersionUID = unchecked((long)(1560235251041378215L));
        public IllegalTypeException()
        {
        }
        public IllegalTypeException(string message) : base(message)
        {
        }
    }

    public class IncompatibleTypesException : TypeException
    {
        private const long serialVersionUID = unchecked((long)(7938554991845379653L));
        public IncompatibleTypesException()
        {
        }
        public IncompatibleTypesException(string message) : base(message)
        {
        }
        public IncompatibleTypesException(string message, Exception t) : base(message, t)
        {
        }
    }

    public class InternalException : com.melsabex.util.exception.AChainingRuntimeException
    {
        private const long serialVersionUID = unchecked((long)(5688289039651742300L));
        public InternalException() : base()
        {
        }
        public InternalException(string message) : base(message)
        {
        }
        public InternalException(Exception t) : base(t)
        {
        }
    }

    public class InvalidRegexException : BadlyFormedNameException
    {
        protected internal InvalidRegexException(string internalMessage, com.melsabex.util.text.ILocalizableMessage userMessage) : 
        base(internalMessage, userMessage)
        {
        }

        protected internal InvalidRegexException(string message) : base(message)
        {
        }

        public InvalidRegexException() : base()
        {
        }

        /// <summary>
        /// Builds the user message from the input and the error text under fixed message keys.
        /// </summary>
        public InvalidRegexException(string input, string errorMessage) : base("Illegal_Regular_Expression_Error_Internal", 
              new com.melsabex.util.text.FormattedLocalizableMessage("Illegal_Regular_Expression_Error", input, errorMessage))
        {
        }
    }

    public class MetricNotFoundException : ESEException
    {
        private const long serialVersionUID = unchecked((long)(-7954809289214599011L));

        /// <summary>
        /// Uses a generic unknown-error message key because no specific text is given.
        /// </summary>
        public MetricNotFoundException() : base(new com.melsabex.util.text.SimpleLocalizableMessage("Unknown_Error"))
        {
        }

        public MetricNotFoundException(string internalMessage) : base(internalMessage, new com.melsabex.util.text.SimpleLocalizableMessage("Unknown_Error"))
        {
        }

        /// <summary>
        /// Reuses the wrapped exception's localizable message through the ESEException copy
        /// constructor.
        /// </summary>
        public MetricNotFoundException(ESEException t) : base(t)
        {
        }

        public MetricNotFoundException(Exception t) : base(t)
        {
        }
    }
}

/*
 * Mirrors Java's DataInput, DataOutput, ObjectInput, ObjectOutput, Externalizable and file-filter
 * interfaces in C#. Byte buffers are sbyte arrays, following Java's signed byte. The object
 * streams extend the primitive data streams with object reading and writing, and with flush and
 * close. ExternalizableGlue pairs writeExternal and readExternal over those object streams.
 */
using System;

namespace com.melsabex.dotnetglue.java.io
{
    public interface DataInputGlue
    {
        bool readBoolean();
        sbyte readByte();
        /// <summary>
        /// Returns int because an unsigned byte value does not fit in the signed sbyte used for
        /// bytes here; readUnsignedShort does the same for 16 bits.
        /// </summary>
        int readUnsignedByte();
        short readShort();
        int readUnsignedShort();
        char readChar();
        int readInt();
        long readLong();
        float readFloat();
        double readDouble();
        string readLine();
        string readUTF();
        void readFully(sbyte[] b);
        void readFully(sbyte[] b, int off, int len);

        int skipBytes(int n);
    }

    //
    //  DataOutputGlue
    //
    public interface DataOutputGlue
    {
        /// <summary>
        /// Single values go in as int, while the array overload takes sbyte[] like the read side.
        /// </summary>
        void write(int b);

        void writeBoolean(bool b);

        void writeByte(int v);

        void writeShort(int v);

        void writeChar(int v);

        void writeInt(int v);

        void writeLong(long v);

        void writeFloat(float v);

        void writeDouble(double v);

        void writeBytes(string s);

        void writeChars(string s);

        void writeUTF(string s);

        void write(sbyte[] b);
    }

    public interface ExternalizableGlue : SerializableGlue
    {
        void writeExternal(ObjectOutputGlue output);
        void readExternal(ObjectInputGlue input);
    }

    public interface FileFilterGlue
    {
        bool accept(FileGlue pathname);
    }

   public interface FilenameFilterGlue
   {
      bool accept(FileGlue dir, string name);
   }
  
    //
    //  ObjectInputGlue
    //
    public interface ObjectInputGlue : DataInputGlue
    {
        Object readObject();
        void close();
    }

    //
    //  ObjectOutputGlue
    //
    public interface ObjectOutputGlue : DataOutputGlue
    {
        void writeObject(Object objectToWrite);
        void flush();
        void close();
    }
}

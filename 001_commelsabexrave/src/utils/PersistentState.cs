/*
 * Keeps one serialized object on disk across restarts using three files in one directory: the
 * committed file, a scratch copy named with ".bak" appended and a write copy named with ".tmp"
 * appended. A write serializes into the write copy and then renames it to the scratch copy, and a
 * commit renames the scratch copy over the committed file, so read sees only committed data. The
 * constructor recovers from a write or commit that stopped partway, and the static constructor
 * sets up the class loader that read uses.
 */
namespace com.melsabex.rave.utils
{
	
	using IIsengardObjectInputStream = com.melsabex.isengard.postofficehub.link.v1.IIsengardObjectInputStream;
	using IsengardObjectInputStream = com.melsabex.isengard.postofficehub.link.v1.IsengardObjectInputStream;
	using PostOfficeHub = com.melsabex.isengard.postoffice.PostOfficeHub;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using SeverityLevel = com.melsabex.util.feedback.SeverityLevel;
	using SystemOutFeedbackChannel = com.melsabex.util.feedback.SystemOutFeedbackChannel;
	using SerializationUtils = com.melsabex.isengard.util.SerializationUtils;
	using DefaultThreadFactory = com.melsabex.util.thread.DefaultThreadFactory;
	using IKeyedClassLoader = com.melsabex.util.io.IKeyedClassLoader;
	using ByteSignUtils = com.melsabex.dotnetglue.java.io.ByteSignUtils;
	using FileGlue = com.melsabex.dotnetglue.java.io.FileGlue;
	using ObjectInputStreamGlue = com.melsabex.dotnetglue.java.io.ObjectInputStreamGlue;
	using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
	using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
	using TransportConfiguration = com.melsabex.isengard.api.TransportConfiguration;
	
	/// <summary>
	/// Provides methods for storing persistent data between restarts.
	/// </summary>
	public class PersistentState
	{
		/// <summary>
		/// Suffix of the file that write fills before renaming it; for the name "state" this gives
		/// "state.tmp".
		/// </summary>
		private const string kWriteExtension = ".tmp";
		/// <summary>
		/// Suffix of the written but uncommitted copy; its presence is exactly what isDirty
		/// reports.
		/// </summary>
		private const string kScratchExtension = ".bak";
		
		private string fPath;
		private string fName;
		
		public PersistentState(string path, string name, bool keepNonCommittedWrites)
		{
			fPath = path;
			fName = name;
			
			FileGlue file = getFile();
			FileGlue scratchFile = getScratchFile();
			FileGlue writeFile = getWriteFile();

            // A leftover write copy means a write stopped before its rename finished: if a scratch
            // copy still exists, the write copy is dropped, otherwise it is promoted to the
            // scratch copy, the same step commitFile performs.
            if (writeFile.exists())
            {
                if (scratchFile.exists())
                {
                    if (!writeFile.delete())
                    {
                        throw new System.IO.IOException("Failed deleting file: " + writeFile.getAbsolutePath());
                    }
                }
                else if (!writeFile.renameTo(scratchFile))
                {
                    throw new System.IO.IOException("Failed renaming file: " + writeFile.getAbsolutePath());
                }
            }

            // A scratch copy beside a committed file is an uncommitted write and is kept only when
            // keepNonCommittedWrites is true, so a later commit can still apply it; with no
            // committed file, the scratch copy becomes the committed file.
            if (scratchFile.exists())
            {
                if (file.exists())
                {
                    if (!keepNonCommittedWrites && !scratchFile.delete())
                    {
                        throw new System.IO.IOException("Failed deleting file: " + scratchFile.getAbsolutePath());
                    }
                }
                else if (!scratchFile.renameTo(file))
                {
                    throw new System.IO.IOException("Failed renaming file: " + scratchFile.getAbsolutePath());
                }
            }
            else if (!file.exists())
            {
                // With neither file present, an empty committed file is created, which read
                // reports as null.
                if (!file.createNewFile())
                {
                    throw new System.IO.IOException("Failed creating empty file: " + file.getCanonicalPath());
                }
            }
		}
		
		/// <summary>
		/// Checks only the committed file, not the scratch or write copies.
		/// </summary>
		public static bool exists(string path, string name)
		{
			return new FileGlue(path, name).exists();
		}
		
		/// <summary>
		/// True between a write and its commit or rollBack, or when the constructor kept an
		/// uncommitted scratch copy.
		/// </summary>
		public virtual bool isDirty()
		{
			return getScratchFile().exists();
		}
		
		/// <summary>
		/// Reads only the committed file, so an uncommitted write is not visible; returns null for
		/// an empty file or when building the object stream over the file hits end of stream.
		/// </summary>
		public virtual object read()
		{
			FileGlue file = getFile();
			
			//Special case - file zero length -> return null
			if (file.length() == 0L)
			{
				return null;
			}
			
			System.IO.FileStream fileStream = new System.IO.FileStream(file.getAbsolutePath(), System.IO.FileMode.Open, System.IO.FileAccess.Read);
			try
			{
				ObjectInputStreamGlue inStream = null;
                try
                {
                    inStream = new ObjectInputStreamGlue(fileStream);
                }
                catch (System.IO.EndOfStreamException)
                {
                    return null; //the caller interprets this to mean there is no state to return. 
                }
                try
                {
                    // The object is read through a stream that resolves types with the keyed class
                    // loader from the static constructor; a type that cannot be loaded is rethrown
                    // as an IOException.
                    IIsengardObjectInputStream isengardInStream = new IsengardObjectInputStream(kKeyedClassLoader, fileStream, kDebugFeedback);
                    object state = isengardInStream.readObject();

                    return state;
                }
                catch (System.TypeLoadException e)
                {
                    throw new System.IO.IOException(e.Message);
                }
			}
			finally
			{
				fileStream.Close();
			}
		}
		
		/// <summary>
		/// Discards an uncommitted write by deleting the scratch and write copies, leaving the
		/// committed file as it was.
		/// </summary>
		public virtual void rollBack()
		{
			FileGlue scratchFile = getScratchFile();
			if (scratchFile.exists() && !scratchFile.delete())
			{
				throw new System.IO.IOException("Failed deleting file: " + scratchFile.getAbsolutePath());
			}
			
			FileGlue writeFile = getWriteFile();
			if (writeFile.exists() && !writeFile.delete())
			{
				throw new System.IO.IOException("Failed deleting file: " + writeFile.getAbsolutePath());
			}
		}
		
		/// <summary>
		/// After a normal return the committed file holds the new state; if commit throws, the
		/// state stays in the scratch copy.
		/// </summary>
		public virtual void writeAndCommit(object state)
		{
			write(state);
			commit();
		}
		
		/// <summary>
		/// FileMode.Create truncates any earlier write copy; once the stream is closed, the write
		/// copy replaces the scratch copy, so only the latest uncommitted write survives and the
		/// committed file is untouched until commit.
		/// </summary>
		public virtual void write(object state)
		{
			FileGlue writeFile = getWriteFile();
			
			System.IO.FileStream fileStream = new System.IO.FileStream(getWriteFile().getAbsolutePath(), System.IO.FileMode.Create);
			try
			{
                sbyte[] serializedState = SerializationUtils.serializableObjectToByteArray(state);

                byte[] bytes = ByteSignUtils.convertSByteToByte(serializedState);
                fileStream.Write(bytes, 0, bytes.Length);
			}
			finally
			{
				fileStream.Close();
			}
			
			commitFile(getScratchFile(), writeFile);
		}
		
		/// <summary>
		/// Target is deleted before source is renamed onto it; if the rename then fails, an
		/// IOException is thrown with target already gone and source left in place.
		/// </summary>
		private void  commitFile(FileGlue target, FileGlue source)
		{
			if (target.exists() && !target.delete())
			{
				throw new System.IO.IOException("Failed deleting file: " + target.getAbsolutePath());
			}
			
			if (!source.renameTo(target))
			{
				throw new System.IO.IOException("Failed renaming file: " + source.getAbsolutePath());
			}
		}
		
		/// <summary>
		/// Needs a prior write that was not rolled back, otherwise it throws; for the name "state",
		/// state.bak then replaces state.
		/// </summary>
		public virtual void commit()
		{
			if (!isDirty())
			{
				throw new System.IO.IOException("Cannot commit before write!");
			}
			
			commitFile(getFile(), getScratchFile());
		}
		
		private FileGlue getFile()
		{
			return new FileGlue(fPath, fName);
		}
		
		private FileGlue getScratchFile()
		{
			return new FileGlue(fPath, fName + kScratchExtension);
		}
		
		private FileGlue getWriteFile()
		{
			return new FileGlue(fPath, fName + kWriteExtension);
		}
		
		/// <summary>
		/// Each file is deleted only if it exists; the first failed deletion short-circuits the
		/// rest and raises one SystemException.
		/// </summary>
		public virtual void  destroy()
		{
			if (getFile().exists() && !getFile().delete() || getScratchFile().exists() && !getScratchFile().delete() || getWriteFile().exists() && !getWriteFile().delete())
			{
				throw new System.SystemException("Failed deleting persistent state file(s)");
			}
		}
		/// <summary>
		/// Debug-level feedback channel used both by the hub built in the static constructor and by
		/// read.
		/// </summary>
		private static readonly IModuleFeedbackChannel kDebugFeedback = new SystemOutFeedbackChannel("DEFAULT", SeverityLevel.DEBUG);

		/// <summary>
		/// Assigned by the static constructor from a hub's keyed class loader and passed to every
		/// object input stream in read.
		/// </summary>
		public static IKeyedClassLoader kKeyedClassLoader;
        public static readonly MapGlue kRegisteredClassLoaders = new HashMapGlue();
        public static readonly MapGlue kRegisteredClassLoadersByClassName = new HashMapGlue();

        /// <summary>
        /// Builds a hub with a default transport configuration and empty properties only to copy
        /// its keyed class loader and its two registered class-loader maps into the static fields,
        /// before any instance is created.
        /// </summary>
        static PersistentState()
        {
            PostOfficeHub poHub = new PostOfficeHub(new TransportConfiguration(), kDebugFeedback, new DefaultThreadFactory(true), new IndexedProperties());

            kKeyedClassLoader = poHub.getKeyedClassLoader();
            kRegisteredClassLoaders.putAll(poHub.getRegisteredClassLoaders());
            kRegisteredClassLoadersByClassName.putAll(poHub.getRegisteredClassLoadersByClassName());
        }

    }
}

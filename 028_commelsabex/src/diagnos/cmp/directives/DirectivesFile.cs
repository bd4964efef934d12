using System;
using com.melsabex.diagnos.personality;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.directives.parser;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util.io;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.util;
using com.melsabex.util.classfile;
using com.melsabex.util.resource;

namespace com.melsabex.diagnos.cmp.directives
{
	///<summary>
	///DirectivesFile is the abstract representation of a file containing
	///a set of directives.  It is used to hold the contents of the file in
	///memory, so that the file can be read from disk as few times as possible.
	///Reading from disk only happens on the creation of a DirectivesFile,
	///so reuse of a single DirectivesFile is encouraged.
	///</summary>
    public sealed class DirectivesFile : IDirectiveHandler, IDirectiveCollection
    {
        ///<summary>
        ///the compiler personality used to parse the directives
        ///</summary>
        private ICompilerPersonality fPersonality;

        ///<summary>
        ///the directives contained in this file
        ///</summary>
        private ListGlue fDirectives;

        ///<summary>
        ///the text contained in this file
        ///</summary>
        private VectorGlue fText;

        ///<summary>
        ///the name of the file (or equivalent) from which this directive file was loaded
        ///</summary>
        private String fName;
        /// <summary>
        /// Only the first parse or IO error of a load is kept; later lines are ignored until load
        /// rethrows it.
        /// </summary>
        private DGParserException fSavedParserException;
        private System.IO.IOException fSavedIOException;

        public DirectivesFile(ICompilerPersonality personality)
		{
            fPersonality = personality;
			// The list is synchronized for single calls, but iterating it still needs a lock on
			// this object.
			fDirectives = CollectionsGlue.synchronizedList(new ArrayListGlue());
			fText = new VectorGlue();
			fName = null;
			fSavedParserException = null;
			fSavedIOException = null;
		}

        public DirectivesFile(ICompilerPersonality personality, String name)
            : this(personality, new FileGlue(name))
		{
		}

        ///<summary>
        ///loads this directive file from the given file
        ///</summary>
        public DirectivesFile(ICompilerPersonality personality, FileGlue source)
            : this(personality)
		{
			// The canonical path becomes the file name, so two names for the same file end up with
			// the same name.
			FileGlue realFile = new FileGlue(ExtendedFile.safeGetCanonicalPath(source));
			//new FileStream throws a FileNotFoundException for us, so we don't have to worry about it.
			this.load(realFile.getAbsolutePath(), false, new System.IO.FileStream(realFile.getAbsolutePath(), System.IO.FileMode.Open, System.IO.FileAccess.Read));
		}

        /// <summary>
        /// A resource that is not platform specific is always read as UTF-8; a platform-specific
        /// one uses the default encoding.
        /// </summary>
        public DirectivesFile(ICompilerPersonality personality, IResourceReader resourceReader, String name)
            : this(personality, resourceReader.IResourceReader_getResourceLocation(name), !resourceReader.IResourceReader_isPlatformSpecific(name), resourceReader.IResourceReader_getResource(name))
        {
        }

        ///<summary>
        ///loads this directive file from given stream
        ///</summary>
        public DirectivesFile(ICompilerPersonality personality, String name, System.IO.Stream input)
            : this(personality)
		{
			this.load(name, false, input);
		}

        ///<summary>
        ///load the given stream, forcing it to be read as utf-8
        ///</summary>
        public DirectivesFile(ICompilerPersonality personality, String name, Boolean forceUtf8, System.IO.Stream input)
            : this(personality)
		{
			this.load(name, forceUtf8, input);
		}

        private void load(String name, Boolean forceUtf8, System.IO.Stream input)
		{
			fName = name;
			try
			{
				try
				{
					DirectivesFileParser.parse(input, forceUtf8, this);
				}
				catch (System.IO.IOException e)
				{
					// A saved parse error takes priority over the stream's IO error, since it came
					// first.
					this.throwSavedException();
					throw e;
				}
				// If we get here and have a saved exception then we had a fatal parse error
				throwSavedException();
			}
            finally
            {
                // Clears the saved errors even after a throw, so the object does not keep stale
                // error state.
                this.fSavedParserException = null;
                this.fSavedIOException = null;
            }
		}

        private void throwSavedException()
		{
			if (fSavedParserException != null)
            {
                throw fSavedParserException;
            }
			else if (fSavedIOException != null)
            {
                throw fSavedIOException;
            }
		}

        /// <param name="line">a raw line read from the input stream</param>
        public void IDirectiveHandler_handleTextLine(String line)
		{
			fText.add(line);
		}

        ///<summary>
        ///parses the given directive line (which has been cleaned of comments)
        ///</summary>
        ///<param name="line">a preprocessed line read from the input stream</param>
        public void IDirectiveHandler_handleDirective(String line)
		{
			// After the first error the remaining lines are still stored as text but are no longer
			// parsed.
			if (fSavedParserException != null || fSavedIOException != null)
			{
				return;
			}
			try
			{
				// Text lines are added before directive lines, so fText.size() is the one-based
				// number of the current line.
				IDirective directive = DirectiveParser.parse(fPersonality, line, fName, fText.size());

				if (directive != null)
				{
					this.addDirective(directive);
				}
			}
			catch (DGParserException e)
			{
				fSavedParserException = e;
			}
			catch (System.IO.IOException e)
			{
				fSavedIOException = e;
			}
		}

        public void addDirective(IDirective directive)
		{
			fDirectives.add(directive);
		}

        public String getName()
		{
			return fName;
		}

        public String getSimpleName()
		{
			return new FileGlue(fName).getName();
		}

        public override String ToString()
		{
			return getSimpleName();
		}

        public ListGlue getText()
		{
			return fText;
		}

        /// <summary>
        /// Ordinal, case-sensitive comparison of the full names; comparing against any other type
        /// throws.
        /// </summary>
        public int compareTo(Object o)
		{
			if (o is DirectivesFile)
			{
				var f = (DirectivesFile)o;
				return String.Compare(getName(), f.getName(), StringComparison.Ordinal);
			}
			else
			{
				throw new InvalidCastException("Invalid object compared to DirectivesFile");
			}
		}

		/**
		 * You must synchronize on this object (the lock on this allows access to the returned iterator)
		 */
        public IteratorGlue getDirectives()
		{
			return fDirectives.iterator();
		}

        /// <summary>
        /// Iterates without taking the lock that getDirectives asks for, so it must not run at the
        /// same time as addDirective.
        /// </summary>
        public void applyDirectivesToSettings(CompilerSettingsBuilder builder)
		{

			IteratorGlue iterator = this.getDirectives();
			while (iterator.hasNext())
			{
                IDirective directive = (IDirective)iterator.next();
			    directive.IDirective_applyToSettings(builder);
			}
		}
    }
}

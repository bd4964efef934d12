using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.text;
using com.melsabex.util.feedback;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.resource;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.personality;


namespace com.melsabex.diagnos.cmp.directives
{
	///<summary>
	///<p>
	///DirectivesFileList represents a list of directive files.  Files can
	///be added to the list individually or in groups (by specifying a directory).
	///Once files have been added, the entire set of directives (or the set of files
	///selected) can be applied to a particular transformation settings instance
	///by calling a single method.
	///</p><p>
	///Objects in a DirectivesFileList may be DirectivesFile or DirectivesListFile objects.
	///When a directory is specified, the order of the files is maintained
	///as specified by the system (in whatever manner the filenames are returned from
	///a call to File.list()).
	///</p>
	///</summary>
    public class DirectivesFileList : ArrayListGlue
	{
		private const String kDoesNotExistError = "The specified directory does not exist.";
		private const String kNotADirectoryError = "The specified entry is not a directory.";
		private const String kDirectivesListFileSuffix = ".pbl";
		private const String kDirectivesFileSuffix = ".pbd";
        private IModuleFeedbackChannel fFeedback;
        private ICompilerLog fLog;
        private IStringLocalizer fLocalizer;
        private ICompilerPersonality fPersonality;

        ///<summary>
        ///Create a DirectivesFileList that can be applied to a compiler log.
        ///</summary>
        ///<param name="feedback">the subsystem feedback channel that will receive any subsystem feedback messages</param>
        ///<param name="log">the compiler log that will receive any compiler feedback messages</param>
        ///<param name="localizer">the subsystem feedback channel that will localization to messages sent to and log</param>
        public DirectivesFileList(IModuleFeedbackChannel feedback, ICompilerLog log, IStringLocalizer localizer, ICompilerPersonality personality)
		{
			fLog = log;
			fFeedback = feedback;
			fLocalizer = localizer;
            fPersonality = personality;
		}

        private IModuleFeedbackChannel getModuleFeedback()
        {
            return fFeedback;
        }

        private ICompilerLog getCompilerLog()
        {
            return fLog;
        }

        private IStringLocalizer getStringLocalizer()
        {
            return fLocalizer;
        }

        private ICompilerPersonality getPersonality()
        {
            return fPersonality;
        }

        ///<summary>
        ///Add an array of one or more directives files to this list.  Each of
        ///those files will be explicitly loaded and added to the back of this list.
        ///</summary>
        ///<param name="names">the files to add to list, will be applied in array index order</param>
        ///<exception cref="IOException">when any of the files cannot be accessed while being loaded for directives</exception>
        ///<exception cref="DGParserException">when syntax errors in any of the files prevent proper processing</exception>
        public void add(String[] names)
		{
			if (names != null)
			{
				for (int i = 0; i < names.Length; i++)
				{
					this.add(names[i]);
				}
			}
		}

        ///<summary>
        ///Add a set of files in a passed in resource reader
        ///</summary>
        ///<param name="resourceReader">the resource reader that holds the files</param>
        ///<param name="names">the files to add to list, will be applied in array index order</param>
        ///<exception cref="IOException">when any of the files cannot be accessed while being loaded for directives</exception>
        ///<exception cref="DGParserException">when syntax errors in any of the files prevent proper processing</exception>
        public virtual void add(IResourceReader resourceReader, String[] names)
        {
            if (names != null)
            {
                for (int i = 0; i < names.Length; ++i)
                {
                    this.add(resourceReader, names[i]);
                }
            }
        }

        ///<summary>
        ///Add a file, or the files contained in the given directory, to this list.  Each
        ///file will be explicitly loaded and added to the back of this list.
        ///</summary>
        ///<param name="name">the filename or directory to add to the list</param>
        ///<exception cref="DirectivesDirectoryException">when the name cannot be interpretted as a file or directory</exception>
        ///<exception cref="IOException">when any of the files cannot be accessed while being loaded for directives</exception>
        ///<exception cref="DGParserException">when syntax errors in any of the files prevent proper processing</exception>
        public void add(String name)
		{
			if (name == null)
				return;
			
			// The suffix decides the handling and is case-sensitive: a .pbl file is a list of
			// files, a .pbd file is one directives file, and any other name is treated as a
			// directory.
			if (name.EndsWith(kDirectivesListFileSuffix))
			{
				DirectivesListFile mFile = new DirectivesListFile(this.getModuleFeedback(), this.getCompilerLog(), this.getStringLocalizer(), this.getPersonality(), name);
				this.add(mFile);
			}
			else if (name.EndsWith(kDirectivesFileSuffix))
			{
				DirectivesFile mFile = new DirectivesFile(this.getPersonality(), name);
                this.add(mFile);
			}
			else
			{
				FileGlue directory = new FileGlue(name);
				if (!directory.exists())
				{
                    throw new DirectivesDirectoryException(kDoesNotExistError, new FormattedLocalizableMessage("Diagnos_Directives_Directory_Does_Not_Exist_Error", directory.getAbsolutePath()));
				}
				else if (!directory.isDirectory())
				{
                    throw new DirectivesDirectoryException(kNotADirectoryError, new FormattedLocalizableMessage("Diagnos_Directives_Directory_Not_A_Directory_Error", directory.getAbsolutePath()));
				}
				else
				{
					// Only .pbd files in the directory are loaded; .pbl files and subdirectories
					// are skipped, not traversed.
					String[] fileNames = directory.list();
					for (int i = 0; i < fileNames.Length; i++)
					{
						//it is possible there are directories in the directory, so need to be careful
						if (fileNames[i].EndsWith(kDirectivesFileSuffix))
						{
							FileGlue file = new FileGlue(directory, fileNames[i]);
							DirectivesFile mFile = new DirectivesFile(this.getPersonality(), file);
							this.add(mFile);
						}
					}
				}
			}
		}

        ///<summary>
        ///Add a file, or the files listed under the given name, from a resource reader
        ///(see add(String) for documentation).  Each file will be explicitly loaded
        ///and added to the back of this list.
        ///</summary>
        ///<param name="resourceReader">the resource reader that should be checked</param>
        ///<param name="name">the filename or directory to add to the list</param>
        ///<exception cref="DirectivesDirectoryException">when the name cannot be interpretted as a file or directory</exception>
        ///<exception cref="IOException">when any of the files cannot be accessed while being loaded for directives</exception>
        ///<exception cref="DGParserException">when syntax errors in any of the files prevent proper processing</exception>
        public virtual void add(IResourceReader resourceReader, String name)
        {
            if (name == null)
                return;

            if (name.EndsWith(kDirectivesListFileSuffix))
            {
                DirectivesListFile mFile = new DirectivesListFile(this.getModuleFeedback(), this.getCompilerLog(), this.getStringLocalizer(), this.getPersonality(), resourceReader, name);
                this.add(mFile);
            }
            else if (name.EndsWith(kDirectivesFileSuffix))
            {
                DirectivesFile mFile = new DirectivesFile(this.getPersonality(), resourceReader, name);
                this.add(mFile);
            }
            else
            {
                if (resourceReader.IResourceReader_supportsResourceLists(name))
                {
                    // The entries are loaded through the nested reader, because the listed names
                    // are relative to that resource.
                    IResourceReader nested = resourceReader.IResourceReader_getResourceReader(name);
                    String[] fileNames = resourceReader.IResourceReader_getResourceList(name);
                    // A null list adds nothing rather than being treated as an error.
                    if (fileNames != null)
                    {
                        for (int i = 0; i < fileNames.Length; i++)
                        {
                            //it is possible there are directories in the directory, so need to be careful
                            if (fileNames[i].EndsWith(kDirectivesFileSuffix))
                            {
                                DirectivesFile mFile = new DirectivesFile(this.getPersonality(), nested, fileNames[i]);
                                this.add(mFile);
                            }
                        }
                    }
                }
                else
                {
                    // A name with neither suffix that the reader cannot list is reported as not a
                    // directory, even if it does not exist.
                    throw new DirectivesDirectoryException(kNotADirectoryError, new FormattedLocalizableMessage("Diagnos_Directives_Directory_Not_A_Directory_Error", resourceReader.IResourceReader_getResourceLocation(name)));
                }
            }
        }

        ///<summary>
        ///Apply the settings of all file objects in this list to the given
        ///transformations settings manager.  This functions as though each
        ///file object is applied one at a time to the transformations settings
        ///manager, in order.
        ///</summary>
        ///<param name="builder">the transformations settings manager that is listening for directives and settings updates</param>
        public virtual void applyToSettings(CompilerSettingsBuilder builder, ICompilerLog log)
		{
			Assertion.melsabexAssert(log != null);

            IteratorGlue iterator = this.iterator();
			while (iterator.hasNext())
			{
                Object fo = iterator.next();
                // A DirectivesListFile that also implements IDirectiveCollection is taken by the
                // first branch; objects of any other type are skipped without notice.
                if (fo is IDirectiveCollection)
				{
                    IDirectiveCollection f = (IDirectiveCollection)fo;
					builder.applySettings(f, log);
				}
                else if (fo is DirectivesListFile)
				{
                    DirectivesListFile list = (DirectivesListFile)fo;
					builder.applySettings(list, log);
				}
			}
		}
    }
}

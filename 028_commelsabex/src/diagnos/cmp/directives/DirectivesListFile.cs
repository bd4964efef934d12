/*
 * Loads a list of directives files, either from a file on disk or from a resource reader, and
 * collects a title, a description, free text lines and an ordered set of DirectivesFile entries.
 * Each public constructor passes this object to DirectivesFileParser as the IDirectiveHandler, and
 * the parser calls back handleTextLine or handleDirective for each line. Directive lines lose any
 * '#' comment and then either set the title or description or name another directives file to
 * load. Parse errors are not thrown at once: the first is kept in fSavedException, later directive
 * lines are ignored, and validateList() throws it once the parse ends. A caller later uses
 * validateList(DirectivesFile) to require a title and description, apply all entries to a fresh
 * CompilerSettingsBuilder and validate it.
 */
using System;
using System.IO;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.resource;
using com.melsabex.util.text;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.personality;
namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Receives parser callbacks through IDirectiveHandler; instances sort and print by title.
	/// </summary>
	public class DirectivesListFile : IDirectiveHandler
	{
		/// <summary>
		/// stripComment cuts a directive line at the first occurrence of this character, even when
		/// it sits inside a path.
		/// </summary>
		private const char kCommentChar = '#';
		/// <summary>
		/// The k* strings are the internal messages given to DirectivesListFileException; the text
		/// shown to users comes from the localizable message keys built beside them.
		/// </summary>
		private const string kMultipleTitleDirectives = "multiple title directives specified";
		private const string kMultipleDescriptionDirectives = "multiple description directives specified";
		private const string kMissingTitleDirective = "missing title directive";
		private const string kMissingDescriptionDirective = "missing description directive";
		private const string kInvalidListEntry = "invalid list entry encountered";
		private const string kInvalidFileLocation = "invalid list file location";
		private const string kEmptyList = "empty list";
		private const string kInvalidEntryContents = "invalid list entry contents";
		private const string kInvalidListContents = "invalid list contents";
		/// <summary>
		/// Null until a Title: directive arrives; a second one is recorded as an error and the
		/// first value is kept.
		/// </summary>
		private string fTitle;
		/// <summary>
		/// Same rule as fTitle, for the Description: directive.
		/// </summary>
		private string fDescription;
		/// <summary>
		/// DirectivesFile entries in the order their lines appear; filled only while parsing.
		/// </summary>
		private com.melsabex.dotnetglue.java.util.VectorGlue fList;
		/// <summary>
		/// Raw text lines from the parser, kept as they come and handed out by getText.
		/// </summary>
		private com.melsabex.dotnetglue.java.util.VectorGlue fText;
		/// <summary>
		/// First error seen during parsing; the constructors clear it in their finally blocks, so
		/// it never outlasts construction.
		/// </summary>
		private DirectivesListFileException fSavedException;
		/// <summary>
		/// Canonical source file in file mode; non-null here is what selects file mode in
		/// handleDirective and getLocation.
		/// </summary>
		private com.melsabex.dotnetglue.java.io.FileGlue fSource;
		/// <summary>
		/// Directory that relative entries are resolved against; set only for the length of the
		/// file parse.
		/// </summary>
		private com.melsabex.dotnetglue.java.io.FileGlue fRelativeDir;
		/// <summary>
		/// Set only by the resource constructor; with fSource null, a non-null fResourceReader
		/// selects resource mode.
		/// </summary>
		private string fResourceName;
		private IResourceReader fResourceReader;
		/// <summary>
		/// The four collaborators are kept to build a CompilerSettingsBuilder in validateList, and
		/// the personality is also passed to each DirectivesFile entry.
		/// </summary>
		private IModuleFeedbackChannel fFeedback;
		private ICompilerLog fLog;
		private IStringLocalizer fLocalizer;
		private ICompilerPersonality fPersonality;
		/// <summary>
		/// Shared setup; both public paths chain here, so the collections exist before any parser
		/// callback adds to them.
		/// </summary>
		private DirectivesListFile(IModuleFeedbackChannel feedback, ICompilerLog log, IStringLocalizer localizer, ICompilerPersonality personality)
		{
			fLog = log;
			fFeedback = feedback;
			fLocalizer = localizer;
			fPersonality = personality;
			fTitle = null;
			fDescription = null;
			fList = new com.melsabex.dotnetglue.java.util.VectorGlue();
			fText = new com.melsabex.dotnetglue.java.util.VectorGlue();
			fSavedException = null;
			fSource = null;
			fRelativeDir = null;
			fResourceReader = null;
		}
		/// <param name="name">file name</param>
		/// <exception cref="com.wily.diagnos.cmp.directives.DirectivesListFileException"></exception>
		public DirectivesListFile(IModuleFeedbackChannel feedback, ICompilerLog log, IStringLocalizer localizer, ICompilerPersonality personality, string name)
			: this(feedback, log, localizer, personality, new com.melsabex.dotnetglue.java.io.FileGlue(name))
		{
		}
		/// <exception cref="com.wily.diagnos.cmp.directives.DirectivesListFileException"></exception>
		public DirectivesListFile(IModuleFeedbackChannel feedback, ICompilerLog log, IStringLocalizer localizer, ICompilerPersonality personality, FileGlue file)
			: this(feedback, log, localizer, personality)
		{
			// The path is canonicalized first, so relative entries and every error message use one
			// normalized location.
			fSource = new com.melsabex.dotnetglue.java.io.FileGlue(com.melsabex.util.io.ExtendedFile.safeGetCanonicalPath(file));
			// The directory and saved error only serve the parse; the finally block clears them
			// whether parsing succeeds or throws.
			try
			{
				// Must be set before parsing, because handleDirective resolves every relative
				// entry against it.
				fRelativeDir = getRelativeDirectory(fSource);
				parseFile(fSource);
			}
			finally
			{
				fRelativeDir = null;
				fSavedException = null;
			}
		}
		/// <param name="name">resource name</param>
		/// <exception cref="com.wily.diagnos.cmp.directives.DirectivesListFileException"></exception>
		public DirectivesListFile(IModuleFeedbackChannel feedback, ICompilerLog log, IStringLocalizer localizer, ICompilerPersonality personality, IResourceReader resourceReader, string name)
			: this(feedback, log, localizer, personality)
		{
			// Both are stored before parsing, because handleDirective and getLocation read them
			// during the callbacks.
			fResourceName = name;
			fResourceReader = resourceReader;
			try
			{
				parseFile(fResourceReader, fResourceName);
			}
			finally
			{
				fSavedException = null;
			}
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
		/// <exception cref="com.wily.diagnos.cmp.directives.DirectivesListFileException"></exception>
		private FileGlue getRelativeDirectory(FileGlue file)
		{
			// getParent yields null for a path with no parent part, such as a root; that case is
			// an error, since relative entries would have no base.
			string default_dir_name = file.getParent();
			if (default_dir_name == null)
			{
				throw new DirectivesListFileException(kInvalidFileLocation, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Invalid_File_Location_Error", file.getAbsolutePath()));
			}
			return new com.melsabex.dotnetglue.java.io.FileGlue(default_dir_name);
		}
		/// <exception cref="com.wily.diagnos.cmp.directives.DirectivesListFileException"></exception>
		private void parseFile(FileGlue file)
		{
			try
			{
				// The parser drives the handle* callbacks; validateList then throws the first
				// error they saved, so callback errors surface here.
				DirectivesFileParser.parse(file, this);
				validateList();
			}
			catch (System.IO.IOException ex)
			{
				throw new DirectivesListFileException(ex.Message, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Unknown_IO_Error", file.getAbsolutePath(), ex.Message));
			}
		}
		/// <exception cref="com.wily.diagnos.cmp.directives.DirectivesListFileException"></exception>
		private void parseFile(IResourceReader resourceReader, string name)
		{
			// Declared outside the try so the IO error message can name it; it is still null there
			// if the failure comes before it is assigned.
			string location = null;
			try
			{
				location = resourceReader.IResourceReader_getResourceLocation(name);
				System.IO.Stream input_stream = resourceReader.IResourceReader_getResource(name);
				// The parser takes the opposite of the reader's platform-specific flag.
				bool platform_independent = !resourceReader.IResourceReader_isPlatformSpecific(name);
				DirectivesFileParser.parse(input_stream, platform_independent, this);
				validateList();
			}
			catch (com.melsabex.util.resource.InvalidResourceException ex)
			{
				// The resource exception already carries a localizable message, which is reused as
				// is.
				throw new DirectivesListFileException(ex.Message, ex.ILocalizableException_getLocalizableMessage());
			}
			catch (System.IO.IOException ex)
			{
				throw new DirectivesListFileException(ex.Message, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Unknown_IO_Error", location, ex.Message));
			}
		}
		/// <summary>
		/// File mode gives the canonical path and resource mode the resolved location, falling back
		/// to the raw name if that lookup fails; null when neither is set. Every error message
		/// built here names this value.
		/// </summary>
		public virtual string getLocation()
		{
			if (fSource != null)
			{
				return com.melsabex.util.io.ExtendedFile.safeGetCanonicalPath(fSource);
			}
			else if (fResourceReader != null)
			{
				try
				{
					return fResourceReader.IResourceReader_getResourceLocation(fResourceName);
				}
				catch (com.melsabex.util.resource.InvalidResourceException)
				{
				}
				return fResourceName;
			}
			else
			{
				return null;
			}
		}
		/// <exception cref="com.wily.diagnos.cmp.directives.DirectivesListFileException"></exception>
		private void validateList()
		{
			if (fSavedException != null)
			{
				throw fSavedException;
			}
		}
		/// <summary>
		/// Text lines are collected even after an error has been saved, since only handleDirective
		/// checks fSavedException.
		/// </summary>
		public virtual void IDirectiveHandler_handleTextLine(string line)
		{
			fText.add(line);
		}
		/// <summary>
		/// After comment stripping, the first matching case wins: a case-sensitive Title: prefix,
		/// then Description:, and otherwise the line is an entry to load. Example: "Title: My List
		/// # note" becomes "Title: My List", and the title is "My List".
		/// </summary>
		public virtual void IDirectiveHandler_handleDirective(string line)
		{
			if (fSavedException != null)
			{
				// don't do anything if there's already an exception
				return;
			}
			line = stripComment(line);
			// Blank and comment-only lines come out empty and are skipped.
			if (line.Length == 0)
			{
				return;
			}
			if (line.StartsWith("Title:"))
			{
				string title = line.Substring("Title:".Length).Trim();
				if (fTitle != null)
				{
					// The error keeps both the existing and the new title for the message, while
					// fTitle keeps its first value.
					fSavedException = new DirectivesListFileException(kMultipleTitleDirectives, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Multiple_Title_Directives_Error", getLocation(), fTitle, title));
				}
				else
				{
					fTitle = title;
				}
			}
			else if (line.StartsWith("Description:"))
			{
				string description = line.Substring("Description:".Length).Trim();
				if (fDescription != null)
				{
					fSavedException = new DirectivesListFileException(kMultipleDescriptionDirectives, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Multiple_Description_Directives_Error", getLocation(), fDescription, description));
				}
				else
				{
					fDescription = description;
				}
			}
			else if (fSource != null)
			{
				com.melsabex.util.io.ExtendedFile relative_file = new com.melsabex.util.io.ExtendedFile(line);
				if (!relative_file.isAbsolute())
				{
					relative_file = new com.melsabex.util.io.ExtendedFile(fRelativeDir, line);
				}
				// A directory or a missing path is recorded as an invalid entry and nothing is
				// added to fList.
				if (relative_file.isDirectory() || !relative_file.exists())
				{
					fSavedException = new DirectivesListFileException(kInvalidListEntry, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Invalid_Entry_Error", getLocation(), line));
				}
				else
				{
					try
					{
						// Building a DirectivesFile can throw parser or IO exceptions; each is
						// recorded as an invalid-contents error, and only the first error ever
						// kept counts.
						DirectivesFile file = new DirectivesFile(fPersonality, relative_file.getFile());
						fList.add(file);
					}
					catch (com.melsabex.diagnos.cmp.directives.parser.DGParserException ex)
					{
						fSavedException = new DirectivesListFileException(kInvalidEntryContents, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Invalid_Entry_Contents_Error", new com.melsabex.util.text.LocalizedMessage(getLocation()), ex.ILocalizableException_getLocalizableMessage()));
					}
					catch (System.IO.IOException ex)
					{
						fSavedException = new DirectivesListFileException(kInvalidEntryContents, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Invalid_Entry_Contents_Error", new com.melsabex.util.text.LocalizedMessage(getLocation()), new com.melsabex.util.text.LocalizedMessage(ex.ToString())));
					}
				}
			}
			else
			{
				// Resource mode: the entry is a name given to a reader obtained from the list's
				// own reader for fResourceName.
				try
				{
					com.melsabex.util.resource.IResourceReader resource_reader = fResourceReader.IResourceReader_getResourceReader(fResourceName);
					DirectivesFile file = new DirectivesFile(fPersonality, resource_reader, line);
					fList.add(file);
				}
				catch (com.melsabex.diagnos.cmp.directives.parser.DGParserException ex)
				{
					fSavedException = new DirectivesListFileException(kInvalidEntryContents, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Invalid_Entry_Contents_Error", new com.melsabex.util.text.LocalizedMessage(getLocation()), ex.ILocalizableException_getLocalizableMessage()));
				}
				catch (com.melsabex.util.resource.InvalidResourceException ex)
				{
					fSavedException = new DirectivesListFileException(kInvalidEntryContents, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Invalid_Entry_Contents_Error", new com.melsabex.util.text.LocalizedMessage(getLocation()), ex.ILocalizableException_getLocalizableMessage()));
				}
				catch (System.IO.IOException ex)
				{
					fSavedException = new DirectivesListFileException(kInvalidEntryContents, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Invalid_Entry_Contents_Error", new com.melsabex.util.text.LocalizedMessage(getLocation()), new com.melsabex.util.text.LocalizedMessage(ex.ToString())));
				}
			}
		}
		/// <summary>
		/// Cuts at the first '#' and trims, so "  Description: foo # bar " gives "Description:
		/// foo"; null is returned as null.
		/// </summary>
		private static string stripComment(string line)
		{
			if (line == null)
			{
				return line;
			}
			int index = line.IndexOf(kCommentChar);
			if (index != -1)
			{
				line = line.Substring(0, index);
			}
			return line.Trim();
		}
		/// <exception cref="com.wily.diagnos.cmp.directives.DirectivesListFileException"></exception>
		public virtual void validateList(DirectivesFile additionalSettings)
		{
			if (fTitle == null)
			{
				throw new DirectivesListFileException(kMissingTitleDirective, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Missing_Title_Error", getLocation()));
			}
			if (fDescription == null)
			{
				throw new DirectivesListFileException(kMissingDescriptionDirective, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Missing_Description_Error", getLocation()));
			}
			CompilerSettingsBuilder builder = new CompilerSettingsBuilder(getModuleFeedback(), getCompilerLog(), getStringLocalizer(), getPersonality());
			if (additionalSettings != null)
			{
				try
				{
					additionalSettings.applyDirectivesToSettings(builder);
				}
				catch (System.Exception ex)
				{
					// Any exception from applying directives is wrapped with an empty internal
					// message and its own message as the user text.
					throw new DirectivesListFileException(string.Empty, new com.melsabex.util.text.LocalizedMessage(ex.Message));
				}
			}

            IteratorGlue itet = getDirectiveFiles();
			while(itet.hasNext())
			{
				DirectivesFile file = (DirectivesFile)itet.next();
				try
				{
					file.applyDirectivesToSettings(builder);
				}
				catch (System.Exception ex)
				{
					throw new DirectivesListFileException(string.Empty, new com.melsabex.util.text.LocalizedMessage(ex.Message));
				}
			}
			try
			{
				builder.validate();
			}
			catch (com.melsabex.util.validate.ValidationException ex)
			{
				// The validation exception's required condition is placed in the user message
				// beside the list location.
				throw new DirectivesListFileException(kInvalidListContents, new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Directives_List_File_Invalid_List_Contents_Error", new com.melsabex.util.text.LocalizedMessage(getLocation()), ex.getRequiredCondition()));
			}
		}
		public virtual string getTitle()
		{
			return fTitle;
		}
		public virtual string getDescription()
		{
			return fDescription;
		}
		public virtual IteratorGlue getDirectiveFiles()
		{
			// Each call returns a new iterator over the entries in load order.
			return fList.iterator();
		}
		public virtual ListGlue getText()
		{
			// Returns the stored list itself, so changes made through it show up in this object.
			return fText;
		}
		/// <summary>
		/// Orders by title with an ordinal comparison, where a null title sorts before any other;
		/// any other argument type throws InvalidCastException.
		/// </summary>
		public virtual int compareTo(object o)
		{
			if (o is DirectivesListFile)
			{
				return string.CompareOrdinal(getTitle(), ((DirectivesListFile)o).getTitle());
			}
			throw new System.InvalidCastException("Invalid object compared to DirectivesListFile");
		}
		public override string ToString()
		{
			// Null when no Title: directive was read.
			return getTitle();
		}
	}
}

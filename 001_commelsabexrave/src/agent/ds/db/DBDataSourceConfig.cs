using System;
using System.Text;
using com.melsabex.util.feedback;
using com.melsabex.util.obfuscation;
using com.melsabex.introscope.agent;
using com.melsabex.rave.agent.config;
using com.melsabex.rave.agent.config.parser;
using com.melsabex.rave.agent.task;
using System.Xml;
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.rave.agent.ds.db
{	public class DBDataSourceConfig:ADataSourceConfig,IUpdatingDataSourceConfig
	{
		/// <summary>
		/// The backup flag starts true. doParse clears it only when it rewrites the credentials
		/// into updatedXMLElement.
		/// </summary>
		private void  InitBlock()
		{
			shouldExistingElementBeBackedUp_Renamed_Field = true;
		}
		protected internal System.String fDriver;
		protected internal System.String fConnectionURL;
		protected internal System.String fUsername;
		protected internal System.String fPassword;
		protected internal ListGlue fQueries=new LinkedListGlue();
		private System.String fDriverClassPath;
		private Schedule fSchedule;
		
		protected internal System.Xml.XmlElement updatedXMLElement;
		protected internal bool shouldExistingElementBeBackedUp_Renamed_Field;
		
		/// <summary> Parses the passed Element to populate settings.</summary>
		/// <throws>  ConfigException if the provided element is invalid. </throws>
		public override IPolledDataSource parseConfig(System.Xml.XmlElement dataSourceRoot, com.melsabex.introscope.agent.IAgent agent, com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.util.text.IStringLocalizer localizer)
		{
			// This must run first: it fills fDriver, fConnectionURL, the credentials,
			// fDriverClassPath and fQueries, which are read below.
			doParse(dataSourceRoot);
			
			// Now, use these values to create the agent class in an isolated class loader, using reflection
			try
			{
				
				// Entries that do not form valid Uris raise UriFormatException, which is turned
				// into a ConfigException below.
				System.String[] driverClassPaths=com.melsabex.rave.agent.config.parser.ConfigFileParser.getDriverURLStrings(this.fDriverClassPath);
				System.Uri[] urlArray=com.melsabex.rave.agent.config.parser.ConfigFileParser.getURLFromStrings(driverClassPaths);
				
				DBDataSourceClassloader dataSourceClassloader=new DBDataSourceClassloader(urlArray, typeof(DBDataSource), feedback);
				
				// DBDataSource is loaded by name through the loader rather than referenced
				// directly, so it is resolved in that loader's context.
				System.Type class1=ClassGlue.forName(typeof(DBDataSource).FullName, true, dataSourceClassloader);
				
				// The parameter types must match the argument order used in Invoke: driver, url,
				// username, password, queries.
				System.Reflection.ConstructorInfo constructor=ClassGlue.getConstructor(class1, new System.Type[]{typeof(System.String), typeof(System.String), typeof(System.String), typeof(System.String), typeof(System.String[])});
				
				// With no sql elements this is an empty array, not null.
				System.String[] queryArray=(System.String[]) fQueries.toArray(new System.String[fQueries.size()]);
				
				// After doParse both credential fields hold plain text. Only updatedXMLElement
				// carries the encrypted hex form.
				System.Object result=constructor.Invoke(new System.Object[]{this.fDriver, this.fConnectionURL, this.fUsername, this.fPassword, queryArray});
				
				return (IPolledDataSource) result;
			}
			catch (com.melsabex.util.PropertyNotFoundException e)
			{
				// Each failure is logged with the full exception, then rethrown as ConfigException
				// carrying only the message text.
				feedback.error("Failed creating DB Data Source!", e);
				throw new ConfigException(e.Message);
			}
			catch (System.UriFormatException e)
			{
				feedback.error("Failed creating DB Data Source!", e);
				throw new ConfigException(e.Message);
			}
			catch (System.TypeLoadException e)
			{
				feedback.error("Failed creating DB Data Source!", e);
				throw new ConfigException(e.Message);
			}
			catch (System.Security.SecurityException e)
			{
				feedback.error("Failed creating DB Data Source!", e);
				throw new ConfigException(e.Message);
			}
			catch (System.MissingMethodException e)
			{
				feedback.error("Failed creating DB Data Source!", e);
				throw new ConfigException(e.Message);
			}
			catch (System.ArgumentException e)
			{
				feedback.error("Failed creating DB Data Source!", e);
				throw new ConfigException(e.Message);
			}
			catch (System.MethodAccessException e)
			{
				feedback.error("Failed creating DB Data Source!", e);
				throw new ConfigException(e.Message);
			}
			catch (System.UnauthorizedAccessException e)
			{
				feedback.error("Failed creating DB Data Source!", e);
				throw new ConfigException(e.Message);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				// This wraps anything the DBDataSource constructor throws, so the message here is
				// the wrapper's, not the inner exception's.
				feedback.error("Failed creating DB Data Source!", e);
				throw new ConfigException(e.Message);
			}
		}
		
		public override Schedule getMainTaskSchedule()
		{
			// This is null when the config had no schedule child element.
			return fSchedule;
		}
		
		/// <summary>
		/// A non-null updatedXMLElement afterwards means the stored config should be replaced with
		/// that element. dataSourceRoot itself is never modified, because every change goes into a
		/// deep clone.
		/// </summary>
		protected internal virtual void  doParse(System.Xml.XmlElement dataSourceRoot)
		{
			
			// Reset so that a second parse on the same instance does not return the previous run's
			// element.
			updatedXMLElement = null;
			
			// check version
			System.String version=com.melsabex.rave.agent.config.parser.ElementParserHelper.getOptionalAttribute(dataSourceRoot, "version");
			// Both a missing version and "7.1" are upgraded to an "8.0" copy. Any other value
			// except "8.0" is rejected.
			if (version == null)
			{
				// Backwards compatibility issue:
				//Versioning was added in release 7.1. So the absence of a version implied data-source was created under the earlier version.
				//In 7.1, we added new encryption as well on username and password attributes.
				//The earlier version of data sources will have attribute values that need to be encrypted.
				//Hence on encountering such earlier data sources, visit all the attributes and alter them.
				//And write back the data source configuration file with the newer encrypted values
				System.Xml.XmlElement element=(System.Xml.XmlElement) dataSourceRoot.CloneNode(true);
				element.SetAttribute("version", "8.0");
				updatedXMLElement = element;
				
			}
			else if (version.Equals("7.1"))
			{
				System.Xml.XmlElement element=(System.Xml.XmlElement) dataSourceRoot.CloneNode(true);
				element.SetAttribute("version", "8.0");
				updatedXMLElement = element;
			}
			else if (!version.Equals("8.0"))
			{
				
				throw new ConfigException("Unknown DB DataSource Config Version: " + version);
			}

			// driver type to instantiate
			fDriver = "System.Type";

			// connection url prefix to use
			fConnectionURL = com.melsabex.rave.agent.config.parser.ElementParserHelper.getRequiredAttribute(dataSourceRoot, "url");

			// who to connect as -- no one may be specified
			const int DB_KEY=3939834;
			
			// Encryptor and decryptor share one key, so values written by enc here are read back
			// by dec on the next parse.
			SimpleEncryptor enc=new SimpleEncryptor(DB_KEY);
			SimpleDecryptor dec=new SimpleDecryptor(DB_KEY);
			
			this.fUsername = com.melsabex.rave.agent.config.parser.ElementParserHelper.getOptionalAttribute(dataSourceRoot, "username");
			this.fPassword = com.melsabex.rave.agent.config.parser.ElementParserHelper.getOptionalAttribute(dataSourceRoot, "password");
			// Credentials are all or nothing: both or neither. One without the other throws below.
			if (fUsername != null && fPassword != null)
			{
				//encrypt username and pwd
				System.String isClearText=com.melsabex.rave.agent.config.parser.ElementParserHelper.getOptionalAttribute(dataSourceRoot, "isClearText");
				
				bool needToUpdateEncryption=false;
				// Only "false", in any letter case, marks the stored values as encrypted hex. A
				// missing attribute or any other value is read as plain text and queued for
				// encryption.
				if (isClearText == null)
				{
					//default is they are encrypted
					needToUpdateEncryption = true;
				}
				else if (!StringGlue.equalsIgnoreCase(isClearText, "false"))
				{
					needToUpdateEncryption = true;
				}
				else
				{
					//the username and pwd are in hex format, convert to byte array first
					try
					{
						if (fUsername != null)
						{
							// decodeHex throws on an odd length or a non-hex character. The catch
							// below turns that into a ConfigException.
							sbyte[] userByteSignedArray=decodeHex(fUsername);
							dec.transformInPlace(userByteSignedArray);
							fUsername = new System.String(SupportClass.ToCharArray(SupportClass.ToByteArray(userByteSignedArray)));
						}
						if (fPassword != null)
						{
							sbyte[] pwdByteSignedArray=decodeHex(fPassword);
							dec.transformInPlace(pwdByteSignedArray);
							fPassword = new System.String(SupportClass.ToCharArray(SupportClass.ToByteArray(pwdByteSignedArray)));
						}
					}
					catch (System.Exception ex)
					{
						throw new ConfigException("Error while decrypting stored username and password!" + "\n" + ex.Message);
					}
				}
				
				if (needToUpdateEncryption)
				{
					//first we want to backup old nodes if we need to replace it with returned
					//newly formatted node
					this.shouldExistingElementBeBackedUp_Renamed_Field = false;
					// The element may already exist from the version upgrade. Reusing it keeps all
					// changes in one element.
					if (this.updatedXMLElement == null)
					{
						System.Xml.XmlElement element=(System.Xml.XmlElement) dataSourceRoot.CloneNode(true);
						updatedXMLElement = element;
					}
					// Marks the rewritten values as encrypted, so the next parse takes the decrypt
					// branch.
					updatedXMLElement.SetAttribute("isClearText", "false");
					//encrypt username into byte array
					if (fUsername != null)
					{
						sbyte[] userByteSignedArray=SupportClass.ToSByteArray(SupportClass.ToByteArray(fUsername));
						enc.transformInPlace(userByteSignedArray);
						//convert to hex
						System.String newUsername=encodeHex(userByteSignedArray);
						updatedXMLElement.SetAttribute("username", newUsername);
					}
					//encrypt pwd
					if (fPassword != null)
					{
						sbyte[] pwdByteSignedArray=SupportClass.ToSByteArray(SupportClass.ToByteArray(fPassword));
						enc.transformInPlace(pwdByteSignedArray);
						//convert to hex
						System.String newPwd=encodeHex(pwdByteSignedArray);
						updatedXMLElement.SetAttribute("password", newPwd);
					}
				}
			}
			else if (fUsername == null && fPassword != null || fUsername != null && fPassword == null)
			{
				//either one is null and the other is not NULL, throw exception
				if (fUsername == null)
				{
					throw new ConfigException("username attribute is required if password is supplied for database datasource config!");
				}
				else
				{
					throw new ConfigException("password attribute is required if username is supplied for database datasource config!");
				}
			}

			// normal classpath
			fDriverClassPath = com.melsabex.rave.agent.config.parser.ElementParserHelper.getOptionalAttribute(dataSourceRoot, "driverJar", false);
			// Without driverJar a fixed default path is used and the element is left untouched.
			if (fDriverClassPath == null)
			{
				fDriverClassPath = "c:\\\\windows";
			}
			else
			{
				if (updatedXMLElement == null)
				{
					System.Xml.XmlElement element=(System.Xml.XmlElement) dataSourceRoot.CloneNode(true);
					updatedXMLElement = element;
				}
				
				// driverJar is renamed to driverClasspath with backslashes doubled.
				// fDriverClassPath itself keeps the undoubled value for this run.
				updatedXMLElement.RemoveAttribute("driverJar");
				
				System.String finalDriverClassPath=replaceEscapeCharacters(fDriverClassPath);
				updatedXMLElement.SetAttribute("driverClasspath", finalDriverClassPath);
			}
			
			// parse child elements, including SQL
			for (System.Xml.XmlNode next=dataSourceRoot.FirstChild; next != null; next = next.NextSibling)
			{
				if (next is System.Xml.XmlElement)
				{
					parseChild((System.Xml.XmlElement) next);
				}
			}
		}
		
		/// <summary>
		/// Handles one child of the data source element. sql adds at most one query, schedule sets
		/// fSchedule, and any other name throws ConfigException.
		/// </summary>
		private void  parseChild(System.Xml.XmlElement child)
		{
			System.String name=child.Name;
			
			// if this is an SQL element, handle it
			if (name.Equals("sql"))
			{
				
				System.Xml.XmlNodeList nl=child.ChildNodes;
				// Walks the children from last to first and stops at the first non-blank text or
				// CDATA. That keeps the last non-blank section in document order, and nodes before
				// it are never examined. A comment or nested element reached first throws.
				for (int i=nl.Count - 1; i >= 0; i--)
				{
					System.Xml.XmlNode n=nl.Item(i);
					
					short nodeType = Convert.ToInt16(n.NodeType);
					switch (nodeType)
					{
						
						case (short) System.Xml.XmlNodeType.Text: 
						case (short) System.Xml.XmlNodeType.CDATA: 
							//only text/cdata sections are allowed
							if (n is System.Xml.XmlText || n is System.Xml.XmlCDataSection)
							{
								break;
							}
							throw new ConfigException("Unexpected or invalid node: " + n.Name);
						
						
						
						default: 
							throw new ConfigException("Unexpected or invalid node: " + n.Name);
						
					}

                    // add to the list of queries
                    // trim the query
					String query = ((System.Xml.XmlCharacterData) n).Data.Trim();
				
					// A blank sql element adds nothing. Several sql elements each add one query,
					// in document order.
					if (!query.Equals(""))
					{
						fQueries.add(query);
						return ;
					}
				}
				
				return ;
			}

			// and if this is a schedule element, handle that
			if (name.Equals("schedule"))
			{
				
				// A later schedule element replaces an earlier one.
				fSchedule = com.melsabex.rave.agent.config.parser.ScheduleParser.getSchedule(child);
				return ;
			}
			
			// if we're still here it is an invalid element
			throw new ConfigException("Unexpected or invalid node: " + name);
		}

		
		
		
		public override System.String getDataSourceType()
		{
			return "DBMonitor";
		}
		
		/// <summary>Returns the Updated XML Element if the passes XML is of older version
		/// that needs to be updated otherwise returns null
		/// 
		/// </summary>
		public virtual System.Xml.XmlElement getUpdatedXMLElement()
		{
			return updatedXMLElement;
		}
		
		/// <summary>If the passed XML is of older version tha needs to be updated, then back that 
		/// already existing data source configuration file to disk before updating.
		/// </summary>
		public virtual bool shouldExistingElementBeBackedUp()
		{
			return shouldExistingElementBeBackedUp_Renamed_Field;
		}
		
		/// <summary>
		/// Doubles each lone backslash and keeps an existing pair as a pair. Examples: c:\lib
		/// becomes c:\\lib, c:\\lib stays c:\\lib, and a trailing backslash is doubled before the
		/// loop ends.
		/// </summary>
		private static System.String replaceEscapeCharacters(System.String string_Renamed)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder();
			int offset = 0;
			do 
			{
				int ofBackSlashProperFormat=string_Renamed.IndexOf((System.Char) '\\', offset);
				//replace single backslash to doublebackslashes that are NOT
				//part of an escape character like \n, \t, etc
				
				if (ofBackSlashProperFormat == - 1)
				{
					//last portion of the string
					sb.Append(string_Renamed.Substring(offset));
				}
				else
				{
					sb.Append(string_Renamed.Substring(offset, (ofBackSlashProperFormat) - (offset)));
					sb.Append("\\\\"); //2 backslashes
					if (ofBackSlashProperFormat + 1 >= string_Renamed.Length)
					{
						//since the index is (string.length()-1), there is no more characters
						ofBackSlashProperFormat = - 1;
					}
					else
					{
						System.Char nextChar=string_Renamed[ofBackSlashProperFormat + 1];
						if (nextChar == '\\')
						{
							//found a \\ in the string that is not \n, \t or other escape character
							//need to skip 2 characters, \\ , and continue
							//we want to retain the existing \\ only, hence not caring about them
							ofBackSlashProperFormat += 2;
						}
						else
						{
							//need to skip 1 character, \ and continue
							ofBackSlashProperFormat++;
						}
					}
				}
				// -1 ends the loop, whether no backslash remains or the backslash was the last
				// character.
				offset = ofBackSlashProperFormat;
			}
			while (offset != - 1);
			
			return sb.ToString();
		}
		
		
		//convenience method to encode sbyte[] as HEX string
		private static System.String encodeHex(sbyte[] in_Renamed)
		{
			sbyte b=0x00;
			int i=0;
			
			if (in_Renamed == null || in_Renamed.Length <= 0)
				return null;
			
			System.String[] hex=new System.String[]{"0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "a", "b", "c", "d", "e", "f"};
			
			System.Text.StringBuilder out_Renamed=new System.Text.StringBuilder(in_Renamed.Length * 2);
			
			while (i < in_Renamed.Length)
			{
				b = (sbyte) (in_Renamed[i] & 0xF0); // high nibble
				b = (sbyte) ((int) SupportClass.URShift((int) b, 4));
				// The byte is signed, so the shifted value carries extra high bits. Masking keeps
				// the index in 0 to 15: 0xF0 is -16, and after the mask it gives 15.
				b = (sbyte) (b & 0x0f);
				out_Renamed.Append(hex[b]);
				
				// write 4 LSBs byte
				b = (sbyte) (in_Renamed[i] & 0x0F);
				out_Renamed.Append(hex[b]);
				
				i++;
			}
			
			System.String retVal=new System.String(out_Renamed.ToString().ToCharArray());
			
			return retVal;
		}
		
		
		//convenience method to decode HEX string to sbyte[]
		private static sbyte[] decodeHex(System.String data)
		{
			return decodeHex(data.ToCharArray());
		}
		
		//convenience method to decode HEX string to sbyte[]
		private static sbyte[] decodeHex(char[] data)
		{
			int len=data.Length;
			
			if ((len & 0x01) != 0)
				throw new System.Exception("Odd number of characters.");
			
			sbyte[] out_Renamed=new sbyte[len >> 1];
			
			int i=0, j=0;
			while (j < len)
			{
				int f = (toDigit(data[j], j) << 4);
				j++;
				f = f | toDigit(data[j], j);
				j++;
				// Values above 127 wrap to negative sbytes, matching what encodeHex accepts.
				out_Renamed[i] = (sbyte) (f & 0xFF);
				i++;
			}
			
			return out_Renamed;
		}

		private static int toDigit(char ch, int index)
		{
			int digit = CharacterGlue.digit(ch, 16);
			// -1 means ch is not a hex digit. The message includes the character and its position.
			if (digit == - 1)
			{
				throw new System.Exception("Illegal hexadecimal charcter " + ch + " at index " + index);
			}
			return digit;
		}
		public DBDataSourceConfig()
		{
			InitBlock();
		}
		/// <summary>
		/// Loader used to load DBDataSource in parseConfig. Calls to loadClass are serialized on
		/// the loader instance.
		/// </summary>
		private class DBDataSourceClassloader:ClassLoaderGlue
		{
			private IModuleFeedbackChannel feedback;
			
			internal DBDataSourceClassloader(System.Uri[] classPath, System.Type typeName, IModuleFeedbackChannel feedback):base(typeName)
			{
				
				this.feedback = feedback;
			}
			
			public System.Type loadClass(System.String name)
			{
				lock (this)
				{
					
					return base.loadClass(name);
				}
			}
		}
	}
}

/*
 * Serves a RaveAgent's data source profile file and its agent name mapping controls as a message
 * service. activate must run first. It takes the RaveAgent from the bean descriptor's instance
 * data, caches that agent's feedback channel and registers the service under
 * IRaveAgentService_Fields.SERVICE_PREFIX followed by the agent name. getRaveConfig and
 * setRaveConfig read and replace the profile file that the RaveAgent names, and both lock on the
 * bean, so this bean never reads and writes that file at the same time.
 * stopAgentNameMappingNotification hands the request straight to the RaveAgent.
 */
namespace com.melsabex.rave.agent
{
	using System;
	using com.melsabex.dotnetglue.java.io;
	using com.melsabex.isengard.container;
	using com.melsabex.isengard.container.beans;
	using com.melsabex.isengard.messageprimitives;
	using com.melsabex.isengard.messageprimitives.service;
	using com.melsabex.isengard.util.tree;
	using com.melsabex.rave.agent.api;
	using com.melsabex.util.feedback;

    public class RaveAgentBean:AIsengardBean, IRaveAgentService, IMessageService
    {
        private RaveAgent fRaveAgent;
		private IModuleFeedbackChannel fFeedback;


        public RaveAgentBean()
            : base()
        {
        }

		public override void activate()
		{
			try
			{
				// The instance data must be an AgentBeanParamContainer. fFeedback has to be set
				// here because the getFeedback calls below only return this field.
				fRaveAgent = ((AgentBeanParamContainer) getBeanDescriptor().getInstanceData()).raveAgent;
				fFeedback = fRaveAgent.getFeedback();

				getFeedback().info(getModule(), "Initializing ChangeDetector Agent Service");
				// getName calls checkWaitInitialization, so activation can block here until
				// RaveAgent.init releases its latch. The service name is the prefix followed by
				// the agent ID, for example the prefix plus "cd1".
				createMessageService(typeof(IRaveAgentService), IRaveAgentService_Fields.SERVICE_PREFIX + fRaveAgent.getName(), (string[]) null);
				getFeedback().info(getModule(), "Finished Initializing ChangeDetector Agent Service");
			}
		    catch (ConnectionException e)
            {
                throw e;
            }
            catch (EntryAlreadyExistsException e)
            {
                // A duplicate entry means another service already holds the same prefix plus ID.
                // It is logged and rethrown unchanged, while other failures are wrapped.
                getFeedback().error(getModule(), "Error activating ChangeDetector Service.  This was caused by another ChangeDetector Agent having the same ChangeDetector ID.", e);
                throw e;
            }
            catch (System.Exception e)
            {
                getFeedbackChannel().error(getModule(), "Error initializing ChangeDetector Agent Service!", e);
                // Any other failure becomes a BeanActivationException tied to this bean's
                // descriptor.
                throw new BeanActivationException(getBeanDescriptor(), e);
            }
		}
		
		/// <summary> Derived from RaveAgent</summary>
		public virtual sbyte[] getRaveConfig()
		{
			lock (this)
			{
				FileGlue fname = new FileGlue(fRaveAgent.getDataSourceProfileFileName());
				System.IO.Stream is_Renamed = null;
				try
				{
					is_Renamed = new System.IO.BufferedStream(new System.IO.FileStream(fname.getAbsolutePath(), System.IO.FileMode.Open, System.IO.FileAccess.Read));
					
					// The file is copied in 1024-byte chunks until a read returns a count that is
					// not positive, so an empty file yields an empty array.
					sbyte[] buff = new sbyte[1024];
					System.IO.MemoryStream baos = new System.IO.MemoryStream();
					int count = SupportClass.ReadInput(is_Renamed, buff, 0, buff.Length);
					while (count > 0)
					{
						baos.Write(SupportClass.ToByteArray(buff), 0, count);
						count = SupportClass.ReadInput(is_Renamed, buff, 0, buff.Length);
					}
					System.Console.Out.WriteLine(System.Text.Encoding.GetEncoding("UTF-8").GetString(SupportClass.ToByteArray(SupportClass.ToSByteArray(baos.ToArray()))));
					return SupportClass.ToSByteArray(baos.ToArray());
				}
				catch (System.IO.FileNotFoundException e)
				{
					getFeedback().error("Failed loading file!", e);
					throw new System.SystemException("Failed loading file." + e.Message);
				}
				catch (System.IO.IOException e)
				{
					getFeedback().error("Failed loading file!", e);
					throw new System.SystemException("Failed loading file." + e.Message);
				}
				finally
				{
					if (is_Renamed != null)
					{
						try
						{
							is_Renamed.Close();
						}
						catch (System.IO.IOException e)
						{
							getFeedback().error("Failed closing file!", e);
							throw new System.SystemException("Failed closing file." + e.Message);
						}
					}
				}
			}
		}
		
		/// <summary> Derived from RaveAgent</summary>
		public virtual void  setRaveConfig(sbyte[] newContent)
		{
			lock (this)
			{
				FileGlue fname = new FileGlue(fRaveAgent.getDataSourceProfileFileName());
				FileGlue tmpFile = new FileGlue(fname.getAbsolutePath() + ".tmp");
				System.IO.Stream os = null;
				try
				{
					// New content is written to a sibling file with ".tmp" appended, for example
					// profile.xml becomes profile.xml.tmp. The stream is closed before the rename
					// so the bytes are flushed.
					os = new System.IO.BufferedStream(new System.IO.FileStream(tmpFile.getAbsolutePath(), System.IO.FileMode.Create));
					
					sbyte[] data = newContent;
					os.Write(SupportClass.ToByteArray(data), 0, data.Length);
					os.Close();
					
					// If renaming over the existing profile fails, the profile is deleted and the
					// rename is tried once more. A second failure throws an IOException, which the
					// catch below logs and wraps in a SystemException.
					if (!tmpFile.renameTo(fname))
					{
						System.IO.File.Delete(fname.getAbsolutePath());
						if (!tmpFile.renameTo(fname))
						{
							throw new System.IO.IOException("Could not rename " + tmpFile.getAbsolutePath() + " to " + fname.getAbsolutePath());
						}
					}
				}
				catch (System.IO.FileNotFoundException e)
				{
					getFeedback().error("Failed loading file!", e);
					throw new System.SystemException("Failed loading file." + e.Message);
				}
				catch (System.IO.IOException e)
				{
					getFeedback().error("Failed while generating new file!", e);
					throw new System.SystemException("Failed while generating new file." + e.Message);
				}
				finally
				{
					if (os != null)
					{
						try
						{
							os.Close();
						}
						catch (System.IO.IOException e)
						{
							getFeedback().error("Failed closing file!", e);
							throw new System.SystemException("Failed closing file." + e.Message);
						}
					}
				}
			}
		}


        /// <summary> Derived from RaveWatchedAgent</summary>
        public virtual void stopAgentNameMappingNotification(int reqId)
        {
            // The RaveAgent waits for its initialization before it forwards the request id to its
            // name mapping handler.
            fRaveAgent.stopAgentNameMappingNotification(reqId);
        }



		/// <summary> Get channel to write logging information</summary>
		/// <returns> Channel to write logging messages to</returns>
		private IModuleFeedbackChannel getFeedback()
		{
			// Returns null until activate has set the field.
			return fFeedback;
		}

    }
}

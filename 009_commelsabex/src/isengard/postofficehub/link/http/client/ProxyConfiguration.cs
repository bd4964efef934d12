using System;
using System.Net;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.isengard.util.parameter;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.isengard.postofficehub.link.http.client
{
	
	public class ProxyConfiguration
	{
		private static Module sModule = new Module("ProxyConfiguration");
		
		private string fHostName;
		private int fPort;
		private bool fRequiresAuthentication;
		private string fUserName;
		private string fPassword;
		private string fRealm;
		private IWebProxy fProxy;
		private IModuleFeedbackChannel fFeedback;
		private string fProxyAuthorization;
		
		public ProxyConfiguration(string hostName, int port, IModuleFeedbackChannel feedback)
		{
			CheckParameter.notNull("Host Name", hostName);
			// Ensure that it is possible to resolve the host name as an address:
			IPAddress address = CoreCompat.GetAddress(hostName);
			
			fHostName = hostName;
			fPort = port;
			fProxy = null;
			fFeedback = feedback;
			fProxyAuthorization = null;
		}
		
		static private ProxyConfiguration config = null;
		static private object configLock = new object();
		static private volatile bool configCreated = false; // model as DCL
		
		public static ProxyConfiguration newInstance(IndexedProperties properties, IModuleFeedbackChannel feedback)
		{
			return ProxyConfiguration.newInstance(properties, feedback, sModule);
		}
		
		public static ProxyConfiguration newInstance(IndexedProperties properties, IModuleFeedbackChannel feedback, Module module)
		{
			// The flag is volatile and written only after config is assigned, so a caller that
			// sees it true outside the lock also sees the finished config (or null).
			if (!ProxyConfiguration.configCreated)
			{
				lock (configLock)
				{
					if (!ProxyConfiguration.configCreated)
					{
						// A missing or blank host means no proxy is used, and null is returned.
						System.String fyberHostName = properties.getTrimmedProperty("transport.http.proxy.host");
						if (!StringUtils.isEmpty(fyberHostName))
						{
							System.String hostMessage;
							hostMessage = "Using proxy server for http tunneling: " + fyberHostName;
							feedback.info(ProxyConfiguration.sModule, hostMessage);
							
							System.String fyberPort = properties.getTrimmedProperty("transport.http.proxy.port");
							if (!StringUtils.isEmpty(fyberPort))
							{
								try
								{
									int port = IntegerGlue.parseInt(fyberPort);
									
									System.String message;
									message = "Using proxy server port: " + port;
									feedback.info(ProxyConfiguration.sModule, message);
									// Config is assigned before the credentials are applied, but
									// no caller can see it until the flag is set, because that
									// happens after this whole block.
									ProxyConfiguration.config = new ProxyConfiguration(fyberHostName, port, feedback);
									
									// Expecting null, "" or a username so avoid getRequiredProperty()
									// since it will throw an exception for those first two cases.
									System.String userName = properties.getTrimmedProperty("transport.http.proxy.username");
									// Expecting null, "" or a password so avoid getRequiredProperty()
									// since it will throw an exception for those first two cases.
									System.String password = properties.getPasswordProperty("transport.http.proxy.password");
									// Authentication is configured only when both user name and
									// password are non-empty; either one alone is ignored without
									// a message.
									if (!(StringUtils.isEmpty(userName) || StringUtils.isEmpty(password)))
									{
										System.String realm = properties.getTrimmedProperty("transport.http.proxy.realm");
										if (StringUtils.isEmpty(realm))
										{
											message = "Configuring password authentication for proxy server.";
											feedback.info(ProxyConfiguration.sModule, message);
											ProxyConfiguration.config.setAuthenticationCredentials(userName, password);
										}
										else
										{
											message = "Configuring password authentication for proxy server with realm: " + realm;
											feedback.info(ProxyConfiguration.sModule, message);
											ProxyConfiguration.config.setAuthenticationCredentials(userName, password, realm);
										}
									}
								}
								catch (FormatException e)
								{
									System.String message;
									message = "Failed to configure proxy server since the port is not an integer: " + fyberPort;
									feedback.error(message, e);
								}
							}
							else
							{
								feedback.info(ProxyConfiguration.sModule, "Failed to configure proxy server since no port is specified.");
							}
						}
						// The flag is set even when no host is configured or the port is missing
						// or not an integer, so every later call returns null without reading the
						// properties again.
						ProxyConfiguration.configCreated = true;
					}
				}
			}
			
			return ProxyConfiguration.config;
		}
		
		public IWebProxy WebProxy
		{
			get
			{
				// SIR 6448: use a WebProxy to avoid HttpWebRequest.Proxy encountering
				// this exception if it attempts to retrieve the default .NET Proxy:
				// Unhandled Exception: System.Configuration.ConfigurationErrorsException:
				// An error occurred creating the configuration section handler for
				// system.net/defaultProxy: Could not load file or assembly
				// 'Microsoft.ApmServer, Version=1.0.0.0, Culture=neutral'
				// or one of its dependencies. The system cannot find the file specified.
				// ---> System.IO.FileNotFoundException: Could not load file or assembly
				// 'Microsoft.ApmServer, Version=1.0.0.0, Culture=neutral'
				// or one of its dependencies. The system cannot find the file specified.
				// File name: 'Microsoft.ApmServer, Version=1.0.0.0, Culture=neutral'
				if (ProxyConfiguration.config != null && fProxy == null)
				{
					System.Net.WebProxy proxy = new System.Net.WebProxy(new System.Uri(System.String.Format("http://{0}:{1}", ProxyConfiguration.config.getHostName(), ProxyConfiguration.config.getPort())));
					proxy.BypassProxyOnLocal = false;
					
					if (ProxyConfiguration.config.requiresAuthentication())
					{
						proxy.UseDefaultCredentials = false;
						proxy.Credentials = new NetworkCredential(ProxyConfiguration.config.getUserName(), ProxyConfiguration.config.getPassword());
					}
					else
					{
						// With no configured user, the proxy sends the process's default
						// credentials.
						proxy.UseDefaultCredentials = true;
					}
					
					fProxy = proxy;
				}
				
				return fProxy;
			}
			
		}
		
		public string ProxyAuthorization
		{
			get
			{
				// The header is cached once it is built. It stays null while the user name or
				// password is empty, so each call retries.
				if (ProxyConfiguration.config != null && fProxyAuthorization == null)
				{
					System.String userName = ProxyConfiguration.config.getUserName();
					System.String password = ProxyConfiguration.config.getPassword();
					if (!System.String.IsNullOrEmpty(userName) && !System.String.IsNullOrEmpty(password))
					{
						// Based upon: http://msdn.microsoft.com/en-us/library/aa287673.aspx#httpproxytunnel_topic8
						// "Putting it all together" so that the agent talks
						// to a proxy server as a client and not a tunnel.
						// See also: http://en.wikipedia.org/wiki/Basic_access_authentication
						byte[] rawBytes = System.Text.Encoding.ASCII.GetBytes(System.String.Format("{0}:{1}", userName, password));
						// For example, user "a" and password "b" give the ASCII bytes of "a:b",
						// which encode to "Basic YTpi".
						this.fProxyAuthorization = System.String.Format("Basic {0}", System.Convert.ToBase64String(rawBytes));
					}
				}
				return fProxyAuthorization;
			}
		}
		
		public virtual void  pingProxy()
		{
			SocketGlue socket = null;
			
			try
			{
				// Opening the connection is the only check made; nothing is sent through the
				// proxy.
				socket = new SocketGlue(getHostName(), getPort());
			}
			catch (SocketExceptionGlue e)
			{
				// A failure is reported as a warning and not thrown, so the caller cannot tell
				// success from failure by the return.
				fFeedback.warn(System.String.Format("Failed to create socket for {0}:{1}", getHostName(), getPort()), e);
			}
			finally
			{
				if (socket != null)
				{
					try
					{
						socket.close();
						// Success is logged only after the socket closes without an IOException.
						fFeedback.info(sModule, System.String.Format("pingProxy succeeded for {0}:{1}", getHostName(), getPort()));
					}
					catch (System.IO.IOException)
					{
					} // just closing a simulated tunnel, no big deal.
				}
			}
		}
		
		public virtual string getHostName()
		{
			return fHostName;
		}
		public virtual int getPort()
		{
			return fPort;
		}
		
		public virtual void  setAuthenticationCredentials(string userName, string password)
		{
			CheckParameter.notNull("User Name", userName);
			CheckParameter.notNull("Password", password);
			
			fUserName = userName;
			fPassword = password;
			// The flag is set only here, after both values pass the null checks.
			fRequiresAuthentication = true;
		}
		
		public virtual void  setAuthenticationCredentials(string userName, string password, System.String realm)
		{
			// The realm is checked before any field is set, so a null realm leaves earlier
			// credentials unchanged.
			CheckParameter.notNull("Realm", realm);
			setAuthenticationCredentials(userName, password);
			fRealm = realm;
		}
		
		public virtual bool requiresAuthentication()
		{
			return fRequiresAuthentication;
		}
		public virtual string getUserName()
		{
			return fUserName;
		}
		public virtual string getPassword()
		{
			return fPassword;
		}
		public virtual string getRealm()
		{
			return fRealm;
		}
	}
}

using System;

//This class stores the details of a service, the agent uses the to store and report information
public class ServiceDetails
{

    #region Members

    public String serverName = String.Empty;
    public String serviceName = String.Empty;
    public String serviceStatus = String.Empty;
    #endregion
}

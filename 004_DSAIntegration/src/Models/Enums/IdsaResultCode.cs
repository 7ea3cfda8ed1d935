namespace DSAIntegration.Models.Enums
{
    /// <summary>
    /// The results that may be returned from the IDSA method calls.
    /// </summary>
    public enum IdsaResultCode
    {
        /// <summary>
        /// Success
        /// </summary>
        Success = 0, 
        
        /// <summary>
        /// Error
        /// </summary>
        Error,
        
        /// <summary>
        /// The operation was Canceled by the user
        /// </summary>
        Canceled,
        
        /// <summary>
        /// The class could not find the DSA. DSA must be installed in order to perform any operations
        /// </summary>
        DsaNotInstalled,
        
        /// <summary>
        /// The class could not find the service. DSA must be installed in order to perform any operations
        /// </summary>
        ServiceNotFound,
        
        /// <summary>
        /// The service is installed but not currently running. This must be running in order to perform any operations.
        /// </summary>
        ServiceNotRunning,
        
        /// <summary>
        /// The service port is not specified in the settings. This is likely and indicator of an installation error.
        /// </summary>
        NoServicePort,
        
        /// <summary>
        /// The serviced version is incompatible with this library version.
        /// </summary>
        ServiceIncompatible,

        /// <summary>
        /// The attempt to download updates failed due to inability to connect to the update service.
        /// </summary>
        NoInternetConnection,

        /// <summary>
        /// The requested install operation did not finish successfully because a package requires a reboot 
        /// before it will start working.
        /// </summary>
        RebootRequired
    }
}

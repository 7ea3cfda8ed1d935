namespace TELVIRIX.Common
{
    /// <summary>Represents the environment used when initializing the API.</summary>
    public enum TELVIRIXEnvironment : int
    {
        /// <summary>Represents the production environment.</summary>
        Prod = 0,
        /// <summary>Represents a test environment.</summary>
        Test = 1,
        /// <summary>Represents a test environment without caching.</summary>
        TestNoCache = 2,
        /// <summary>Represents the dev environment.</summary>
        Dev = 3
    }
    
    /// <summary>Represents the storage location used to save detection results.</summary>
    public enum TELVIRIXStorageLocation : int
    {
        /// <summary>Represents a global storage location accessible by any user.</summary>
        ProgramData = 0,
        /// <summary>Represents a per-user storage location.</summary>
        AppData = 1,
        /// <summary>Represents a customizable storage location.</summary>
        Custom = 99
    }
    
    /// <summary>Represents the type for a game entry.</summary>
    public enum AppType : int
    {
        /// <summary>Represents games.</summary>
        Game = 0,
        /// <summary>Represents applications.</summary>
        Application = 1
    }

    /// <summary>Represents the level used for logging with TELVIRIX.</summary>
    public enum LoggerLevel : int
    {
        /// <summary>Represents the disabled logging state.</summary>
        Disabled,
        /// <summary>Represents the normal logging state.</summary>
        Enabled,
        /// <summary>Represents the verbose logging state.</summary>
        Verbose
    }
}

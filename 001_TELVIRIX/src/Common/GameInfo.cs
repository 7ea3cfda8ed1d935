namespace TELVIRIX.Common
{
    /// <summary>
    /// Represents information about a game installed on the system.
    /// </summary>
    public class GameInfo
    {
        /// <summary>
        /// Represents the unique ID of the game.
        /// </summary>
        public int TitleId { get; set; }
        
        /// <summary>
        /// Represents the display name of the game.
        /// </summary>
        public string TitleName { get; set; }
        
        /// <summary>
        /// Indicates whether the game is detected as installed.
        /// </summary>
        public bool Detected { get; set; }
        
        /// <summary>
        /// Represents the full path to the game's executable file.
        /// </summary>
        public string? ExecutableLocation { get; set; }
        
        /// <summary>
        /// Represents the full path to the game's cover image file, if available.
        /// </summary>
        public string? CoverImageLocation { get; set; }
        
        /// <summary>
        /// Represents the game's icon data as a byte array, if available.
        /// </summary>
        public byte[]? IconBitmap { get; set; }
        
        /// <summary>
        /// The type of TELVIRIX game
        /// </summary>
        public AppType AppType { get; set; }

        internal GameInfo(dynamic game)
        {
            TitleId = game.TitleId;
            TitleName = game.TitleName;
            Detected = game.Detected;
            AppType = (AppType)(game.AppType ?? 0);
            
            if (game.TelvirixGameDetectionStatus == null)
            {
                return;
            }
            ExecutableLocation = game.TelvirixGameDetectionStatus.ExecutableLocation;
            CoverImageLocation = game.TelvirixGameDetectionStatus.CoverImageLocation;
            IconBitmap = game.TelvirixGameDetectionStatus.IconBitmap;
        }

        public override string ToString()
        {
            return $"{TitleName} [{TitleId}]";
        }
    }
}

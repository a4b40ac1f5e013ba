namespace Brabenia.TimeCard
{
    /// <summary>
    /// Keys of the application's settings.
    /// </summary>
    public enum Settings
    {
        /// <summary>
        /// The name is the appSettings key, so renaming it changes the lookup.
        /// </summary>
        DatabaseSavePath
    }
}

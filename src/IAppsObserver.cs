namespace lynx.TalroDor
{
    /// <summary>
    ///     Observer of the application list kept by ADBManager
    /// </summary>
    public interface IAppsObserver
    {
        /// <summary>
        ///     The list was refreshed: the index of the app to select
        /// </summary>
        void OnItemsUpdated(int itemIndex);

        /// <summary>
        ///     The current app changed: its name
        /// </summary>
        void OnItemsUpdated(string itemName);

        /// <summary>
        ///     The filter on the app names changed
        /// </summary>
        void OnFilterUpdated(string filterName);
    }
}

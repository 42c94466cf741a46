namespace UIComponents
{
    /// <summary>An item of the browser that the search term orders by its name.</summary>
    public interface ISortableByName
    {
        string Name { get; }
        /// <summary>
        /// Settable so that the rank from the search term can be written back into each item.
        /// </summary>
        int Order { get; set; }
    }
}

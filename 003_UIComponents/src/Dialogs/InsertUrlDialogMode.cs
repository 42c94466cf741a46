namespace UIComponents.Dialogs
{
    // Insert: the dialog places the point cloud (InsertResult); Add: it only resolves the URL to Source and Model.
    public enum InsertUrlDialogMode
    {
        Insert,
        Add
    }
}

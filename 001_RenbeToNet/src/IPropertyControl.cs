namespace RenbeTo.Net
{
    /// <summary>
    /// Marks a control that edits one device property element in the property dialog.
    /// </summary>
    public interface IPropertyControl
    {
    }
}

namespace RenbeTo.Net
{
    /// <summary>
    /// Marks a control that edits an absolute (double) property value, such as
    /// AbsoluteValueControl.
    /// </summary>
    public interface IAbsoluteValueControl
    {
    }
}

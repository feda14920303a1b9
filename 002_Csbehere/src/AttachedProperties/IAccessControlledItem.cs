namespace Csbehere.AttachedProperties
{
    /// <summary>
    /// A control that AccessControl shows or denies by the logged person's roles.
    /// </summary>
    public interface IAccessControlledItem
    {
        bool AccessGranted { get; set; }
    }
}

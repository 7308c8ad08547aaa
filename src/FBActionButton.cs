/// <summary>
/// Notification status codes 1 to 4, and permission results 0 to 2.
/// </summary>
public enum FBNotifStatus
{
    Pending = 1,
    Processed = 2,
    Canceled = 3,
    Error = 4
}
public enum FBPermissionResult
{
    NotAsked = 0,
    Granted = 1,
    Declined = 2
}

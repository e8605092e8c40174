/// <summary>
/// Holds one connection and a property service bound to that same connection.
/// </summary>
public sealed class ServiceContext
{
    public TaskStatus Connection = new TaskStatus();

    public VimPropertyService PropertyService;

    public ServiceContext()
    {
        this.PropertyService = new VimPropertyService(this.Connection);
    }
}

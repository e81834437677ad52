namespace PELTAVIK.COM.ArsenalDB
{
    /// <summary>
    /// The DB that a Command runs on.
    /// </summary>
    public class DBInfo
    {
    }
}

namespace PELTAVIK.COM.ArsenalDB
{
    /// <summary>
    /// Base of the entity classes, one a table, named {Namespace}.{DBName}.{TableName}.
    /// </summary>
    public abstract class EntityBase
    {
    }
}

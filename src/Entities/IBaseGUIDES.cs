namespace EasyLink.Core.ServiceLayer.Entities
{
    /// <summary>
    /// Marks entity services over Guid-keyed entities.
    /// </summary>
    public interface IBaseGUIDES<TEntity>
    {
    }
}

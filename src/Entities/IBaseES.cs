namespace EasyLink.Core.ServiceLayer.Entities
{
    using LANTEVIA.Libraries.DomainDriven;
    using EasyLink.Core.Repository;
    using System.Linq;

    /// <summary>
    /// Algorithmic Generic
    /// Service Layer not Domain Driven
    /// </summary>
    public interface IBaseES<TEntity> where TEntity : class, IEntity<int>
    {
        /// <summary>
        /// Deferred query, so callers can add includes before it runs.
        /// </summary>
        IQueryable<TEntity> GetQueryByID(int ID);
        TEntity GetByID(int ID);
        /// <summary>
        /// Returns a success flag instead of throwing.
        /// </summary>
        bool Insert(TEntity entity);
    }
}

// Part of the stand-in for the company's shared LANTEVIA.Libraries, written from what the service layer calls.
namespace LANTEVIA.Libraries.DomainDriven
{
    /// <summary>
    /// An entity with a key named ID.
    /// </summary>
    public interface IEntity<TKey>
    {
        TKey ID { get; set; }
    }
}

namespace LANTEVIA.Libraries.DomainDriven.CQRS
{
    public enum OrderByDirection
    {
        Ascending,
        Descending
    }
}

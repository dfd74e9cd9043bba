/*
 * Adds a separate IQueryable accessor over client company locations to the shared id-based entity
 * contract.
 */
using EasyLink.Client.DomainModel;
using EasyLink.Core.Repository;
using LANTEVIA.Libraries.DomainDriven;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public interface IClientCompanyLocationES : IBaseES<ClientCompanyLocation>
    {
        IQueryable<ClientCompanyLocation> GetQueryNoTracking();
    }
}

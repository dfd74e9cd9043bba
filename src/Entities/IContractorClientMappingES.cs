/*
 * Entity contract for contractor-client mapping rows: ContractorTS reads existing pairs through
 * the query and inserts new ones with AddRange, whose bool decides whether to commit.
 */
using EasyLink.Client.DomainModel;
using EasyLink.Client.Repositories;
using LANTEVIA.Libraries.DomainDriven;
using System.Collections.Generic;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public interface IContractorClientMappingES : IBaseES<ContractorClientMapping>
    {
        IQueryable<ContractorClientMapping> GetQueryAsNoTracking();
        bool AddRange(IList<ContractorClientMapping> rows);
        List<ContractorClientMapping> GetContractorsForClient(int clientCompanyID);
    }
}

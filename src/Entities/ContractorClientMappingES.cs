/*
 * Entity service for contractor-to-client mappings that adds an untracked query, a batch insert
 * built on the inherited single-row Insert, and a list of the mappings for one client company.
 */
using EasyLink.Client.DomainModel;
using EasyLink.Core.Repository;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Linq.Expressions;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public class ContractorClientMappingES :BaseES<ContractorClientMapping>, IContractorClientMappingES
    {
        protected override Core.Repository.IRepository<ContractorClientMapping> _repo { get; }

        public ContractorClientMappingES(Core.Repository.IRepository<ContractorClientMapping> repo)
        {
            this._repo = repo;
        }

        public IQueryable<ContractorClientMapping> GetQueryAsNoTracking()
        {
            return _repo.Query().AsNoTracking();
        }
        /// <summary>
        /// Each row is inserted on its own and the flags are combined with &amp;=, so one failure
        /// makes the result false while later rows are still attempted; an empty list returns true.
        /// </summary>
        public bool AddRange(IList<ContractorClientMapping> rows)
        {
            bool result = true;
            foreach (var row in rows)
            {
                result &= Insert(row);
            }

            return result;
        }


        public List<ContractorClientMapping> GetContractorsForClient(int clientCompanyID)
        {
            return _repo.Query()
                        .AsNoTracking()
                        .Where(x => x.ClientCompanyID == clientCompanyID)
                        .ToList();
        }
    }
}

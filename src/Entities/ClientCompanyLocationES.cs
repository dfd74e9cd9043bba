/*
 * Entity service for client company locations: the constructor supplies the repository, and a
 * no-tracking query is added to the inherited members.
 */
using EasyLink.Client.DomainModel;
using LANTEVIA.Libraries.DomainDriven;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Linq.Expressions;
using EasyLink.Core.Repository;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public class ClientCompanyLocationES : BaseES<ClientCompanyLocation>, IClientCompanyLocationES
    {
        protected override IRepository<ClientCompanyLocation> _repo { get; }

        public ClientCompanyLocationES(IRepository<ClientCompanyLocation> repo)
        {
            this._repo = repo;
        }
        /// <summary>
        /// Results are not change-tracked, so edits to them are not saved by the context.
        /// </summary>
        public IQueryable<ClientCompanyLocation> GetQueryNoTracking()
        {
            return _repo.Query()
                           .AsNoTracking<ClientCompanyLocation>();
        }
    }
}

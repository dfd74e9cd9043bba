using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using EasyLink.Core.Repository;
using LANTEVIA.Libraries.DomainDriven.CQRS;
using LANTEVIA.Libraries.Results;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Services
{
    /// <summary>
    /// Lists job types for a client, through the injected repository or reader, or else through a
    /// unit of work of the connection string.
    /// </summary>
    public class JobTypeService : IJobTypeService
    {
        protected IRepository<MenuDALDEFENJobType> _jtRepo;
        private IReader<MenuDALDEFENJobType> _jtReader;
        private string _EasyLinkCoreConnectionString;
        /// <summary>
        /// Constructor
        /// </summary>
        public JobTypeService(IRepository<MenuDALDEFENJobType> jtRepo)
        {
            _jtRepo = jtRepo;
            _jtReader = new Reader<MenuDALDEFENJobType>(jtRepo);
        }
        /// <summary>
        /// Constructor that uses IReader
        /// </summary>
        public JobTypeService(IReader<MenuDALDEFENJobType> jtReader)
        {
            _jtReader = jtReader;
        }

        public JobTypeService(string EasyLinkCoreConnectionString)
        {
            _EasyLinkCoreConnectionString = EasyLinkCoreConnectionString;
        }

        /// <summary>
        /// The clientCompanyID argument is never read; every caller gets the same list, filtered by
        /// the fixed codes below.
        /// </summary>
        public IListResult<SelectModelBaseDTO> GetByClient(int? clientCompanyID)
        {
            var jt = new ListResult<SelectModelBaseDTO>();
            jt.Return = new List<SelectModelBaseDTO>();

            //will not have master data in UATs so just hard code the values
            var tempCos = new string[] { "G8-GM", "G8-R&M" };

            // With a connection string the reader is rebuilt on each call over a new unit of work;
            // otherwise the reader set by the constructor is used.
            using (CoreUnitOfWork uow = _EasyLinkCoreConnectionString != null ? new CoreUnitOfWork(_EasyLinkCoreConnectionString) : null)
            {
                if (uow != null)
                    _jtReader = new Reader<MenuDALDEFENJobType>(new Repository<MenuDALDEFENJobType>(uow));
                var q = _jtReader.Query();

                // An empty result still returns a result with an empty, non-null Return list.
                var r = q.Filter(x => tempCos.Contains(x.Code))
                    .List();

                foreach (var item in r)
                {
                    jt.Return.Add(new SelectModelBaseDTO() { Id = item.ID, Description = item.Description });
                }
            }
            return jt;
        }
    }
}

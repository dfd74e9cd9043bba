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
    /// Lists job types for a client. Only the connection-string constructor sets what GetByClient
    /// needs; the other two constructors leave the connection string null.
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

            // The reader is rebuilt on each call over a new unit of work, so any reader passed to
            // the constructor is replaced here.
            using (CoreUnitOfWork uow = new CoreUnitOfWork(_EasyLinkCoreConnectionString))
            {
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

/*
 * Turns a client company id into that client's active vendors. It asks _vendorListUS for the
 * client's vendor ids, then reads Vendor rows whose ID is in that list and whose Status is Active.
 * The constructor used sets the data source: an injected repository, or two connection strings, in
 * which case each lookup opens its own CoreUnitOfWork and rebuilds _vendorReader on it.
 * GetByClient returns SelectModelBaseDTO items, and the two GetTupleByClient overloads return (ID,
 * Name) pairs through getTupleData.
 */
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repository;
using EasyLink.Core.ServiceLayer.Entities;
using EasyLink.Core.ServiceLayer.UtilityServices;
using EasyLink.Core.Repositories.CQRS;
using LANTEVIA.Libraries.DomainDriven.CQRS;
using LANTEVIA.Libraries.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using EasyLink.Core.Contracts.Request;

namespace EasyLink.Core.ServiceLayer.Services
{
    public class ContractorService : EasyLink.Core.ServiceLayer.Services.IContractorService
    {
        protected IRepository<Vendor> _vendorRepo;
        IVendorListUS _vendorListUS;
        /// <summary>
        /// Set once from the injected repository, or replaced on every lookup when a core
        /// connection string is present, so its value between calls depends on which constructor
        /// built the instance.
        /// </summary>
        private IReader<Vendor> _vendorReader;
        private string _zenreRoClientConnectionString;
        private string _zenreRoCoreConnectionString;

        /// <summary>
        /// With this constructor the connection strings stay null, and the lookup methods read
        /// vendors through vendorRepo.
        /// </summary>
        public ContractorService(IRepository<Vendor> vendorRepo, IVendorListUS vendorListUS)
        {
            this._vendorRepo = vendorRepo;
            this._vendorListUS = vendorListUS;
            this._vendorReader = new Reader<Vendor>(vendorRepo);
        }

        /// <summary>
        /// Here _vendorRepo and _vendorReader start null; the lookups only work because they build
        /// _vendorReader from a new CoreUnitOfWork when _zenreRoCoreConnectionString is not null.
        /// </summary>
        public ContractorService(string zenreRoClientConnectionString, string zenreRoCoreConnectionString)
        {
            _zenreRoClientConnectionString = zenreRoClientConnectionString;
            _zenreRoCoreConnectionString = zenreRoCoreConnectionString;
            _vendorListUS = new VendorListUS(_zenreRoClientConnectionString, _zenreRoCoreConnectionString);
        }

        /// <summary>
        /// Return is always a list, never null; it stays empty when the id is zero or less, or when
        /// the client has no vendor ids.
        /// </summary>
        public IListResult<SelectModelBaseDTO> GetByClient(TemplateModel requestModel)
        {
            var result = new ListResult<SelectModelBaseDTO>();
            result.Return = new List<SelectModelBaseDTO>();

            if (requestModel.ClientCompanyId > 0)
            {
                // An empty id list skips the database read entirely.
                List<int> ccmData = _vendorListUS.getListByClient(requestModel.ClientCompanyId);

                if (ccmData.Count > 0)
                {
                    // A null core connection string makes the using variable null, which C# allows
                    // (Dispose is simply not called), and the reader from the first constructor is
                    // used.
                    using (var core_UnitOfWork = _zenreRoCoreConnectionString != null ? new CoreUnitOfWork(_zenreRoCoreConnectionString) : null)
                    {
                        // With a connection string the reader is rebuilt inside each using block
                        // because it is bound to a unit of work that is disposed at the end of the call.
                        if (core_UnitOfWork != null)
                            this._vendorReader = new Reader<Vendor>(new Repository<Vendor>(core_UnitOfWork));

                        // For example, with ccmData [4, 7] and vendor 7 inactive, only vendor 4 is
                        // returned.
                        var ContractorList = _vendorReader.Query()
                                                        .Filter(x => ccmData.Contains(x.ID) && x.Status == MenuItemStatus.Active)
                                                        .List();

                        foreach (var item in ContractorList)
                        {
                            result.Return.Add(new SelectModelBaseDTO() { Id = item.ID, Description = item.Name });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Both overloads give an empty list for ids of zero or less and only differ in where the
        /// id comes from.
        /// </summary>
        public List<Tuple<int,string>> GetTupleByClient(TemplateModel requestModel)
        {
            List<Tuple<int, string>> result = new List<Tuple<int, string>>();

            if (requestModel.ClientCompanyId > 0)
                result =  getTupleData(requestModel.ClientCompanyId);

            return result;
        }

        public List<Tuple<int, string>> GetTupleByClient(int clientCompanyId)
        {
            List<Tuple<int, string>> result = new List<Tuple<int, string>>();

            if (clientCompanyId > 0)
                result = getTupleData(clientCompanyId);

            return result;
        }

        /// <summary>
        /// No id check here; both callers filter out ids of zero or less before calling.
        /// </summary>
        private List<Tuple<int,string>> getTupleData(int clientCompanyId)
        {
            List<Tuple<int, string>> result = new List<Tuple<int, string>>();
            List<int> ccmData = _vendorListUS.getListByClient(clientCompanyId);

            if (ccmData.Count > 0)
            {
                // Same data source choice as GetByClient: a new unit of work per call when
                // connection strings were given, otherwise the injected reader.
                using (var core_UnitOfWork = _zenreRoCoreConnectionString != null ? new CoreUnitOfWork(_zenreRoCoreConnectionString) : null)
                {
                    if (core_UnitOfWork != null)
                        this._vendorReader = new Reader<Vendor>(new Repository<Vendor>(core_UnitOfWork));

                    var ContractorList = _vendorReader.Query()
                                                    .Filter(x => ccmData.Contains(x.ID) && x.Status == MenuItemStatus.Active)
                                                    .List();

                    foreach (var item in ContractorList)
                    {
                        result.Add(new Tuple<int, string>(item.ID, item.Name));
                    }
                }
            }

            return result;
        }
    }
}

/*
 * Keeps the contractor-client mapping table in the client database in step with the vendor and
 * client company pairs found in the core database's read-only job view. The constructor opens one
 * unit of work per database and builds a repository and entity service on each.
 * setMappedClientCompanies reads the existing mappings, works out which pairs are new, inserts
 * them, commits the client unit of work and then disposes both units of work. An empty mapping
 * table is seeded from the whole view; otherwise only the newest jobs are scanned.
 */
using EasyLink.Client.DomainModel;
using EasyLink.Client.Repositories;
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repository;
using EasyLink.Core.ServiceLayer.Entities;
using LANTEVIA.Libraries.DomainDriven;
using LANTEVIA.Libraries.Results;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Contractor
{
    public interface IContractorTS
    {
        /// <summary>
        /// Returns a Base whose Status reports whether the new rows were added and committed.
        /// </summary>
        Base setMappedClientCompanies();
    }
    public class ContractorTS : IContractorTS
    {
        /// <summary>
        /// Job view reads go through the core database and mapping writes through the client
        /// database, each via a repository and the entity service wrapped around it.
        /// </summary>
        readonly IRepository<JobViewReadOnly> _jvRepo;
        readonly IRepository<ContractorClientMapping> _ccmRepo;
        readonly IJobViewReadOnlyES _jvES;
        readonly IContractorClientMappingES _ccmES;

        /// <summary>
        /// Mapping service for contractors.
        /// </summary>
        private IWriter<ContractorClientMapping> _ccMappingWriter;

        /// <summary>
        /// Client process company name
        /// </summary>
        private const string _mappingCompanyName = "GHR";


        /// <summary>
        /// The easylink-client database connection string.
        /// </summary>
        private string _EasyLinkClientConnectionString;
        private string _EasyLinkCoreConnectionString;
        ClientUnitOfWork _client_unitOfWork;
        CoreUnitOfWork _core_unitOfWork;
        /// <summary>
        /// Caps how many of the newest job view rows are scanned once the mapping table has data,
        /// so pairs that appear only in older jobs are not picked up on that path.
        /// </summary>
        private int _newJobsQuota = 3000;
        /// <summary>
        /// Both units of work created here are disposed at the end of setMappedClientCompanies, so
        /// each instance serves a single call.
        /// </summary>
        public ContractorTS(string easyLinkClientConnectionString, string easyLinkCoreConnectionString)
        {
            _EasyLinkClientConnectionString = easyLinkClientConnectionString;
            _EasyLinkCoreConnectionString = easyLinkCoreConnectionString;


            _client_unitOfWork = new ClientUnitOfWork(_EasyLinkClientConnectionString);
            _core_unitOfWork = new CoreUnitOfWork(_EasyLinkCoreConnectionString);
            _jvRepo = new EasyLink.Core.Repositories.Repository<JobViewReadOnly>(_core_unitOfWork);
            _jvES = new JobViewReadOnlyES(_jvRepo);
            _ccmRepo = new EasyLink.Client.Repositories.Repository<ContractorClientMapping>(_client_unitOfWork);
            _ccmES = new ContractorClientMappingES(_ccmRepo);

        }

        public Base setMappedClientCompanies()
        {
            Base rtn = new Base();

            // Read once, so every row inserted in this run carries the same InsertedByDate.
            var trDate = System.DateTime.Now;

            // Get current data for contractor, client mapping
            var ccmData = _ccmES.GetQueryAsNoTracking().AsEnumerable().ToList();

            // Check how many rows there are. No rows, then get users from scratch
            if (ccmData.Count() > 0)
            {

                // Get read only JobView Table
                var jvData = _jvES.GetQueryAsNoTracking().AsEnumerable().OrderByDescending(x => x.ID).Where(x => x.VendorID.HasValue && x.ClientCompanyID.HasValue).Select(x => new
                {
                    vendorId = (int)x.VendorID,
                    clientCompanyId = (int)x.ClientCompanyID
                }).Take(_newJobsQuota).ToList();

                // Anonymous types compare by value, so Distinct drops repeated pairs. For example,
                // newest rows (vendor 5, client 10), (5, 10) and (7, 10) give two pairs, and if
                // (5, 10) is already mapped with any Status, only (7, 10) is added.
                var jvDataDist = jvData.Select(x => new
                {
                    vendorId = x.vendorId,
                    clientCompanyId = x.clientCompanyId
                }).Distinct();


                // Filter read only data, if client/contractor combo does not exist in ccmData pass it through 
                var filterData = jvDataDist.Where(x => !ccmData.Any(y => y.VendorID == x.vendorId && y.ClientCompanyID == x.clientCompanyId)).Select(x => new
                {
                    clientCompanyId = x.clientCompanyId,
                    vendorId = x.vendorId
                }).ToList();


                // Check how many new rows there are.
                if (filterData.Count() > 0)
                {

                    // Add to client database of new rows
                    var addRows = filterData.Select(x => new ContractorClientMapping
                    {
                        ClientCompanyID = x.clientCompanyId,
                        VendorID = x.vendorId,
                        InsertedByDate = trDate,
                        Status = true
                    }).ToList();

                    // Commits only when every row was added, like the check below.
                    rtn.Status = _ccmES.AddRange(addRows);

                    // Commits only if AddRange reported success, and the commit's Succeed then
                    // replaces Status.
                    if (rtn.Status)
                    {
                        IResult<int> result = _client_unitOfWork.Commit();

                        rtn.Status = result.Succeed;
                    }

                }
                else
                {
                    // didn't add any rows
                    rtn.Status = true;
                }

            }
            else
            {

                // Seeding path: with no Take, every view row that has both ids set is scanned.
                var jvData = _jvES.GetQueryAsNoTracking().AsEnumerable().Where(x => x.VendorID.HasValue && x.ClientCompanyID.HasValue).Select(x => new
                {
                    vendorId = (int)x.VendorID,
                    clientCompanyId = (int)x.ClientCompanyID
                }).Distinct();

                // When the view has no pairs, Status keeps the value Base starts with.
                if (jvData.Count() > 0)
                {
                    // Add to client database of new rows
                    var addRows = jvData.Select(x => new ContractorClientMapping
                    {
                        ClientCompanyID = x.clientCompanyId,
                        VendorID = x.vendorId,
                        InsertedByDate = trDate,
                        Status = true
                    }).ToList();

                    rtn.Status = _ccmES.AddRange(addRows);

                }
            }


            // Only commit if we were successful updating
            if (rtn.Status)
            {
                // Saves the rows added on the seeding path; the incremental path reaches this
                // after the commit inside its own branch.
                IResult<int> result = _client_unitOfWork.Commit();
                rtn.Status = result.Succeed;
            }


            ((Microsoft.EntityFrameworkCore.DbContext)_core_unitOfWork).Dispose();
            ((Microsoft.EntityFrameworkCore.DbContext)_client_unitOfWork).Dispose();

            return rtn;
        }
    }
}

using EasyLink.Core.DomainModel;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using EasyLink.Core.CQRS;
using System.Collections.Generic;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Client
{
    /// <summary>
    /// Class for the Client Company Mapping Web API.
    /// </summary>
    public class ClientCompanyMappingService : IClientCompanyMappingService
    {
        /// <summary>
        /// Mapping service for client companies belonging to the same process client company id.
        /// </summary>
        private IReader<ClientCompanyAccessMap> _companyMappingReader;

        /// <summary>
        /// Client process company name
        /// </summary>
        private const string _mappingCompanyName = "CHR";

        /// <summary>
        /// the easylink-core database connection string.
        /// </summary>
        private string _EasyLinkConnectionString;

        /// <summary>
        /// Initializes the <see cref="ClientCompanyMappingService"/> class.
        /// </summary>
        /// <param name="connStr">The easy link core connection string.</param>
        public ClientCompanyMappingService(string connStr)
        {
            // Only the connection string is kept; each call opens and disposes its own unit of
            // work.
            _EasyLinkConnectionString = connStr;
        }

        /// <summary>
        /// Retrieves the mapped client company identifiers for the user attached to the given clientCompanyID.
        /// </summary>
        /// <param name="clientCompanyID">The client company identifier.</param>
        /// <param name="userCompanyName">Name of the user company.</param>
        /// <returns></returns>
        public List<int> getMappedClientCompanies(int clientCompanyID, string userCompanyName)
        {
            // An empty list is returned whenever no mapping applies, never null.
            List<int> mappedClientCompanyIds = new List<int>();

            using (var co_unitOfWork = new CoreUnitOfWork(_EasyLinkConnectionString))
            {
                // The reader is rebuilt on every call because its unit of work is disposed when
                // the using block ends.
                _companyMappingReader = new Reader<ClientCompanyAccessMap>(new Repository<ClientCompanyAccessMap>(co_unitOfWork));

                // Only users whose company name matches "CHR" ignoring case get mapped companies;
                // everyone else gets an empty list. A null name throws here.
                if (userCompanyName.ToUpper() == _mappingCompanyName)
                {
                    // List() runs the query before Distinct, so duplicate AccessClientIDs are
                    // removed in memory.
                    mappedClientCompanyIds.AddRange(_companyMappingReader.Query().Filter(x => x.PrimaryClientID == clientCompanyID).List().Select(x => x.AccessClientID).Distinct());
                }
            }
            return mappedClientCompanyIds;
        }
        /// <summary>
        /// Same lookup as getMappedClientCompanies without the company-name check, so every caller
        /// gets the mapped companies.
        /// </summary>
        public List<int> getMappedProcessClientCompanies(int clientCompanyID)
        {
            List<int> mappedClientCompanyIds = new List<int>();

            using (var co_unitOfWork = new CoreUnitOfWork(_EasyLinkConnectionString))
            {
                _companyMappingReader = new Reader<ClientCompanyAccessMap>(new Repository<ClientCompanyAccessMap>(co_unitOfWork));

                mappedClientCompanyIds.AddRange(_companyMappingReader.Query().Filter(x => x.PrimaryClientID == clientCompanyID).List().Select(x => x.AccessClientID).Distinct());

            }
            return mappedClientCompanyIds;
        }
    }
}

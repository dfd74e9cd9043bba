namespace EasyLink.Core.ServiceLayer.Contractor
{
    using EasyLink.Client.DomainModel;
    using EasyLink.Client.Repositories;
    using EasyLink.Client.Repositories.CQRS;
    using EasyLink.Core.CQRS;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class for the Contractor Client Company Mapping Web API.
    /// </summary>
    public class ContractorClientMappingService : IContractorClientMappingService
    {
        /// <summary>
        /// Mapping service for contractors attached to client companies.
        /// </summary>
        private IReader<ContractorClientMapping> _ccMappingReader;

        /// <summary>
        /// Client process company name
        /// </summary>
        private const string _mappingCompanyName = "GHR";


        /// <summary>
        /// The easylink-client database connection string.
        /// </summary>
        private string _EasyLinkClientConnectionString;

        /// <summary>
        /// Initializes the <see cref="ContractorClientMappingService"/> class.
        /// </summary>
        /// <param name="easyLinkClientConnectionString">The easy link client connection string.</param>
        public ContractorClientMappingService(string easyLinkClientConnectionString)
        {
            // Each call opens and disposes its own unit of work from this string.
            _EasyLinkClientConnectionString = easyLinkClientConnectionString;
        }

        /// <summary>
        /// Retrieves the mapped client company identifiers which holds the contractor attached to the given vendorId.
        /// </summary>
        /// <param name="vendorId">The vendor identifier.</param>
        /// <param name="userCompanyName">Name of the user company.</param>
        /// <returns>
        /// Client company identifiers for the user attached to the given clientCompanyID.
        /// </returns>
        public List<int> getMappedClientCompanies(int vendorId, string userCompanyName)
        {
            List<int> mappedClientCompanyIds = new List<int>();

            // The reader is rebuilt here because the unit of work lives only for this call.
            using (var cl_unitOfWork = new ClientUnitOfWork(_EasyLinkClientConnectionString))
            {
                _ccMappingReader = new Reader<ContractorClientMapping>(new Repository<ContractorClientMapping>(cl_unitOfWork));
                /* If the user belongs to the mapping company, do not perform mapping,
                 otherwise perform the mapping */
                if (userCompanyName.ToUpper() != _mappingCompanyName)
                {
                    // Duplicate ClientCompanyIDs are dropped in memory after List() runs the
                    // query.
                    mappedClientCompanyIds.AddRange(_ccMappingReader.Query().Filter(x => x.VendorID == vendorId).List().Select(x => x.ClientCompanyID).Distinct());
                }
            }
            return mappedClientCompanyIds;
        }
    }
}

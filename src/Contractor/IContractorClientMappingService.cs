namespace EasyLink.Core.ServiceLayer.Contractor
{
    using System.Collections.Generic;
    /// <summary>
    /// Interface defining the methods of the Contractor Client Company Mapping Web API
    /// </summary>
    public interface IContractorClientMappingService
    {
        /// <summary>
        /// Returns the distinct client company IDs mapped to the contractor; empty for users of the
        /// mapping company.
        /// </summary>
        List<int> getMappedClientCompanies(int contractorID, string userCompanyName);
    }
}

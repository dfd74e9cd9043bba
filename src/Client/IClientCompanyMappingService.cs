namespace EasyLink.Core.ServiceLayer.Client
{
    using System.Collections.Generic;
    /// <summary>
    /// Interface defining the methods of the Client Company Mapping Web API
    /// </summary>
    public interface IClientCompanyMappingService
    {
        /// <summary>
        /// Retrieves the mapped client company identifiers for the user attached to the given clientCompanyID.
        /// </summary>
        /// <param name="clientCompanyID">The client company identifier.</param>
        /// <param name="userCompanyName">Name of the user company.</param>
        /// <returns></returns>
        List<int> getMappedClientCompanies(int clientCompanyID, string userCompanyName);
        /// <summary>
        /// Returns the access client IDs mapped to this primary client, regardless of user company;
        /// empty when none exist.
        /// </summary>
        List<int> getMappedProcessClientCompanies(int clientCompanyID);
    }
}

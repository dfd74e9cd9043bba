/*
 * Lists the distinct ids of vendors mapped to a client company in the client database. Each call
 * opens a unit of work from the stored client connection string, reads the mappings through the
 * entity service, and disposes the unit of work before returning.
 */
using System.Collections.Generic;
using System.Linq;
using EasyLink.Client.DomainModel;
using EasyLink.Client.Repositories;
using EasyLink.Core.ServiceLayer.Entities;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public class VendorListUS : IVendorListUS
    {
        private string _EasyLinkClientConnectionString;

        public VendorListUS(string EasyLinkClientConnectionString, string EasyLinkCoreConnectionString)
        {
            _EasyLinkClientConnectionString = EasyLinkClientConnectionString;
        }

        /// <summary>
        /// The ids of the vendors mapped to the client in the client database.
        /// </summary>
        public List<int> getListByClient(int clientCompanyId)
        {
            using (var unitOfWork = new ClientUnitOfWork(_EasyLinkClientConnectionString))
            {
                var ccmES = new ContractorClientMappingES(new Repository<ContractorClientMapping>(unitOfWork));
                // ToList runs the query before the unit of work is disposed. Distinct collapses
                // repeated mapping rows, so a vendor mapped twice to the same client appears once.
                // The order is whatever the query returns, not sorted.
                return ccmES.GetContractorsForClient(clientCompanyId).Select(x => x.VendorID).Distinct().ToList();
            }
        }
    }
}

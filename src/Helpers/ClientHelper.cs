/*
 * Tells whether a client company ID is in a fixed read-only set of four IDs; any other ID,
 * including zero or negative, gives false.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EasyLink.Core.ServiceLayer.Helpers
{
    public class ClientHelper
    {
        private readonly IList<int> _WELROTIAClients = new ReadOnlyCollection<int>(new List<int> { 314, 1440, 1827, 1828 });

        public bool IsWELROTIAClientCompany(int clientCompanyID)
        {
            if (_WELROTIAClients.Contains(clientCompanyID))
                return true;

            return false;
        }
    }
}

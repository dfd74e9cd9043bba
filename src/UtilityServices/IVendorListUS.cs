/*
 * Contract that returns a client company's vendor list as int IDs.
 */
using System.Collections.Generic;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public interface IVendorListUS
    {
        List<int> getListByClient(int clientCompanyId);
    }
}

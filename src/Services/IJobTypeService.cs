/*
 * Contract that returns job types as SelectModelBaseDTO items in an IListResult, for a client
 * company ID that may be null.
 */
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.DTO;
using LANTEVIA.Libraries.Results;

namespace EasyLink.Core.ServiceLayer.Services
{
    public interface IJobTypeService
    {
        IListResult<SelectModelBaseDTO> GetByClient(int? clientCompanyID);
    }
}

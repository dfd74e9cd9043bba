/*
 * Service contract that asynchronously returns the SWMS payload for a job ID and job type ID, with
 * the same signature as the caching service's GetByJobType.
 */
using EasyLink.Core.DTO;
using LANTEVIA.Libraries.Results;
using System.Threading.Tasks;

namespace EasyLink.Core.ServiceLayer.Interfaces
{
    public interface ISWMSService
    {
        Task<IResult<SWMSPayload>> GetByJobType(int jobid, int jobTypeId);
    }
}

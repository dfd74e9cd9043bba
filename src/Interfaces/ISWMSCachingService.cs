/*
 * Caching contract for SWMS payloads that fetches one asynchronously by job and job type, and
 * offers an Expire call keyed by group ID.
 */
using EasyLink.Core.DTO;
using LANTEVIA.Libraries.Results;
using System.Threading.Tasks;

namespace EasyLink.Core.ServiceLayer.Interfaces
{
    public interface ISWMSCachingService
    {
        Task<IResult<SWMSPayload>> GetByJobType(int jobid, int jobTypeId);

        Task<IResult<Base>> Expire(int groupId);
    }
}

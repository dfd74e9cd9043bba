/*
 * Contract that looks up a client's markup by client ID and returns it as a decimal wrapped in an
 * IResult.
 */
using LANTEVIA.Libraries.Results;

namespace EasyLink.Core.ServiceLayer.Interfaces
{
    public interface IMarkupService
    {
        IResult<decimal> GetByClient(int clientID);
    }
}

/*
 * Contract that unpacks a TemplateModel request into a TemplateRequestUnpackResult.
 */
using EasyLink.Core.Contracts.Request;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public interface IJobTemplateRequestUS
    {
        TemplateRequestUnpackResult unpackTemplateRequest(TemplateModel requestModel);
    }
}

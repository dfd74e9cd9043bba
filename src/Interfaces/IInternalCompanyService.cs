/*
 * Single-method contract that maps a client company ID and an internal company ID to an int
 * result.
 */
namespace EasyLink.Core.ServiceLayer.Interfaces
{
    public interface IInternalCompanyService
    {
        int OverrideByClient(int clientCompanyId, int internalCompanyId);
    }
}

/*
 * Factory contract whose single Create method returns an ICoreUnitOfWork for callers to work
 * through.
 */
using EasyLink.Core.DomainModel;
using EasyLink.Core.Repositories;

namespace EasyLink.Core.ServiceLayer.Factory
{
    public interface ICommonFactory
    {
        ICoreUnitOfWork Create();
    }
}

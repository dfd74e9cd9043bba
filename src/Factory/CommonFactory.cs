/*
 * Creates a new core unit of work on each call, using the stored connection string or, when it is
 * null or empty, the parameterless constructor.
 */
using EasyLink.Core.Repositories;
using System;

namespace EasyLink.Core.ServiceLayer.Factory
{
    public class CommonFactory : ICommonFactory
    {
        private string _connectionString;
        public CommonFactory(string connectionString = null)
        {
            _connectionString = connectionString;
        }
        public ICoreUnitOfWork Create()
        {
            return String.IsNullOrEmpty(_connectionString) ? new CoreUnitOfWork() : new CoreUnitOfWork(_connectionString);
        }
    }
}

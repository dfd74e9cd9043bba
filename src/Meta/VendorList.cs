/*
 * Builds id and name pairs for every vendor whose status is Active, reading through a core unit of
 * work that is disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyLink.Core.DomainModel;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;

namespace EasyLink.Meta.CodeDebt
{
    /// <summary>
    /// The active vendors of the core database named EasyBuildConnectionString in configuration.
    /// </summary>
    public class VendorList
    {
        public List<Tuple<int, string>> get()
        {
            using (var unitOfWork = new CoreUnitOfWork())
            {
                // ToList runs inside the using block, so the query executes before the unit of
                // work is disposed.
                return new Reader<Vendor>(new Repository<Vendor>(unitOfWork)).Query()
                    .Filter(x => x.Status == MenuItemStatus.Active)
                    .List()
                    .Select(x => new Tuple<int, string>(x.ID, x.Name))
                    .ToList();
            }
        }
    }
}

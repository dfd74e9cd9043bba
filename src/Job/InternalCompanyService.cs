/*
 * Decides which internal company ID to use for a client: for a fixed set of client companies, a
 * Default row read from the database can replace the supplied ID once that row's date has passed.
 * The nested settings class supplies the connection string, and each override check opens and
 * disposes its own unit of work. Clients outside the set never touch the database and get their ID
 * back unchanged.
 */
using System;
using System.Linq;
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using EasyLink.Core.ServiceLayer.Interfaces;

namespace EasyLink.Core.ServiceLayer.Job
{
    public class InternalCompanyService : IInternalCompanyService
    {
        #region Private Properties
        private IReader<Default> _defaultReader;
        InternalCompanyServiceSettings _settings;
        #endregion

        #region Public Classes
        public class InternalCompanyServiceSettings : IInternalCompanyServiceSettings
        {
            public string EasyLinkConnectionString { get; set; }
        }
        #endregion

        public InternalCompanyService(InternalCompanyServiceSettings settings)
        {
            _settings = settings;
        }

        #region Public Methods
        public int OverrideByClient(int clientCompanyId, int internalCompanyId)
        {
            int internalId = internalCompanyId;
            if (this.mustOverride(clientCompanyId))
            {
                using (var unitOfWork = new CoreUnitOfWork(_settings.EasyLinkConnectionString))
                {
                    _defaultReader = new Reader<Default>(new Repository<Default>(unitOfWork));                    
                    // Single throws if the row with ID 185 is missing, so that exception reaches
                    // the caller rather than falling back to the supplied ID.
                    var defaultValue = _defaultReader.Query().Filter(x => x.ID == 185).Single();
                    if (defaultValue.Dates.HasValue)
                    {
                        // The override applies only once DateTime.Now is past the stored date and
                        // only if Number is set; a missing date, a future date or a null Number
                        // keeps the ID passed in.
                        if (DateTime.Now > defaultValue.Dates.Value)
                        {
                            internalId = defaultValue.Number.HasValue ? Convert.ToInt32(defaultValue.Number.Value) : internalId;
                        }
                    }
                }
            }

            return internalId;
        }
        #endregion
            
        #region Private Methods
        private bool mustOverride(int clientCompanyId)
        {
            bool result = false;
            switch (clientCompanyId)
            {
                case 278:
                case 1459:
                case 2710:
                case 2711:
                case 2721:
                case 2949:
                case 3052:
                    {
                        result = true;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            return result;
        }
        #endregion
    }
}

/*
 * Returns the Text of one of two Default rows as the quote email for a client company: WELROTIA
 * clients, as ClientHelper decides, read row 187 and all others row 111. Each call opens and
 * disposes its own unit of work on the connection string given to the constructor.
 */
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using EasyLink.Core.ServiceLayer.Helpers;
using LANTEVIA.Libraries.Results;
using System;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Quote
{
    public class QuoteService : IQuoteService
    {
        private string _EasyLinkConnectionString;
        private IReader<Default> _defaultReader;
        private ClientHelper _clientHelper;

        public QuoteService(string connStr)
        {
            _EasyLinkConnectionString = connStr;
            _clientHelper = new ClientHelper();
        }

        #region Public Services

        public string GetQuotesFromEmail(int clientCompanyId)
        {
            string quoteEmail = string.Empty;
            using (var unitOfWork = new CoreUnitOfWork(_EasyLinkConnectionString))
            {
                _defaultReader = new Reader<Default>(new Repository<Default>(unitOfWork));

                if (_clientHelper.IsWELROTIAClientCompany(clientCompanyId))
                {
                    // Single throws if the chosen row is missing, and a null Text is returned as
                    // null rather than the empty starting value.
                    quoteEmail = _defaultReader.Query().Filter(x => x.ID == 187).Single().Text;
                }
                else
                {
                    quoteEmail = _defaultReader.Query().Filter(x => x.ID == 111).Single().Text;
                }
            }

            return quoteEmail;
        }

        #endregion
    }
}

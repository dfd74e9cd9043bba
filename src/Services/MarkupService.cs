/*
 * Works out a client's markup rate from two rows of the Default table, read through a new unit of
 * work over the connection string on each call. GetByClient wraps the figure from GetMarkup in a
 * result. GetMarkup reads the JSON text of the row with ID 190 as a list of client and rate pairs
 * and takes the client's first entry. If nothing matches, it falls back to the Number of the row
 * with ID 189, or zero when that is null.
 */
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using Newtonsoft.Json;
using LANTEVIA.Libraries.DomainDriven.CQRS;
using LANTEVIA.Libraries.Results;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Services
{
    public class MarkupService : Interfaces.IMarkupService
    {
        private string _EasyBuildConnectionString;
        private IReader<Default> _defaultReader;
        /// <summary>
        /// Constructor
        /// </summary>
        public MarkupService(string EasyBuildConnectionString)
        {
            _EasyBuildConnectionString = EasyBuildConnectionString;
        }

        public IResult<decimal> GetByClient(int clientID)
        {
            decimal markupRate = GetMarkup(clientID);
            var rs = new Result<decimal>().SetReturnValue(markupRate);
            return rs;
        }

        private decimal GetMarkup(int clientID)
        {
            decimal defaultTotalsMarkup = 0;
            using (var uow = new CoreUnitOfWork(_EasyBuildConnectionString))
            {
                // The reader is rebuilt over this call's unit of work, so the field is only valid
                // until the using block ends.
                _defaultReader = new Reader<Default>(new Repository<Default>(uow));

                // The rate starts as an empty object with client 0. If the JSON read throws and
                // clientID is 0, the check below still matches and the result is 0.
                ClientMarkupRate rate = new ClientMarkupRate();

                try
                {
                    string r = _defaultReader.Query()
                         .Filter(x => x.ID == 190)
                         .Single().Text;

                    var clientMarkupRates = JsonConvert.DeserializeObject<List<ClientMarkupRate>>(r);

                    // For example, text [{"client":5,"rate":1.2}] with clientID 5 gives rate 1.2.
                    // With no match, FirstOrDefault gives null and the default row is used.
                    rate = clientMarkupRates.Where(x => x.client == clientID).FirstOrDefault();
                }
                catch
                {
                    // result will equal 0 if any exception occurs
                    //  warning de-serialization issues will not surface to consumer
                }

                if (rate != null && rate.client == clientID)
                {
                    // if specific client is found, return that clients markup rate
                    defaultTotalsMarkup = rate.rate;
                }
                else
                {
                    // else return universal default value
                    var dt = _defaultReader.Query()
                        .Filter(x => x.ID == 189)
                        .Single().Number;
                    defaultTotalsMarkup = dt.HasValue ? dt.Value : defaultTotalsMarkup;
                }
            }
            return defaultTotalsMarkup;
        }

        public class ClientMarkupRate
        {
            public int client { get; set; }
            public decimal rate { get; set; }
        }
    }
}

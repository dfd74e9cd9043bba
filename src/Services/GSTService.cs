/*
 * Looks up GST rates by country and by state. Three constructors choose the data source: injected
 * readers, a given connection string, or the "EasyBuildConnectionString" entry from the
 * application's configuration. When a connection string is set, each private query opens a
 * CoreUnitOfWork and rebuilds the readers it needs, otherwise it uses the injected readers. The
 * public methods wrap the results in Result objects. GetByCountry flags a missing country by its
 * empty code, and ListByState turns any exception into an error message.
 */
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.Repositories;
using EasyLink.Core.ServiceLayer.Interfaces;
using EasyLink.Core.Repositories.CQRS;
using LANTEVIA.Libraries.Results;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Services
{
    public class GSTService : IGSTService
    {
        IReader<MenuCountryState> _stateReader;
        IReader<vw_DALDEFENCountry> _countryReader;
        string _EasyBuildConnectionString;
        readonly IList<int> _validCountries = new ReadOnlyCollection<int>(new List<int>() { 1, 2 });

        /// <summary>
        /// The query methods read through the readers passed here, as no connection string is set.
        /// </summary>
        public GSTService(IReader<MenuCountryState> stateReader, IReader<vw_DALDEFENCountry> countryReader)
        {
            this._stateReader = stateReader;
            this._countryReader = countryReader;
        }

        public GSTService(string EasyBuildConnectionString)
        {
            this._EasyBuildConnectionString = EasyBuildConnectionString;
        }

        public GSTService()
        {
            // If the configuration has no such entry, the indexer returns null and reading
            // ConnectionString throws a NullReferenceException.
            this._EasyBuildConnectionString = ConfigurationManager.ConnectionStrings["EasyBuildConnectionString"].ConnectionString;
        }

        /// <summary>
        /// Not-found is detected by an empty CountryCode, so a country row whose code is empty is
        /// also reported as "CountryNotFound", while the empty GSTByCountry is still returned as
        /// the value.
        /// </summary>
        public IResult<GSTByCountry> GetByCountry(int countryID)
        {
            GSTByCountry result = getValueByCountry(countryID);

            var returnResult = new Result<GSTByCountry>().SetReturnValue(result);

            if (string.IsNullOrEmpty(result.CountryCode))
                returnResult.AddErrorMessage("CountryNotFound");

            return returnResult;
        }

        /// <summary>
        /// Unlike ListByState, this has no try/catch, so query exceptions reach the caller.
        /// </summary>
        public IResult<List<GSTByCountry>> ListByCountry()
        {
            List<GSTByCountry> result = getListByCountry();

            var returnResult = new Result<List<GSTByCountry>>().SetReturnValue(result);

            return returnResult;
        }

        public IResult<IList<GSTByState>> ListByState()
        {
            var returnResult = new Result<IList<GSTByState>>();
            try
            {
                List<GSTByState> result = getListByState();
                returnResult.Return = result;
            }
            catch (Exception ex)
            {
                // Both the message and the exception are stored, and Return stays unset.
                returnResult.AddErrorMessage(ex.Message,ex);
            }

            return returnResult;
        }

        #region private methods
        GSTByCountry getValueByCountry(int countryID)
        {
            GSTByCountry result = new GSTByCountry();

            // A null connection string means the injected _countryReader is used; the two
            // string-based constructors leave it null until this point.
            using (var core_UnitOfWork = _EasyBuildConnectionString != null ? new CoreUnitOfWork(_EasyBuildConnectionString) : null)
            {
                if (core_UnitOfWork != null)
                    this._countryReader = new Reader<vw_DALDEFENCountry>(new Repository<vw_DALDEFENCountry>(core_UnitOfWork));

                // When no row matches, result keeps its defaults, including a null CountryCode.
                var item = _countryReader.GetById(countryID);

                if(item != null)
                {
                    result.CountryCode = item.CountryCode;
                    result.CountryID = item.ID;
                    result.Rate = item.GST;
                }
            }

            return result;
        }

        List<GSTByCountry> getListByCountry()
        {
            List<GSTByCountry> result = new List<GSTByCountry>();

            using (var core_UnitOfWork = _EasyBuildConnectionString != null ? new CoreUnitOfWork(_EasyBuildConnectionString) : null)
            {
                if (core_UnitOfWork != null)
                    this._countryReader = new Reader<vw_DALDEFENCountry>(new Repository<vw_DALDEFENCountry>(core_UnitOfWork));

                var q = this._countryReader.Query().OrderBy(x=>x.ID);
                // One GSTByCountry per country row, in ascending ID order.
                result = (from x in q.List()
                          select new GSTByCountry()
                          {
                              CountryID = x.ID,
                              Rate = x.GST,
                              CountryCode = x.CountryCode
                          }).ToList();
            }

            return result;
        }

        List<GSTByState> getListByState()
        {
            List<GSTByState> result = new List<GSTByState>();

            using (var core_UnitOfWork = _EasyBuildConnectionString != null ? new CoreUnitOfWork(_EasyBuildConnectionString) : null)
            {
                if (core_UnitOfWork != null)
                {
                    // Both readers share one unit of work so the join below reads from the same
                    // connection.
                    this._countryReader = new Reader<vw_DALDEFENCountry>(new Repository<vw_DALDEFENCountry>(core_UnitOfWork));
                    this._stateReader = new Reader<MenuCountryState>(new Repository<MenuCountryState>(core_UnitOfWork));
                }
                // An inner join: states whose CountryID matches no country are left out, and a
                // country without states gives no rows; each state yields one row carrying its
                // country's GST rate.
                var q = from c in _countryReader.AsQueryable()
                        join s in _stateReader.AsQueryable() on c.ID equals s.CountryID
                        select new GSTByState()
                        {
                            Rate = c.GST,
                            StateID = s.ID
                        };
                result = q.ToList();
            }

            return result;
        }
        #endregion
    }
}

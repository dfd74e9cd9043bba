/*
 * Service contract for GST data. It returns one country's entry by ID, and lists by country and by
 * state, each wrapped in an IResult.
 */
using EasyLink.Core.DTO;
using LANTEVIA.Libraries.Results;
using System.Collections.Generic;

namespace EasyLink.Core.ServiceLayer.Interfaces
{
    public interface IGSTService
    {
        IResult<GSTByCountry> GetByCountry(int countryID);
        IResult<List<GSTByCountry>> ListByCountry();
        IResult<IList<GSTByState>> ListByState();
    }
}

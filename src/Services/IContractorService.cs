/*
 * Contract that lists contractors for a client, either as SelectModelBaseDTO items in an
 * IListResult or as (int, string) tuples. The tuple form can be driven by a full TemplateModel or
 * by a client company ID alone.
 */
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.DTO;
using LANTEVIA.Libraries.Results;
using System;
using System.Collections.Generic;

namespace EasyLink.Core.ServiceLayer.Services
{
    public interface IContractorService
    {
        IListResult<SelectModelBaseDTO> GetByClient(TemplateModel requestModel);
        List<Tuple<int, string>> GetTupleByClient(TemplateModel requestModel);
        List<Tuple<int, string>> GetTupleByClient(int clientCompanyId);
    }
}

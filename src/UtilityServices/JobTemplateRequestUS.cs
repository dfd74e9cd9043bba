using EasyLink.Core.Contracts.Request;
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public class JobTemplateRequestUS : IJobTemplateRequestUS
    {
        private IReader<ClientCompany> _ccReader;
        private IReader<JobTemplatePeriod> _jtpReader;

        public JobTemplateRequestUS(IReader<ClientCompany> ccReader, IReader<JobTemplatePeriod> jtpReader)
        {
            _ccReader = ccReader;
            _jtpReader = jtpReader;
        }

        /// <summary>
        /// The client and period names of the request, and the contractor as the file names show
        /// it ("v" and its id), each empty when unknown.
        /// </summary>
        public TemplateRequestUnpackResult unpackTemplateRequest(TemplateModel requestModel)
        {
            var client = _ccReader.GetById(requestModel.ClientCompanyId);
            var period = _jtpReader.GetById(requestModel.PeriodId);
            return new TemplateRequestUnpackResult
            {
                clientCompanyName = client != null ? client.Name : "",
                periodName = period != null ? period.Description : "",
                contractorName = requestModel.ContractorId > 0 ? "v" + requestModel.ContractorId : ""
            };
        }
    }
}

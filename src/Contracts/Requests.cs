using System;
using System.Collections.Generic;
using EasyLink.Enum;

namespace EasyLink.Core.Contracts.Request
{
    /// <summary>
    /// Who is asking: the user, the user's token and the application; wsUrl is the web service
    /// that a request is sent to.
    /// </summary>
    public class BaseRequest
    {
        public int UserId { get; set; }
        public string Token { get; set; }
        public int ApplicationID { get; set; }
        public string wsUrl { get; set; }
    }

    public class TokenModel : BaseRequest
    {
    }

    /// <summary>
    /// A job template workbook for a client and period, for one contractor when ContractorId is
    /// set, listing the chosen job types.
    /// </summary>
    public class TemplateModel : BaseRequest
    {
        public int ClientCompanyId { get; set; }
        public int PeriodId { get; set; }
        public int ContractorId { get; set; }
        public List<int> JobTypes { get; set; } = new List<int>();
    }

    public class TemplateListModel : BaseRequest
    {
    }

    /// <summary>
    /// A file of a download: TypeId 3 is its error workbook.
    /// </summary>
    public class TemplateFileModel : BaseRequest
    {
        public int Id { get; set; }
        public int TypeId { get; set; }
    }

    public class SingleFile : BaseRequest
    {
        public byte[] bytes { get; set; }
        public string fileName { get; set; }
    }

    public class ScheduledJobBatchModel : BaseRequest
    {
        public List<ScheduledJobModel> jobs { get; set; } = new List<ScheduledJobModel>();
    }

    /// <summary>
    /// One job to create for visit sequenceID of a template; jobID is the job already created
    /// for it, if any.
    /// </summary>
    public class ScheduledJobModel
    {
        public AppointmentModel Appointment { get; set; }
        public int ClientCompanyID { get; set; }
        public string CustomerContactEmail { get; set; }
        public string CustomerContactName { get; set; }
        public string CustomerContactPhone { get; set; }
        public string CustomerContactMobile { get; set; }
        public string Job_No { get; set; }
        public string ExternalJobID { get; set; }
        public string Postcode { get; set; }
        public int? SuburbID { get; set; }
        public string SiteContactName { get; set; }
        public string SiteContactEmail { get; set; }
        public string SiteContactPhone { get; set; }
        public string SiteContactMobile { get; set; }
        public string StreetAddress { get; set; }
        public int JobTypeID { get; set; }
        public JobCreationSource SourceID { get; set; }
        public int vendorCompanyId { get; set; }
        public int templateID { get; set; }
        public int sequenceID { get; set; }
        public int? jobID { get; set; }
    }

    public class AppointmentModel
    {
        public DateTime? AppointmentDate { get; set; }
    }
}

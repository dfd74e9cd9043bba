/*
 * Result and data shapes passed between services and their callers. Base carries a status flag
 * plus errors and returned objects, both keyed by name. The job template result classes extend
 * Base, so download, upload, validation and processing answers all carry the same error
 * dictionary, while JobTemplateCreateResult lists the job created for each template and visit. The
 * remaining classes carry GST rates by country or state, SWMS headers and templates, and an
 * en-route check.
 */
using System;
using System.Collections.Generic;
using EasyLink.Core.DomainModel;

namespace EasyLink.Core.DTO
{
    /// <summary>
    /// The outcome of a call: its status, errors by key and returned objects by key.
    /// </summary>
    public class Base
    {
        /// <summary>
        /// Status defaults to false, so a result counts as failed until code sets it.
        /// </summary>
        public bool Status { get; set; }
        /// <summary>
        /// Both dictionaries start empty. Calling Add with a key that is already present throws;
        /// the workbook processor uses the indexer when it writes a second message for the same
        /// row.
        /// </summary>
        public Dictionary<string, string> ErrorMessages { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, object> ReturnObjects { get; set; } = new Dictionary<string, object>();
    }

    public class SelectModelBaseDTO
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

    public class GSTByCountry
    {
        public int CountryID { get; set; }
        public string CountryCode { get; set; }
        public decimal Rate { get; set; }
    }

    public class GSTByState
    {
        public int StateID { get; set; }
        public decimal Rate { get; set; }
    }

    public class SWMSPayload
    {
        public SWMSHeader header { get; set; }
        public List<SWMSTemplate> templates { get; set; } = new List<SWMSTemplate>();
    }

    public class SWMSHeader
    {
        public int HazardId { get; set; }
        public string HazardName { get; set; }
        public int TemplateHeaderId { get; set; }
    }

    public class SWMSTemplate
    {
        public int HazardId { get; set; }
        public int TemplateHeaderId { get; set; }
        public int TemplateDetailId { get; set; }
        public string JobStep { get; set; }
        public string PotentialHazard { get; set; }
        public string Controls { get; set; }
    }

    public class EnrouteResult
    {
        public bool okToSend { get; set; }
        public string reason { get; set; }
        public int eta_minutes { get; set; }
    }
}

namespace EasyLink.Core.DTO.JobTemplate
{
    /// <summary>
    /// A workbook handed to the caller.
    /// </summary>
    public class JobTemplateDownload : Base
    {
        public byte[] bytes { get; set; }
        public string fileName { get; set; }
    }

    public class DownloadDTO
    {
        public int Id { get; set; }
        public DateTime InsertedDate { get; set; }
        public string guid { get; set; }
        public string ClientCompanyName { get; set; }
        public string PeriodName { get; set; }
        public string InsertedByName { get; set; }
        public string StatusName { get; set; }
    }

    public class JobTemplateUploadResult : Base
    {
    }

    /// <summary>
    /// guid is the download that the workbook was made for.
    /// </summary>
    public class JobTemplateValidationResult : Base
    {
        public Guid guid { get; set; }
    }

    public class JobTemplateProcessResult : Base
    {
        /// <summary>
        /// Holds domain JobTemplate entities rather than DTOs, and starts empty; the workbook
        /// processor clears it whenever any row had an error.
        /// </summary>
        public IList<EasyLink.Core.DomainModel.JobTemplate> JobTemplates { get; set; } = new List<EasyLink.Core.DomainModel.JobTemplate>();
    }

    /// <summary>
    /// The jobs that the internal services created, by template and visit (sequenceID 1 or 2).
    /// </summary>
    public class JobTemplateCreateResult
    {
        /// <summary>
        /// Starts empty; each item pairs a templateID and sequenceID with the jobID made for that
        /// visit.
        /// </summary>
        public List<JobTemplateCreateResultItem> resultItems { get; set; } = new List<JobTemplateCreateResultItem>();
    }

    public class JobTemplateCreateResultItem
    {
        public int templateID { get; set; }
        public int sequenceID { get; set; }
        public int jobID { get; set; }
    }
}

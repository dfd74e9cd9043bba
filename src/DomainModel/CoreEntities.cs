/*
 * Entities of the core database, each keyed by int except SingleUseToken, which is keyed by a
 * Guid. Job templates are at the centre: a JobTemplate ties a client, period, location, job type
 * and season to up to two visits, each with a date, a contractor vendor and a created job id. A
 * JobTemplateDownload records a workbook handed out, the request settings behind it and its status
 * history. The other classes hold configured values, GST by country, vendors, users and tokens,
 * SWMS cache rows, device positions and a read-only job view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using LANTEVIA.Libraries.DomainDriven;

namespace EasyLink.Core.DomainModel
{
    public enum MenuItemStatus
    {
        /// <summary>
        /// Vendor.Status stores this value as an int, so Active is saved as 1.
        /// </summary>
        Inactive = 0,
        Active = 1
    }

    /// <summary>
    /// A configured value, found by its ID.
    /// </summary>
    public class Default : IEntity<int>
    {
        public int ID { get; set; }
        /// <summary>
        /// Each row fills only the fields it needs: the example gives one ID a Number and another a
        /// JSON array in Text, leaving the rest null.
        /// </summary>
        public DateTime? Dates { get; set; }
        public decimal? Number { get; set; }
        public string Text { get; set; }
    }

    public class ClientCompany : IEntity<int>
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class ClientCompanyAccessMap : IEntity<int>
    {
        public int ID { get; set; }
        public int PrimaryClientID { get; set; }
        public int AccessClientID { get; set; }
    }

    public class DALDEFENErrorLog : IEntity<int>
    {
        public int ID { get; set; }
        public bool AuthenticationError { get; set; }
        public int DALDEFENApplicationID { get; set; }
        /// <summary>
        /// MaxLength(4000) marks 4000 characters as the limit for the message.
        /// </summary>
        [MaxLength(4000)]
        public string ErrorMessage { get; set; }
        public DateTime InsertedDate { get; set; }
        public int? JobID { get; set; }
        public int? SessionID { get; set; }
        public int? UserID { get; set; }
    }

    public class EHASWMSHazardCache : IEntity<int>
    {
        public int ID { get; set; }
        public int JobTypeId { get; set; }
        public int SWMSGroupId { get; set; }
        public int TemplateHeaderID { get; set; }
        public DateTime InsertedDate { get; set; }
        public int HazardId { get; set; }
        public string HazardName { get; set; }
        /// <summary>
        /// Starts as an empty list so cached template rows can be added without a null check.
        /// </summary>
        public ICollection<EHASWMSTemplateCache> Templates { get; set; } = new List<EHASWMSTemplateCache>();
    }

    public class EHASWMSTemplateCache : IEntity<int>
    {
        public int ID { get; set; }
        public int HazardId { get; set; }
        public string Controls { get; set; }
        public DateTime InsertedDate { get; set; }
        public string JobStep { get; set; }
        public string PotentialHazard { get; set; }
        public int TemplateDetailId { get; set; }
        public int TemplateHeaderId { get; set; }
    }

    public class Employee : IEntity<int>
    {
        public int ID { get; set; }
    }

    public class JobTemplate : IEntity<int>
    {
        public int ID { get; set; }
        public int ClientCompanyId { get; set; }
        public int PeriodId { get; set; }
        public int LocationId { get; set; }
        public int JobTypeId { get; set; }
        /// <summary>
        /// Holds an EasyLink.Enum.Season as an int: the processor sets it from the parsed season
        /// text, and the provider casts it back to write the name.
        /// </summary>
        public int SeasonId { get; set; }
        public DateTime? DateOfVisit1 { get; set; }
        public DateTime? DateOfVisit2 { get; set; }
        /// <summary>
        /// In a template returned by the processor, visit 1's date and contractor are always set;
        /// visit 2's are set only for WinterAndSummer.
        /// </summary>
        public int? ContractorIdVisit1 { get; set; }
        public int? ContractorIdVisit2 { get; set; }
        public int? JobCreatedID1 { get; set; }
        public int? JobCreatedID2 { get; set; }
        public DateTime? UpdatedByDate { get; set; }
        /// <summary>
        /// The provider reads these navigations to write contractor names; when one is null, its
        /// cell is left empty.
        /// </summary>
        public Vendor ContractorVisit1 { get; set; }
        public Vendor ContractorVisit2 { get; set; }
        public JobTemplatePeriod JobTemplatePeriod { get; set; }
    }

    /// <summary>
    /// A recorded template download and, later, its upload; StatusId holds an
    /// EasyLink.Enum.JobTemplateDownloadStatus.
    /// </summary>
    public class JobTemplateDownload : IEntity<int>
    {
        public int ID { get; set; }
        public Guid Guid { get; set; }
        public DateTime InsertedByDate { get; set; }
        public int InsertedById { get; set; }
        /// <summary>
        /// JSON of a TemplateModel; the processor deserializes it to get the client and period for
        /// the new templates.
        /// </summary>
        public string settings { get; set; }
        /// <summary>
        /// The int of an EasyLink.Enum.JobTemplateDownloadStatus, for example 1 for Downloaded.
        /// </summary>
        public int StatusId { get; set; }
        public int? UploadBinaryID { get; set; }
        public int? ErrorsBinaryID { get; set; }
        public User User { get; set; }
        public ICollection<JobTemplateDownloadStatus> JobTemplateDownloadStatuses { get; set; } = new List<JobTemplateDownloadStatus>();
    }

    /// <summary>
    /// One step of a download's status history.
    /// </summary>
    public class JobTemplateDownloadStatus : IEntity<int>
    {
        public int ID { get; set; }
        public int JobTemplateDownloadID { get; set; }
        public DateTime InsertedByDate { get; set; }
        public int InsertedById { get; set; }
        public int StatusId { get; set; }
    }

    /// <summary>
    /// Jobs of a period are created from its run date until its end date.
    /// </summary>
    public class JobTemplatePeriod : IEntity<int>
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime RunDate { get; set; }
    }

    public class JobViewReadOnly : IEntity<int>
    {
        public int ID { get; set; }
        public int? VendorID { get; set; }
        public int? ClientCompanyID { get; set; }
        public int? UserId { get; set; }
        public DateTime? AR_DateTime { get; set; }
        public string address { get; set; }
        public string suburb { get; set; }
        public string postcode { get; set; }
    }

    public class MenuCountryState : IEntity<int>
    {
        public int ID { get; set; }
        public int CountryID { get; set; }
    }

    public class MenuDALDEFENJobType : IEntity<int>
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A position reported by a user's device.
    /// </summary>
    public class MSDALocation : IEntity<int>
    {
        public int ID { get; set; }
        public int UserId { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
    }

    public class SingleUseToken : IEntity<Guid>
    {
        public Guid ID { get; set; }
    }

    public class User : IEntity<int>
    {
        public int ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class UserToken : IEntity<int>
    {
        public int ID { get; set; }
        public int UserId { get; set; }
        public string Token { get; set; }
    }

    public class Vendor : IEntity<int>
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public MenuItemStatus Status { get; set; }
    }

    public class vw_DALDEFENCountry : IEntity<int>
    {
        public int ID { get; set; }
        public string CountryCode { get; set; }
        /// <summary>
        /// A fraction, so 0.10m means 10%, which is how the example prints it with P0.
        /// </summary>
        public decimal GST { get; set; }
    }
}

/*
 * Entities of the client and document databases, each implementing IEntity<int> with an int ID.
 * ContractorClientMapping links a vendor, by VendorID, to a client company.
 * ClientCompanyLocation's ID and CentreCode are what the job template workbook writes per row and
 * matches centres by. ReportFile holds report bytes along with who inserted them and when.
 */
using System;
using LANTEVIA.Libraries.DomainDriven;

namespace EasyLink.Client.DomainModel
{
    public class ClientCompanyLocation : IEntity<int>
    {
        public int ID { get; set; }
        public int ClientCompanyId { get; set; }
        public string CentreCode { get; set; }
        public string Address { get; set; }
        public string CentreManager { get; set; }
        public string EmailAddress { get; set; }
        public string Phone { get; set; }
        public string Postcode { get; set; }
        public int? SuburbId { get; set; }
    }

    public class ContractorClientMapping : IEntity<int>
    {
        public int ID { get; set; }
        public int VendorID { get; set; }
        public int ClientCompanyID { get; set; }
        public DateTime InsertedByDate { get; set; }
        public bool Status { get; set; }
    }
}

namespace EasyLink.Doc.DomainModel
{
    public class ReportFile : IEntity<int>
    {
        public int ID { get; set; }
        public DateTime InsertedDate { get; set; }
        public int InsertedBy { get; set; }
        public byte[] ReportData { get; set; }
        public bool Status { get; set; }
    }
}

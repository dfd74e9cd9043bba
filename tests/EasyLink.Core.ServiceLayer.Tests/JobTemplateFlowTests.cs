/*
 * Tests the job-template workbook cycle: DownloadTS builds a workbook of a client's locations for
 * a period, UploadTS takes a filled copy, ValidateTS checks its rows, and ProcessTS turns them
 * into JobTemplate rows. The single JobTemplateDownload row records progress, moving from
 * Downloaded to Complete, Validated and Processed, or to FailedToValidate or FailedToProcess.
 * Validation errors go into an error workbook fetched with GetTemplateFile. Each stage is built
 * either from the three connection strings or from explicit readers, writers and services sharing
 * units of work, and both ways are driven through the same flow.
 */
using ClosedXML.Excel;
using EasyLink.Client.DomainModel;
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.DomainModel;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using EasyLink.Core.ServiceLayer.Entities;
using EasyLink.Core.ServiceLayer.Services;
using EasyLink.Core.ServiceLayer.Tasks.JobTemplate;
using EasyLink.Core.ServiceLayer.UtilityServices;
using EasyLink.Doc.DomainModel;
using Microsoft.EntityFrameworkCore;
using Xunit;
using Status = EasyLink.Enum.JobTemplateDownloadStatus;

namespace EasyLink.Core.ServiceLayer.Tests
{
    public class JobTemplateFlowTests : IDisposable
    {
        readonly Databases db = new Databases();
        const string token = "token-of-ann";

        public JobTemplateFlowTests()
        {
            // Red Co is inactive but still mapped to client 10 below, so it is left out of the
            // contractor list and refused in validation; the period 1 template supplies the values
            // row 6 is pre-filled with.
            db.AddCore(new User { ID = 4, FirstName = "Ann", LastName = "Lee" }, new UserToken { UserId = 4, Token = token },
                new ClientCompany { ID = 10, Name = "Acme" },
                new JobTemplatePeriod { ID = 1, Description = "Jan 2027", StartDate = new DateTime(2027, 1, 1), EndDate = new DateTime(2027, 3, 31) },
                new JobTemplatePeriod { ID = 2, Description = "Apr 2027", StartDate = new DateTime(2027, 4, 1), EndDate = new DateTime(2027, 6, 30) },
                new MenuDALDEFENJobType { ID = 1, Code = "G8-GM", Description = "Lawn mowing" }, new MenuDALDEFENJobType { ID = 2, Code = "G8-R&M", Description = "Gutter cleaning" },
                new Vendor { ID = 1, Name = "Green Co", Status = MenuItemStatus.Active }, new Vendor { ID = 2, Name = "Blue Co", Status = MenuItemStatus.Active },
                new Vendor { ID = 3, Name = "Red Co", Status = MenuItemStatus.Inactive },
                new EasyLink.Core.DomainModel.JobTemplate { ClientCompanyId = 10, PeriodId = 1, LocationId = 100, JobTypeId = 1, SeasonId = 1, ContractorIdVisit1 = 1, DateOfVisit1 = new DateTime(2027, 1, 9) });
            // Location 200 belongs to client 20 and must not appear in Acme's workbook.
            db.AddClient(new ClientCompanyLocation { ID = 100, ClientCompanyId = 10, CentreCode = "C100" }, new ClientCompanyLocation { ID = 101, ClientCompanyId = 10, CentreCode = "C101" },
                new ClientCompanyLocation { ID = 200, ClientCompanyId = 20, CentreCode = "C200" },
                new ContractorClientMapping { VendorID = 1, ClientCompanyID = 10 }, new ContractorClientMapping { VendorID = 2, ClientCompanyID = 10 },
                new ContractorClientMapping { VendorID = 3, ClientCompanyID = 10 });
            db.Configure();
        }

        public void Dispose() => db.Dispose();

        DownloadTS downloads() => new DownloadTS(db.Core, db.Client, db.Doc);

        EasyLink.Core.DTO.JobTemplate.JobTemplateDownload download()
        {
            // Asks for period 2 (Apr 2027) with job types 1 and 2 for client 10.
            return downloads().GetTemplate(new TemplateModel { ClientCompanyId = 10, PeriodId = 2, JobTypes = new List<int> { 1, 2 }, UserId = 4, Token = token }).Return;
        }

        /// <summary>
        /// Each row array starts with the sheet row number, and element i from 1 up goes to column
        /// i + 2, so {7, "Gutter cleaning", "WinterAndSummer", date, "Blue Co", date, "Green Co"}
        /// fills columns 3 to 8: job type, season, visit 1 date, contractor 1, visit 2 date,
        /// contractor 2. Null elements leave the downloaded cell as it was, and the result is saved
        /// as new bytes.
        /// </summary>
        static byte[] fill(byte[] bytes, params object[][] rows)
        {
            using var workbook = new XLWorkbook(new MemoryStream(bytes));
            var sheet = workbook.Worksheet("Job Templates");
            foreach (var row in rows)
                for (int column = 1; column < row.Length; column++)
                    if (row[column] != null) sheet.Cell((int)row[0], column + 2).Value = XLCellValue.FromObject(row[column]);
            using var stream = new MemoryStream();
            workbook.SaveAs(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// The default name is the download's file name plus ".xlsx", which the upload checks.
        /// </summary>
        SingleFile file(byte[] bytes, string name = "jobTemplate_AcmeApr_2027.xlsx", string userToken = token) =>
            new SingleFile { bytes = bytes, fileName = name, UserId = 4, Token = userToken };

        /// <summary>
        /// Reads the one JobTemplateDownload row; Single throws if a test makes a second download.
        /// </summary>
        Status status() => (Status)db.InCore(x => x.Set<JobTemplateDownload>().Single().StatusId);

        [Fact]
        public async Task Template_workbook_goes_from_download_through_upload_and_validation_to_templates()
        {
            var dl = download();
            Assert.True(dl.Status);
            Assert.Equal("jobTemplate_AcmeApr_2027", dl.fileName);
            using (var workbook = new XLWorkbook(new MemoryStream(dl.bytes)))
            {
                var sheet = workbook.Worksheet("Job Templates");
                // Row 6 is the first data row: location ID and centre code, then the job type,
                // season and contractor from location 100's period 1 template, with the visit date
                // left blank.
                Assert.Equal(new[] { "100", "C100", "Lawn mowing", "Summer", "", "Green Co" }, Enumerable.Range(1, 6).Select(x => sheet.Cell(6, x).GetString()));
                Assert.Equal("C101", sheet.Cell(7, 2).GetString());
                // Only client 10's two locations are listed.
                Assert.True(sheet.Cell(8, 1).IsEmpty());
                // Red Co is mapped to client 10 but inactive, so only the active vendors are
                // offered.
                Assert.Equal(new[] { "Contractors", "Green Co", "Blue Co" }, workbook.Worksheet("Lists").Column(1).CellsUsed().Select(x => x.GetString()));
            }
            Assert.Equal(Status.Downloaded, status());

            // Row 6 keeps its pre-filled values and gains a visit 1 date; row 7 is filled from
            // scratch with two visits.
            var filled = fill(dl.bytes, new object[] { 6, null, null, new DateTime(2027, 4, 10) },
                new object[] { 7, "Gutter cleaning", "WinterAndSummer", new DateTime(2027, 4, 5), "Blue Co", new DateTime(2027, 5, 20), "Green Co" });
            Assert.True(new UploadTS(db.Core, db.Client, db.Doc).Upload(file(filled)).Return.Status);
            Assert.Equal(Status.Complete, status());

            Assert.True((await new ValidateTS(db.Core, db.Client, db.Doc).ValidateBatch(new TokenModel { UserId = 4, Token = token })).Return.Status);
            Assert.Equal(Status.Validated, status());

            Assert.True((await new ProcessTS(db.Core, db.Client, db.Doc).ProcessBatch(new TokenModel { UserId = 4, Token = token })).Return.Status);
            Assert.Equal(Status.Processed, status());
            var templates = db.InCore(x => x.Set<EasyLink.Core.DomainModel.JobTemplate>().Where(t => t.PeriodId == 2).OrderBy(t => t.LocationId).ToList());
            Assert.Equal(2, templates.Count);
            // "Summer" is stored as season 1 and "WinterAndSummer" as 3, and contractor names map
            // back to vendor IDs (Green Co 1, Blue Co 2).
            Assert.Equal((100, 1, 1, 1, new DateTime(2027, 4, 10)), (templates[0].LocationId, templates[0].JobTypeId, templates[0].SeasonId, templates[0].ContractorIdVisit1.Value, templates[0].DateOfVisit1.Value));
            Assert.Equal((101, 2, 3, 2, 1, new DateTime(2027, 5, 20)), (templates[1].LocationId, templates[1].JobTypeId, templates[1].SeasonId, templates[1].ContractorIdVisit1.Value, templates[1].ContractorIdVisit2.Value, templates[1].DateOfVisit2.Value));
            Assert.True(templates.All(x => x.ClientCompanyId == 10));

            var listed = downloads().GetDownloads(new TemplateListModel { UserId = 4, Token = token }).Return.Single();
            // The listing resolves company, period, user and status names from their IDs.
            Assert.Equal(("Acme", "Apr 2027", "Ann Lee", "Processed"), (listed.ClientCompanyName, listed.PeriodName, listed.InsertedByName, listed.StatusName));
        }

        [Fact]
        public async Task The_injected_constructors_take_a_workbook_through_the_same_flow()
        {
            // Every stage below shares these three units of work, so all reads and writes go
            // through the same contexts.
            using var core = new CoreUnitOfWork(db.Core);
            using var doc = new EasyLink.Doc.Repositories.DocUnitOfWork(db.Doc);
            using var client = new EasyLink.Client.Repositories.ClientUnitOfWork(db.Client);
            var auth = new AuthorizationUS(db.Core);
            var jtdES = new JobTemplateDownloadES(new Repository<JobTemplateDownload>(core));
            var jtES = new JobTemplateES(new Repository<EasyLink.Core.DomainModel.JobTemplate>(core));
            var rfReader = new EasyLink.Doc.Repositories.CQRS.Reader<ReportFile>(new EasyLink.Doc.Repositories.Repository<ReportFile>(doc));
            var rfWriter = new EasyLink.Doc.Repositories.CQRS.Writer<ReportFile>(new EasyLink.Doc.Repositories.Repository<ReportFile>(doc));
            var ccReader = new Reader<ClientCompany>(new Repository<ClientCompany>(core));
            var jtpReader = new Reader<JobTemplatePeriod>(new Repository<JobTemplatePeriod>(core));
            var jtypeReader = new Reader<MenuDALDEFENJobType>(new Repository<MenuDALDEFENJobType>(core));
            var locationReader = new EasyLink.Client.Repositories.CQRS.Reader<ClientCompanyLocation>(new EasyLink.Client.Repositories.Repository<ClientCompanyLocation>(client));
            var jtReqUS = new JobTemplateRequestUS(ccReader, jtpReader);
            var conService = new ContractorService(new Repository<Vendor>(core), new VendorListUS(db.Client, db.Core));
            var download = new DownloadTS(locationReader, new Writer<JobTemplateDownload>(new Repository<JobTemplateDownload>(core)), jtdES, jtES, jtpReader, jtypeReader, ccReader,
                new JobTemplateUS(jtES), jtReqUS, rfReader, new ReportFileUS(rfReader), auth, conService);
            var request = new TokenModel { UserId = 4, Token = token };

            var dl = download.GetTemplate(new TemplateModel { ClientCompanyId = 10, PeriodId = 2, JobTypes = new List<int> { 1, 2 }, UserId = 4, Token = token }).Return;
            var filled = fill(dl.bytes, new object[] { 6, null, null, new DateTime(2027, 4, 10) }, new object[] { 7, "Gutter cleaning", "Summer", new DateTime(2027, 4, 5), "Blue Co" });
            Assert.True(new UploadTS(rfWriter, jtdES, auth, core).Upload(file(filled)).Return.Status);
            Assert.Equal(Status.Complete, status());
            var validate = new ValidateTS(jtdES, rfReader, rfWriter, auth, ccReader, jtReqUS, jtpReader, conService, new LogService(db.Core), core);
            Assert.True((await validate.ValidateBatch(request)).Return.Status);
            Assert.Equal(Status.Validated, status());
            var process = new ProcessTS(jtdES, rfReader, rfWriter, jtypeReader, locationReader, jtES, new JobTemplateBatcherUS(jtES), auth, core);
            Assert.True((await process.ProcessBatch(request)).Return.Status);
            Assert.Equal(Status.Processed, status());
            Assert.Equal(2, db.InCore(x => x.Set<EasyLink.Core.DomainModel.JobTemplate>().Count(t => t.PeriodId == 2)));
            // Type 3 is the error workbook, as the failing-validation test shows; after a clean
            // validation there is none, hence "File Not Available".
            var file3 = download.GetTemplateFile(new TemplateFileModel { Id = db.InCore(x => x.Set<JobTemplateDownload>().Single().ID), TypeId = 3 }).Return;
            Assert.Equal("File Not Available", file3.ErrorMessages["Download Error"]);
        }

        [Fact]
        public async Task Bad_rows_fail_validation_and_their_error_workbook_can_be_fetched()
        {
            // Row 6's date 2027-01-10 lies outside period 2 (April to June); row 7 gives its date
            // as text and picks the inactive Red Co.
            var filled = fill(download().bytes, new object[] { 6, null, null, new DateTime(2027, 1, 10) },
                new object[] { 7, "Lawn mowing", "Summer", "2027-04-05", "Red Co" });
            new UploadTS(db.Core, db.Client, db.Doc).Upload(file(filled));

            var result = (await new ValidateTS(db.Core, db.Client, db.Doc).ValidateBatch(new TokenModel { UserId = 4, Token = token })).Return;
            // ValidateBatch reports the run itself as successful; the failed rows show only in the
            // status and the error workbook.
            Assert.True(result.Status);
            Assert.Equal(Status.FailedToValidate, status());

            int id = db.InCore(x => x.Set<JobTemplateDownload>().Single().ID);
            var errors = downloads().GetTemplateFile(new TemplateFileModel { Id = id, TypeId = 3 }).Return;
            Assert.Equal("jobTemplate_AcmeApr_2027_Error", errors.fileName);
            using (var workbook = new XLWorkbook(new MemoryStream(errors.bytes)))
            {
                var sheet = workbook.Worksheet("Job Templates");
                // Column 9 holds each row's validation messages.
                Assert.Contains("visit 1 needs a date in the period", sheet.Cell(6, 9).GetString());
                Assert.Contains("contractor Red Co does not work for this client", sheet.Cell(7, 9).GetString());
                // The text date "2027-04-05" is accepted, so row 7's message is about the
                // contractor only.
                Assert.DoesNotContain("date", sheet.Cell(7, 9).GetString());
            }
            // An unknown file type and an unknown download ID give different errors.
            Assert.Contains("File Type Error", downloads().GetTemplateFile(new TemplateFileModel { Id = id, TypeId = 9 }).Return.ErrorMessages.Keys);
            Assert.Equal("Download Not Found", downloads().GetTemplateFile(new TemplateFileModel { Id = 999, TypeId = 3 }).Return.ErrorMessages["Download Error"]);
        }

        [Fact]
        public void Upload_refuses_a_bad_name_layout_guid_or_token_and_changes_nothing()
        {
            var bytes = download().bytes;
            var upload = new UploadTS(db.Core, db.Client, db.Doc);

            Assert.Contains("File Name Error", upload.Upload(file(bytes, "report.xlsx")).Return.ErrorMessages.Keys);
            // Row 5 holds the headers, so renaming column 3's header breaks the layout check.
            var badHeader = fill(bytes, new object[] { 5, "Job Kind" });
            Assert.Contains("Header Error", upload.Upload(file(badHeader)).Return.ErrorMessages.Keys);
            using (var workbook = new XLWorkbook(new MemoryStream(bytes)))
            {
                // Cell B1 holds the template's reference GUID, and a new GUID matches no download
                // record.
                workbook.Worksheet("Job Templates").Cell(1, 2).Value = Guid.NewGuid().ToString();
                using var stream = new MemoryStream();
                workbook.SaveAs(stream);
                Assert.Contains("Template Ref Error", upload.Upload(file(stream.ToArray())).Return.ErrorMessages.Keys);
            }
            // A token that is not the user's gives Status false with no error messages, and the
            // same token lists no downloads.
            var refused = upload.Upload(file(bytes, userToken: "stolen")).Return;
            Assert.False(refused.Status);
            Assert.Empty(refused.ErrorMessages);
            Assert.Empty(downloads().GetDownloads(new TemplateListModel { UserId = 4, Token = "stolen" }).Return);

            // None of the refused uploads changed the status or stored a file in the Doc database.
            Assert.Equal(Status.Downloaded, status());
            Assert.Equal(0, db.InDoc(x => x.Set<ReportFile>().Count()));
        }

        [Fact]
        public async Task Batches_need_a_valid_token_and_unreadable_rows_fail_processing()
        {
            var filled = fill(download().bytes, new object[] { 6, null, null, new DateTime(2027, 4, 10) });
            new UploadTS(db.Core, db.Client, db.Doc).Upload(file(filled));
            // The token belongs to user 4, not 5, so nothing is validated and the status stays
            // Complete.
            await new ValidateTS(db.Core, db.Client, db.Doc).ValidateBatch(new TokenModel { UserId = 5, Token = token });
            Assert.Equal(Status.Complete, status());
            await new ValidateTS(db.Core, db.Client, db.Doc).ValidateBatch(new TokenModel { UserId = 4, Token = token });
            // Renaming job type 1 after validation leaves row 6's "Lawn mowing" with no matching
            // job type when processing reads it.
            db.InCore(x => x.Set<MenuDALDEFENJobType>().Where(t => t.ID == 1).ExecuteUpdate(s => s.SetProperty(t => t.Description, "Mowing")));

            // ProcessBatch still returns success; the failure shows in the status, and no period 2
            // template is written.
            Assert.True((await new ProcessTS(db.Core, db.Client, db.Doc).ProcessBatch(new TokenModel { UserId = 4, Token = token })).Return.Status);
            Assert.Equal(Status.FailedToProcess, status());
            Assert.Equal(0, db.InCore(x => x.Set<EasyLink.Core.DomainModel.JobTemplate>().Count(t => t.PeriodId == 2)));
        }
    }
}

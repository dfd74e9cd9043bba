// Creates the three databases in the folder given (or a temporary one), puts in a few rows and
// calls three services of the library.
using EasyLink.Client.DomainModel;
using EasyLink.Client.Repositories;
using EasyLink.Core.DomainModel;
using EasyLink.Core.Repositories;
using EasyLink.Core.ServiceLayer.Services;
using EasyLink.Doc.Repositories;

// With no argument a new temporary subfolder is made; CreateDirectory on the next line covers a
// folder given as an argument that does not exist yet, and does nothing if it does.
string folder = args.Length > 0 ? args[0] : Directory.CreateTempSubdirectory("easylink-example").FullName;
Directory.CreateDirectory(folder);
// Each database is its own file in the folder, and these connection strings go both to the units
// of work and to the services.
string core = "Data Source=" + Path.Combine(folder, "core.db");
string client = "Data Source=" + Path.Combine(folder, "client.db");
string doc = "Data Source=" + Path.Combine(folder, "doc.db");

using (var uow = new CoreUnitOfWork(core))
{
    // Rows are seeded only when EnsureCreated reports that it made the database in this run, so a
    // second run on the same folder adds nothing.
    if (uow.Database.EnsureCreated())
    {
        // Both vendors are mapped to client 10 below, one Active and one Inactive, so the
        // contractor query at the end has both cases to choose from.
        uow.AddRange(new vw_DALDEFENCountry { ID = 1, CountryCode = "AU", GST = 0.10m }, new vw_DALDEFENCountry { ID = 2, CountryCode = "NZ", GST = 0.15m },
            new Default { ID = 189, Number = 0.12m }, new Default { ID = 190, Text = "[{\"client\":10,\"rate\":0.08}]" },
            new Vendor { ID = 1, Name = "Green Co", Status = MenuItemStatus.Active }, new Vendor { ID = 2, Name = "Blue Co", Status = MenuItemStatus.Inactive });
        uow.Commit();
    }
}
using (var uow = new ClientUnitOfWork(client))
{
    if (uow.Database.EnsureCreated())
    {
        uow.AddRange(new ContractorClientMapping { VendorID = 1, ClientCompanyID = 10 }, new ContractorClientMapping { VendorID = 2, ClientCompanyID = 10 });
        uow.Commit();
    }
}
using (var uow = new DocUnitOfWork(doc))
{
    // The document database gets only its schema; no rows are seeded.
    uow.Database.EnsureCreated();
}

Console.WriteLine("Databases in " + folder);
// P0 prints a rate as a whole percentage, so GST 0.10m shows as 10% (spacing depends on the
// current culture).
foreach (var country in new GSTService(core).ListByCountry().Return)
    Console.WriteLine($"GST {country.CountryCode}: {country.Rate:P0}");
// Client 10 appears in the text of Default 190 and client 11 does not, so the two calls show both
// cases.
Console.WriteLine($"Markup of client 10: {new MarkupService(core).GetByClient(10).Return:P0}, of client 11: {new MarkupService(core).GetByClient(11).Return:P0}");
// The service takes both connection strings because the mappings live in client.db and the vendors
// in core.db.
foreach (var contractor in new ContractorService(client, core).GetTupleByClient(10))
    Console.WriteLine($"Active contractor of client 10: {contractor.Item1} {contractor.Item2}");

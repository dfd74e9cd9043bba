/*
 * Gives each test its own SQLite core, client and doc database files in a new temporary folder. It
 * provides helpers to seed rows and to read through a fresh unit of work, and deletes the folder
 * when disposed. The assembly attribute turns off xUnit's parallel runs. Configure writes one
 * per-process config file and points the application's configuration at it, so tests running at
 * the same time would overwrite each other's connection string.
 */
using System.Configuration;
using EasyLink.Client.Repositories;
using EasyLink.Core.Repositories;
using EasyLink.Doc.Repositories;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EasyLink.Core.ServiceLayer.Tests
{
    /// <summary>
    /// The three SQLite databases in a folder of their own, made by EnsureCreated; Configure
    /// names the core one as EasyBuildConnectionString in the application's configuration.
    /// </summary>
    public sealed class Databases : IDisposable
    {
        /// <summary>
        /// The config path is static and named by process id, so every Databases instance in the
        /// run shares it and each Configure call overwrites it.
        /// </summary>
        static readonly string _configFile = Path.Combine(Path.GetTempPath(), "easylink-tests-" + Environment.ProcessId + ".config");
        public readonly string Folder = Directory.CreateTempSubdirectory("easylink").FullName;
        public readonly string Core, Client, Doc;

        public Databases()
        {
            Core = "Data Source=" + Path.Combine(Folder, "core.db");
            Client = "Data Source=" + Path.Combine(Folder, "client.db");
            Doc = "Data Source=" + Path.Combine(Folder, "doc.db");
            foreach (DbContext uow in new DbContext[] { new CoreUnitOfWork(Core), new ClientUnitOfWork(Client), new DocUnitOfWork(Doc) })
            {
                // EnsureCreated builds each schema from its context's model. Each context is
                // disposed right after, so no connection stays open.
                using (uow) uow.Database.EnsureCreated();
            }
        }

        public void Configure()
        {
            File.WriteAllText(_configFile, "<configuration><connectionStrings><add name=\"EasyBuildConnectionString\" connectionString=\"" + Core + "\"/></connectionStrings></configuration>");
            // Points System.Configuration at the written file. RefreshSection drops the cached
            // connectionStrings section so the new Core string is read on the next access.
            AppContext.SetData("APP_CONFIG_FILE", _configFile);
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        /// <summary>
        /// Each call saves through a new context that is disposed afterwards, so later reads cannot
        /// be served from that context's tracked entities.
        /// </summary>
        public void AddCore(params object[] rows) => add(new CoreUnitOfWork(Core), rows);
        public void AddClient(params object[] rows) => add(new ClientUnitOfWork(Client), rows);

        public T InCore<T>(Func<CoreUnitOfWork, T> read)
        {
            using (var uow = new CoreUnitOfWork(Core)) return read(uow);
        }

        public T InDoc<T>(Func<DocUnitOfWork, T> read)
        {
            using (var uow = new DocUnitOfWork(Doc)) return read(uow);
        }

        static void add(DbContext uow, object[] rows)
        {
            using (uow)
            {
                // Rows may be of any entity type the context maps; a type it does not map makes
                // AddRange throw.
                uow.AddRange(rows);
                uow.SaveChanges();
            }
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the database files open, which would make the
            // recursive delete fail.
            SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }
}

using System;
using System.Data.Common;
using System.IO;
using Aras.Server.Core;
using SqlServerOnSqlite;

namespace Backend.Tests.Support
{
    /// <summary>
    /// A database of its own on the SQL Server stand-in, made from the shipped schema and first rows
    /// (a copy of one made per test run); its folder goes when it is disposed.
    /// </summary>
    public sealed class TestDatabase : InnovatorDatabase
    {
        private static readonly Lazy<string> Template = new Lazy<string>(() =>
        {
            string folder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
            using (var connection = new TSqlConnection("Data Source=" + Path.Combine(folder, "Backend.db")))
                connection.Open();
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(folder, true);
            return folder;
        });

        private readonly string _folder;
        private readonly bool _owner;

        public TestDatabase()
            : this(Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N")), true)
        {
            Directory.CreateDirectory(_folder);
            foreach (string file in Directory.GetFiles(Template.Value))
                File.Copy(file, Path.Combine(_folder, Path.GetFileName(file)));
        }

        private TestDatabase(string folder, bool owner)
            : base(ApplicationIntent.ReadWrite)
        {
            _folder = folder;
            _owner = owner;
        }

        public string ConnectionString => "Data Source=" + Path.Combine(_folder, "Backend.db");

        /// <summary>Another connection to the same database.</summary>
        public TestDatabase Connect() => new TestDatabase(_folder, false);

        protected override DbConnection CreateConnection() => new TSqlConnection(ConnectionString);

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && _owner)
                Directory.Delete(_folder, true);
        }
    }
}

// Part of the DevExpress XPO stand-in (see Xpo.cs): the PostgreSQL connection provider.
using System.Data.Common;
using Npgsql;

namespace DevExpress.Xpo.DB
{
    /// <summary>
    /// Only SchemaAlreadyExists exists in this stub; DevExpress also defines None,
    /// DatabaseAndSchema and SchemaOnly.
    /// </summary>
    public enum AutoCreateOption
    {
        SchemaAlreadyExists
    }

    public interface IDataStore
    {
        DbConnection OpenConnection();
    }

    public class PostgreSqlConnectionProvider : IDataStore
    {
        private readonly string connectionString;

        public PostgreSqlConnectionProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DbConnection OpenConnection()
        {
            var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}

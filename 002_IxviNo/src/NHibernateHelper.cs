/*
 * CreateSessionFactory reads the connection string, dialect and driver from the given JSON config
 * and makes sure the schema exists. It then configures NHibernate with mappings generated from
 * this assembly's attributes.
 */
using Newtonsoft.Json.Linq;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Mapping.Attributes;
using System;
using System.Data.SQLite;
using System.IO;

namespace IxviNo
{
    /// <summary>
    /// Builds the NHibernate session factory from the mapped entity classes, first creating the
    /// schema from config/schema.sql when the database has no Device table yet.
    /// </summary>
    public class NHibernateHelper
    {
        public static ISessionFactory CreateSessionFactory(JObject config)
        {
            string connectionString = (string)config["ConnectionString"];
            // Runs before the factory is built, so the mapped tables exist once sessions use them.
            ApplySchema(connectionString);
            var cfg = new Configuration();
            cfg.SetProperty(NHibernate.Cfg.Environment.ConnectionString, connectionString);
            cfg.SetProperty(NHibernate.Cfg.Environment.Dialect, (string)config["Dialect"]);
            cfg.SetProperty(NHibernate.Cfg.Environment.ConnectionDriver, (string)config["Driver"]);
            // HbmSerializer turns the mapping attributes of this assembly's classes into hbm XML,
            // so an entity is mapped by its attributes alone.
            cfg.AddInputStream(HbmSerializer.Default.Serialize(typeof(NHibernateHelper).Assembly));
            return cfg.BuildSessionFactory();
        }

        private static void ApplySchema(string connectionString)
        {
            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name";
                    command.Parameters.AddWithValue("@name", "Device");
                    // The Device table stands for the whole schema: if it is present, the script
                    // is not run at all.
                    if (Convert.ToInt32(command.ExecuteScalar()) > 0)
                        return;
                    command.Parameters.Clear();
                    // The path is built from the application's base directory rather than the
                    // working directory.
                    command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "schema.sql"));
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}

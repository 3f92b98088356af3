/*
 * Runs the builders' SQL through Dapper, either each command on its own short-lived connection or
 * all commands on one shared connection and transaction. UseTransaction(true) only sets a flag.
 * The first Run after it opens the connection and begins the transaction, and later commands reuse
 * both until Commit, Rollback, UseTransaction(false) or Dispose releases them. Open chooses the
 * ADO.NET connection class from the provider type.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Dm;
using MelvoZa.Form.DbProvider.DapperExtensions.Builder;
using MelvoZa.Form.DbProvider.Exceptions;
using MelvoZa.Form.DbProvider.Models;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;

namespace MelvoZa.Form.DbProvider.DapperExtensions.DbContext
{
    /// <summary>
    /// IDbContext executed with Dapper.
    /// </summary>
    internal class DapperDbContext : IDbContext
    {
        public DapperDbContext(ConStringInfo conStringInfo)
        {
            Data = new DbContextData(conStringInfo);
        }

        public DbContextData Data { get; }

        public ISelectBuilder Select(string sql)
        {
            return new SelectBuilder(this, sql);
        }

        public IInsertBuilder Insert(string tableName)
        {
            return new WriteBuilder(this, tableName, (provider, data) => provider.GetSqlForInsertBuilder(data));
        }

        public IUpdateBuilder Update(string tableName)
        {
            return new WriteBuilder(this, tableName,
                (provider, data) => data.Columns.Count == 0 ? null : provider.GetSqlForUpdateBuilder(data));
        }

        public IDeleteBuilder Delete(string tableName)
        {
            return new WriteBuilder(this, tableName, (provider, data) => provider.GetSqlForDeleteBuilder(data));
        }

        public IDbContext UseTransaction(bool useTransaction)
        {
            Data.UseTransaction = useTransaction;
            // Turning transactions off disposes any open transaction without calling Commit.
            if (!useTransaction)
            {
                Release();
            }
            return this;
        }

        public IDbContext Commit()
        {
            // When no transaction was started, Commit and Rollback only release, and nothing is
            // sent to the database.
            Data.Transaction?.Commit();
            Release();
            return this;
        }

        public IDbContext Rollback()
        {
            Data.Transaction?.Rollback();
            Release();
            return this;
        }

        public void Dispose()
        {
            Release();
        }

        public IDbConnection OpenConnection()
        {
            return Open(Data.ConStringInfo);
        }

        /// <summary>
        /// Opens a connection of the provider's class; ConStrException when there is no connection string.
        /// </summary>
        internal static IDbConnection Open(ConStringInfo info)
        {
            // This check comes before the provider check. A key that ConStringApi does not know
            // has no connection string, so it fails here with the key in the message.
            if (string.IsNullOrEmpty(info.ConnectionString))
            {
                throw new ConStrException("No connection string for key [" + info.Key + "]");
            }
            IDbConnection connection;
            switch (info.ProviderType)
            {
                case ProviderType.SqlServer:
                    connection = new SqlConnection(info.ConnectionString);
                    break;
                case ProviderType.Oracle:
                    connection = new OracleConnection(info.ConnectionString);
                    break;
                case ProviderType.Dm:
                    connection = new DmConnection(info.ConnectionString);
                    break;
                case ProviderType.MySql:
                    connection = new MySqlConnection(info.ConnectionString);
                    break;
                default:
                    // Unknown and any other unlisted provider type are rejected before a
                    // connection object is made.
                    throw new NotSupportedException("Provider type [" + info.ProviderType + "] is not supported");
            }
            // The connection is returned already open, and the caller must dispose it.
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs a command on the context's transaction, or on a connection of its own when none is in use.
        /// </summary>
        internal T Run<T>(Func<IDbConnection, IDbTransaction, T> command)
        {
            if (!Data.UseTransaction)
            {
                using (IDbConnection connection = OpenConnection())
                {
                    return command(connection, null);
                }
            }
            // The connection and transaction are not disposed here; they stay in Data for later
            // commands until Release.
            if (Data.Transaction == null)
            {
                Data.Connection = OpenConnection();
                Data.Transaction = Data.Connection.BeginTransaction();
            }
            return command(Data.Connection, Data.Transaction);
        }

        private void Release()
        {
            // The transaction is disposed before its connection. Both fields are then cleared, so
            // the next transactional Run starts afresh, and a second call finds nothing left to
            // dispose.
            Data.Transaction?.Dispose();
            Data.Connection?.Dispose();
            Data.Transaction = null;
            Data.Connection = null;
        }
    }
}

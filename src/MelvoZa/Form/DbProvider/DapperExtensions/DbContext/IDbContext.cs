using System;
using System.Data;
using MelvoZa.Form.DbProvider.DapperExtensions.Builder;

namespace MelvoZa.Form.DbProvider.DapperExtensions.DbContext
{
    /// <summary>
    /// Fluent access to one connection-string key. Without a transaction every command opens and
    /// closes its own connection; UseTransaction(true) makes the following commands share one.
    /// </summary>
    public interface IDbContext : IDisposable
    {
        DbContextData Data { get; }

        ISelectBuilder Select(string sql);

        IInsertBuilder Insert(string tableName);

        IUpdateBuilder Update(string tableName);

        IDeleteBuilder Delete(string tableName);

        IDbContext UseTransaction(bool useTransaction);

        IDbContext Commit();

        IDbContext Rollback();

        /// <summary>
        /// A new open connection of the provider's own class, owned by the caller.
        /// </summary>
        IDbConnection OpenConnection();
    }
}
